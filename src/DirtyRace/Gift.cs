/*
 * Builds a row of gift cards, one per distinct vehicle part, and reveals them one after another.
 * SetItems creates each part from a brand/id string, stores it in the garage, and either builds a
 * new card or counts a repeat. AddItem does the same for a part that already exists, and
 * FinalizeUI lays the cards out in a centred row. Gauges and dashboards show the part's 2D
 * graphic, while other parts get a 3D clone photographed by one shared preview camera. Update
 * steps each card through a state machine that gives the camera to one clone at a time, copies its
 * picture into a texture and then fades the card in.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class Gift : MonoBehaviour
    {
        /// <summary>
        /// SetTitle changes only the localisation key; the localised text component resolves the
        /// string.
        /// </summary>
        public LocalizedText title;
        /// <summary>
        /// Instantiated once per distinct item and parented under content; its children are found
        /// by name (Previews2d, Image, ItemName, Count, Mask).
        /// </summary>
        public GameObject template;
        public Transform content;
        /// <summary>
        /// Resized in FinalizeUI to the content width when the row is narrower than 2460 units.
        /// </summary>
        public RectTransform scrollRect;
        /// <summary>
        /// Given a render texture in Awake; every 3D card renders through this one camera and
        /// texture, which is why Update lets only one preview be active at a time.
        /// </summary>
        public Camera previewCamera;
        /// <summary>
        /// Parent for the 3D preview clones, so they sit where the preview camera looks.
        /// </summary>
        public Transform previews3dMount;

        /// <summary>
        /// Cards move Loading, Render, ReadImage, Animate, Finished, advancing at most one step per
        /// Update; Finished cards only keep their light spinning.
        /// </summary>
        enum State
        {
            Loading,
            Render,
            ReadImage,
            Animate,
            Finished
        }

        /// <summary>
        /// A value type stored in a list, so every change is made on a copy that must be written
        /// back with cards[i] = card, or the change is lost.
        /// </summary>
        struct GiftCard
        {
            /// <summary>
            /// Key used to merge repeats: the brand/id string in SetItems, and the part's object
            /// name in AddItem.
            /// </summary>
            public string item;
            public int count;
            public string brand;
            public string prefab;
            /// <summary>
            /// Starts as Loading for every new card; Update advances it.
            /// </summary>
            public State state;
            /// <summary>
            /// Time.time when the fade-in starts; the fade alpha is measured from it.
            /// </summary>
            public float startTime;
            public CanvasGroup canvasGroup;
            public RawImage rawImage;
            /// <summary>
            /// The 3D clone for this card, inactive until its turn in Update and destroyed once its
            /// picture is copied; it stays null for gauges, dashboards and parts without a 3D
            /// child.
            /// </summary>
            public GameObject preview3d;
            /// <summary>
            /// Spun slowly in every Update, whatever the card's state.
            /// </summary>
            public RectTransform light;
            /// <summary>
            /// Filled in by Update with the count, for example 3x, or left blank for a single item.
            /// </summary>
            public Text countText;
        }

        /// <summary>
        /// Seconds for a card's fade from alpha 0 to 1.
        /// </summary>
        const float animDuration = 1.0f;
        /// <summary>
        /// Width and height, in pixels, of both the camera's render texture and each texture read
        /// back from it.
        /// </summary>
        const int textureSize = 256;
        /// <summary>
        /// Horizontal distance between neighbouring card centres in FinalizeUI.
        /// </summary>
        const float xOffset = 540.0f;

        /// <summary>
        /// Holds at most one entry per item key, because a repeat only increments the existing
        /// entry's count.
        /// </summary>
        List<GiftCard> cards = new List<GiftCard>();
        void Awake()
        {
            // A 256 by 256 ARGB32 texture with a 16-bit depth buffer; it is set as the camera's
            // target, so all preview rendering lands here, and each 3D card shows this shared live
            // texture until Update gives it a copy of its own.
            RenderTexture renderTexture = new RenderTexture(textureSize, textureSize, 16, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Linear);
            previewCamera.targetTexture = renderTexture;
        }


        public void SetTitle(string key)
        {
            title.Key = key;
        }


        /// <summary>
        /// Each item must hold a brand and an id separated by '/'; without the slash tokens[1]
        /// throws. If there is no garage parking house, nothing is created and FinalizeUI is not
        /// called.
        /// </summary>
        public void SetItems(string[] items, Transform storage)
        {
            ParkingHouse parkingHouse = ParkingManager.Instance.GetParkingHouse("garage");
            if (parkingHouse == null) return;

            foreach (string data in items)
            {
                bool add = false;

                // A repeated item only increments the count of its existing card; the part is
                // still created and stored below.
                for (int i = 0; i < cards.Count; i++)
                {
                    if (cards[i].item == data)
                    {
                        GiftCard card = cards[i];
                        card.count++;
                        cards[i] = card;
                        add = true;
                    }
                }

                // Splits on the '/' character; for example a string with brand B and id X yields
                // brand B and id X.
                string[] tokens = data.Split("/"[0]);
                string brand = tokens[0];
                string vcID = tokens[1];

                // A part is created for every entry, repeats included, so three identical strings
                // store three parts in the garage but show one card marked 3x.
                VComp vc = VFactory.Instance.CreatePart("VComp", vcID, brand);

                if (add == false)
                {
                    GiftCard card = new GiftCard();
                    card.item = data;
                    card.count = 1;
                    card.state = State.Loading;
                    card.startTime = 0.0f;
                    card.brand = brand;
                    card.prefab = vcID;

                    // The first time an item appears, a card is built from the template.
                    GameObject go = Instantiate(template);
                    if (go != null)
                    {
                        go.transform.SetParent(content);
                        CanvasGroup cg = go.GetComponent<CanvasGroup>();
                        if (cg != null)
                        {
                            card.canvasGroup = cg;
                            // Hidden until the card reaches Animate, where Update fades it in.
                            cg.alpha = 0;
                        }

                        foreach (Transform t in go.transform)
                        {
                            if (t.name == "Previews2d")
                            {
                                RectTransform[] rects = t.gameObject.GetComponentsInChildren<RectTransform>();
                                // Dashboards and gauges show their own 2D UI graphic in a mount
                                // instead of a camera photo.
                                if (vc.Id == VComponent.Dashboard)
                                {
                                    Dashboard dashboard = (Dashboard)vc;
                                    if (dashboard.gfx2d != null)
                                    {
                                        foreach (RectTransform r in rects)
                                        {
                                            if (r.name == "DashMount")
                                            {
                                                GameObject preview2d = Instantiate(dashboard.gfx2d.gameObject);
                                                preview2d.transform.SetParent(r.transform, false);
                                                RectTransform preview2dRect = preview2d.GetComponent<RectTransform>();
                                                if (preview2dRect != null)
                                                {
                                                    // Shrinks a large graphic so its longer side fits
                                                    // 400 units but never enlarges a small one. For
                                                    // example, 800 by 400 gives a scale of 0.5, while
                                                    // 300 by 200 gives 1.33, which is capped to 1.
                                                    float scale = 400.0f / Mathf.Max(preview2dRect.sizeDelta.x, preview2dRect.sizeDelta.y);
                                                    if (scale > 1.0f) scale = 1.0f;
                                                    preview2dRect.localScale = new Vector2(scale, scale);
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (vc.Id == VComponent.RpmGauge ||
                                         vc.Id == VComponent.Speedometer ||
                                         vc.Id == VComponent.WaterTempGauge ||
                                         vc.Id == VComponent.OilTempGauge ||
                                         vc.Id == VComponent.FuelLevelGauge ||
                                         vc.Id == VComponent.BatteryChargeGauge ||
                                         vc.Id == VComponent.BatteryLevelGauge ||
                                         vc.Id == VComponent.ClockGauge ||
                                         vc.Id == VComponent.BoostGauge ||
                                         vc.Id == VComponent.TireTempGauge)
                                {
                                    Instrument instr = (Instrument)vc;
                                    if (instr.gfx2d != null)
                                    {
                                        foreach (RectTransform r in rects)
                                        {
                                            if (r.name == "GaugeMount")
                                            {
                                                GameObject preview2d = Instantiate(instr.gfx2d.gameObject);
                                                preview2d.transform.SetParent(r.transform, false);
                                                RectTransform preview2dRect = preview2d.GetComponent<RectTransform>();
                                                if (preview2dRect != null)
                                                {
                                                    float scale = 400.0f / Mathf.Max(preview2dRect.sizeDelta.x, preview2dRect.sizeDelta.y);
                                                    if (scale > 1.0f) scale = 1.0f;
                                                    preview2dRect.localScale = new Vector2(scale, scale);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (t.name == "Image")
                            {
                                RawImage rawImage = t.gameObject.GetComponent<RawImage>();
                                if (rawImage != null)
                                {
                                    if (vc.Id == VComponent.Dashboard)
                                    {
                                        // The Image slot is hidden for 2D parts and card.rawImage
                                        // stays unset; Update then discards the texture it reads
                                        // for such cards.
                                        t.gameObject.SetActive(false);
                                    }
                                    else if (vc.Id == VComponent.RpmGauge ||
                                             vc.Id == VComponent.Speedometer ||
                                             vc.Id == VComponent.WaterTempGauge ||
                                             vc.Id == VComponent.OilTempGauge ||
                                             vc.Id == VComponent.FuelLevelGauge ||
                                             vc.Id == VComponent.BatteryChargeGauge ||
                                             vc.Id == VComponent.BatteryLevelGauge ||
                                             vc.Id == VComponent.ClockGauge ||
                                             vc.Id == VComponent.BoostGauge ||
                                             vc.Id == VComponent.TireTempGauge)
                                    {
                                        t.gameObject.SetActive(false);
                                    }
                                    else
                                    {
                                        // Paintable parts set up their paint material first, so
                                        // the clone made below carries it.
                                        if (vc is VCompPaintable)
                                        {
                                            ((VCompPaintable)vc).InitPaintMaterial();
                                        }

                                        // Only the part's 3D child is cloned, not the whole part;
                                        // a part without it gets no preview and its card shows the
                                        // shared live texture.
                                        Transform gfx = VFactory.FindChild(vc.transform, "3D");
                                        if (gfx != null)
                                        {
                                            GameObject preview3d = Instantiate(gfx.gameObject);
                                            // The pose goes to the clone before its photo
                                            // offset, so the part itself is left as it is.
                                            vc.SetPhotoPose(preview3d.transform);
                                            // Parented without keeping world position, so the
                                            // clone's local transform is relative to the preview
                                            // mount.
                                            preview3d.transform.SetParent(previews3dMount, false);
                                            // Sets the layer on the clone and every descendant,
                                            // since Unity layers aren't inherited by children.
                                            SetLayerRecursively(preview3d.gameObject, LayerMask.NameToLayer("Newspaper"));

                                            // When the part has a PhotoTransform child, its local
                                            // position, rotation and scale replace the clone's,
                                            // placing it in front of the preview camera.
                                            Transform offset = VFactory.FindChild(vc.transform, "PhotoTransform");
                                            if (offset != null)
                                            {
                                                preview3d.transform.localPosition = offset.localPosition;
                                                preview3d.transform.localRotation = offset.localRotation;
                                                preview3d.transform.localScale = offset.localScale;
                                            }

                                            preview3d.SetActive(true);

                                            // Until its turn comes, the card points at the
                                            // camera's shared texture.
                                            rawImage.texture = previewCamera.targetTexture;
                                            card.preview3d = preview3d;
                                        }

                                        card.rawImage = rawImage;
                                        // Each clone is switched off right after setup, so no two
                                        // previews are in front of the camera together; Update
                                        // turns them on one at a time.
                                        if (card.preview3d != null)
                                        {
                                            card.preview3d.SetActive(false);
                                        }
                                    }
                                }
                            }
                            else if (t.name == "ItemName")
                            {
                                // The item's display name comes from GM's data for the part.
                                t.gameObject.GetComponent<LocalizedText>().text = GM.Instance.GetVCompData("name", vc);
                            }
                            else if (t.name == "Count")
                            {
                                LocalizedText text = t.gameObject.GetComponent<LocalizedText>();
                                // Only stored here; the text is written when the card leaves
                                // Loading.
                                card.countText = text;
                            }
                            else if (t.name == "Mask")
                            {
                                Transform tl = t.Find("Light");
                                if (tl != null)
                                {
                                    card.light = tl.gameObject.GetComponent<RectTransform>();
                                }
                            }
                        }
                        cards.Add(card);
                    }

                }
                // Every created part is stored, duplicates included.
                parkingHouse.AddItemToStore(storage, vc);

                if (storage == null)
                {
                    // With no storage given, the part is destroyed after AddItemToStore; the card
                    // keeps its preview because it uses separate clones.
                    Destroy(vc.gameObject);
                }
            }

            FinalizeUI();
        }


        /// <summary>
        /// Builds or counts a card for a part that already exists, keyed by the part's object name;
        /// it doesn't create, store or destroy the part. It doesn't call FinalizeUI, so that must
        /// run afterwards to position a newly added card.
        /// </summary>
        public void AddItem(VComp vcomp)
        {
            bool add = false;

            for (int i = 0; i < cards.Count; i++)
            {
                if (cards[i].item == vcomp.name)
                {
                    GiftCard card = cards[i];
                    card.count++;
                    cards[i] = card;
                    add = true;
                }
            }

            if (add == false)
            {
                GiftCard card = new GiftCard();
                card.item = vcomp.name;
                card.count = 1;
                card.state = State.Loading;
                card.startTime = 0.0f;
                // The brand is taken from the part's Brand value as text, and the prefab field
                // from the object name.
                card.brand = vcomp.Brand.ToString();
                card.prefab = vcomp.name;

                GameObject go = Instantiate(template);
                if (go != null)
                {
                    go.transform.SetParent(content);
                    CanvasGroup cg = go.GetComponent<CanvasGroup>();
                    if (cg != null)
                    {
                        card.canvasGroup = cg;
                        cg.alpha = 0;
                    }

                    foreach (Transform t in go.transform)
                    {
                        if (t.name == "Previews2d")
                        {
                            RectTransform[] rects = t.gameObject.GetComponentsInChildren<RectTransform>();
                            if (vcomp.Id == VComponent.Dashboard)
                            {
                                // The same 2D preview setup as in SetItems, applied to the given
                                // part.
                                Dashboard dashboard = (Dashboard)vcomp;
                                if (dashboard.gfx2d != null)
                                {
                                    foreach (RectTransform r in rects)
                                    {
                                        if (r.name == "DashMount")
                                        {
                                            GameObject preview2d = Instantiate(dashboard.gfx2d.gameObject);
                                            preview2d.transform.SetParent(r.transform, false);
                                            RectTransform preview2dRect = preview2d.GetComponent<RectTransform>();
                                            if (preview2dRect != null)
                                            {
                                                float scale = 400.0f / Mathf.Max(preview2dRect.sizeDelta.x, preview2dRect.sizeDelta.y);
                                                if (scale > 1.0f) scale = 1.0f;
                                                preview2dRect.localScale = new Vector2(scale, scale);
                                            }
                                        }
                                    }
                                }
                            }
                            else if (vcomp.Id == VComponent.RpmGauge ||
                                     vcomp.Id == VComponent.Speedometer ||
                                     vcomp.Id == VComponent.WaterTempGauge ||
                                     vcomp.Id == VComponent.OilTempGauge ||
                                     vcomp.Id == VComponent.FuelLevelGauge ||
                                     vcomp.Id == VComponent.BatteryChargeGauge ||
                                     vcomp.Id == VComponent.BatteryLevelGauge ||
                                     vcomp.Id == VComponent.ClockGauge ||
                                     vcomp.Id == VComponent.BoostGauge ||
                                     vcomp.Id == VComponent.TireTempGauge)
                            {
                                Instrument instr = (Instrument)vcomp;
                                if (instr.gfx2d != null)
                                {
                                    foreach (RectTransform r in rects)
                                    {
                                        if (r.name == "GaugeMount")
                                        {
                                            GameObject preview2d = Instantiate(instr.gfx2d.gameObject);
                                            preview2d.transform.SetParent(r.transform, false);
                                            RectTransform preview2dRect = preview2d.GetComponent<RectTransform>();
                                            if (preview2dRect != null)
                                            {
                                                float scale = 400.0f / Mathf.Max(preview2dRect.sizeDelta.x, preview2dRect.sizeDelta.y);
                                                if (scale > 1.0f) scale = 1.0f;
                                                preview2dRect.localScale = new Vector2(scale, scale);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else if (t.name == "Image")
                        {
                            RawImage rawImage = t.gameObject.GetComponent<RawImage>();
                            if (rawImage != null)
                            {
                                if (vcomp.Id == VComponent.Dashboard)
                                {
                                    t.gameObject.SetActive(false);
                                }
                                else if (vcomp.Id == VComponent.RpmGauge ||
                                         vcomp.Id == VComponent.Speedometer ||
                                         vcomp.Id == VComponent.WaterTempGauge ||
                                         vcomp.Id == VComponent.OilTempGauge ||
                                         vcomp.Id == VComponent.FuelLevelGauge ||
                                         vcomp.Id == VComponent.BatteryChargeGauge ||
                                         vcomp.Id == VComponent.BatteryLevelGauge ||
                                         vcomp.Id == VComponent.ClockGauge ||
                                         vcomp.Id == VComponent.BoostGauge ||
                                         vcomp.Id == VComponent.TireTempGauge)
                                {
                                    t.gameObject.SetActive(false);
                                }
                                else
                                {
                                    // From here the 3D preview setup matches SetItems: paint,
                                    // clone the 3D child, pose, mount, layer, photo offset, then
                                    // switch the clone off.
                                    if (vcomp is VCompPaintable)
                                    {
                                        ((VCompPaintable)vcomp).InitPaintMaterial();
                                    }

                                    Transform gfx = VFactory.FindChild(vcomp.transform, "3D");
                                    if (gfx != null)
                                    {
                                        GameObject preview3d = Instantiate(gfx.gameObject);
                                        vcomp.SetPhotoPose(preview3d.transform);
                                        preview3d.transform.SetParent(previews3dMount, false);
                                        SetLayerRecursively(preview3d.gameObject, LayerMask.NameToLayer("Newspaper"));

                                        Transform offset = VFactory.FindChild(vcomp.transform, "PhotoTransform");
                                        if (offset != null)
                                        {
                                            preview3d.transform.localPosition = offset.localPosition;
                                            preview3d.transform.localRotation = offset.localRotation;
                                            preview3d.transform.localScale = offset.localScale;
                                        }

                                        preview3d.SetActive(true);

                                        rawImage.texture = previewCamera.targetTexture;
                                        card.preview3d = preview3d;
                                    }

                                    card.rawImage = rawImage;
                                    if (card.preview3d != null)
                                    {
                                        card.preview3d.SetActive(false);
                                    }
                                }
                            }
                        }
                        else if (t.name == "ItemName")
                        {
                            t.gameObject.GetComponent<LocalizedText>().text = GM.Instance.GetVCompData("name", vcomp);
                        }
                        else if (t.name == "Count")
                        {
                            LocalizedText text = t.gameObject.GetComponent<LocalizedText>();
                            card.countText = text;
                        }
                        else if (t.name == "Mask")
                        {
                            Transform tl = t.Find("Light");
                            if (tl != null)
                            {
                                card.light = tl.gameObject.GetComponent<RectTransform>();
                            }
                        }
                    }
                    cards.Add(card);
                }
            }
        }


        /// <summary>
        /// Places cards left to right, centred on 270 minus half the row. For example, 3 cards
        /// start at 270 - 3 * 540 / 2 = -540 and sit at -540, 0 and 540, leaving xPosition at 1080.
        /// </summary>
        public void FinalizeUI()
        {
            if (content != null)
            {
                float xPosition = 0.0f;

                // A single card stays at 0.
                if (cards.Count > 1)
                {
                    xPosition = 270.0f - (cards.Count * xOffset / 2);
                }

                RectTransform rect;

                foreach (GiftCard card in cards)
                {
                    rect = card.canvasGroup.gameObject.GetComponent<RectTransform>();
                    if (rect != null)
                    {
                        rect.anchoredPosition = new Vector2(xPosition, 0.0f);
                        xPosition += xOffset;
                        rect.localScale = new Vector3(1, 1, 1);
                    }
                }

                rect = content.gameObject.GetComponent<RectTransform>();
                if (rect != null)
                {
                    // From the final xPosition this gives count * 540 for one or more cards: 1080
                    // * 2 - 540 = 1620 for three cards and 540 for one card.
                    float size = Mathf.Abs(xPosition * 2) - xOffset;
                    rect.sizeDelta = new Vector2(Mathf.Abs(xPosition * 2) - xOffset, rect.sizeDelta.y);

                    // The scroll area shrinks to fit up to four cards (2160); from five cards
                    // (2700) it keeps the width it already has.
                    if (size < 2460) // See Gift prefab
                    {
                        scrollRect.sizeDelta = new Vector2(size, scrollRect.sizeDelta.y);
                    }
                }
            }
        }


        /// <summary>
        /// Advances every card one state per frame, letting at most one card start rendering, so
        /// the shared camera and texture hold one preview at a time.
        /// </summary>
        void Update()
        {
            // Any earlier card in Loading, Render or ReadImage sets this flag, which stops a later
            // Loading card from starting this frame. Card 0 therefore uses frames 1 to 3 and card
            // 1 starts on frame 4.
            bool render = false;

            for (int i = 0; i < cards.Count; i++)
            {
                GiftCard card = cards[i];
                if (card.state == State.Loading)
                {
                    if (render == false)
                    {
                        if (card.preview3d != null)
                        {
                            // The clone is activated a frame before its picture is read, so the
                            // camera has rendered it into the shared texture by then.
                            card.preview3d.SetActive(true);
                        }
                        card.state = State.Render;

                        // Throttle the renderer by doing the following heavy stuff in the next frame
                        render = true;

                        if (card.count > 1)
                        {
                            // For example, a count of 3 shows 3x; a single item shows nothing.
                            card.countText.text = card.count.ToString() + "x";
                        }
                        else
                        {
                            card.countText.text = "";
                        }
                    }
                }
                else if (card.state == State.Render)
                {
                    // Throttle the renderer by doing the following heavy stuff in the next frame
                    render = true;

                    card.state = State.ReadImage;
                }
                else
                if (card.state == State.ReadImage)
                {
                    // Throttle the renderer by doing the following heavy stuff in the next frame
                    render = true;

                    // ReadPixels copies from the active render texture, so the camera's target
                    // must be made active first.
                    RenderTexture.active = previewCamera.targetTexture;
                    // Each 3D card gets its own copy, so later previews drawn into the shared
                    // texture don't change pictures already shown.
                    Texture2D tcm = new Texture2D(textureSize, textureSize, TextureFormat.ARGB32, false);
                    tcm.ReadPixels(new Rect(0, 0, textureSize, textureSize), 0, 0);
                    tcm.Apply();

                    if (card.preview3d != null)
                    {
                        // Cards with no 3D preview keep the texture they had, which for gauges and
                        // dashboards is a hidden Image; the copy is then not kept.
                        card.rawImage.texture = tcm;
                    }
                    else
                    {
                        Destroy(tcm);
                    }

                    // The fade starts timing from this frame.
                    card.startTime = Time.time;
                    card.state = State.Animate;

                    // Removing the clone frees the camera for the next card.
                    Destroy(card.preview3d);
                    card.prefab = null;
                }
                else
                if (card.state == State.Animate)
                {
                    // Elapsed time is clamped to 0..1 and then divided by a duration of 1, so 0.25
                    // s gives alpha 0.25 and 1.3 s gives exactly 1.
                    float d1 = Mathf.Clamp01(Time.time - card.startTime) / animDuration;

                    // Because the clamp returns exactly 1, the exact comparison is reached once a
                    // full second has passed.
                    if (d1 == 1.0f)
                    {
                        card.state = State.Finished;
                    }

                    if (card.canvasGroup != null)
                    {
                        card.canvasGroup.alpha = d1;
                    }
                }

                if (card.light != null)
                {
                    // Spins the light 5 degrees per second around the z axis, using frame time so
                    // the speed doesn't depend on frame rate.
                    card.light.localRotation = card.light.localRotation * Quaternion.Euler(Vector3.forward * 5 * Time.deltaTime);
                }

                // Writes the modified struct copy back; without this line no state change in this
                // loop would persist.
                cards[i] = card;
            }
        }


        /// <summary>
        /// Walks the whole hierarchy depth first, setting the same layer on the object and every
        /// descendant.
        /// </summary>
        void SetLayerRecursively(GameObject obj, int newLayer)
        {
            obj.layer = newLayer;

            foreach (Transform child in obj.transform)
            {
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }
    }
}
