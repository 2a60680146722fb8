/*
 * Checks the gift window. Four part paths, one of them repeated, become three cards, the repeated
 * part counted "2x", laid out 540 apart and fully faded in. All four parts then sit under the
 * given storage transform and in the garage's storage list.
 */
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DirtyRace.Tests
{
    public class GiftTests : Game
    {
        [Fact]
        public void GiftListsItsPartsCountedAndPutsThemIntoStorage()
        {
            DialogTests.Level();
            Gift gift = GM.Instance.ShowWindow("Gift").GetComponent<Gift>();
            Transform storage = new GameObject("Storage").transform;
            // The radiator is listed twice, so it becomes one card counted 2, and the cards follow
            // the order in which each part first appears.
            gift.SetItems(new[] { "Walea/Radiator", "Walea/Battery", "Walea/Radiator", "Walea/Speedometer" }, storage);
            // Two seconds let the cards' CanvasGroup alpha reach 1.
            Run(2f);

            Transform content = gift.content;
            Assert.Equal(3, content.childCount);
            string[] names = { "radiator", "battery", "speedometer" };
            string[] counts = { "2x", "", "" };
            for (int i = 0; i < 3; i++)
            {
                Transform card = content.GetChild(i);
                Assert.Equal(names[i], card.Find("ItemName").GetComponent<Text>().text);
                Assert.Equal(counts[i], card.Find("Count").GetComponent<Text>().text);
                // Cards are spaced 540 apart starting at -540, giving x values of -540, 0 and 540
                // for i = 0, 1 and 2.
                Assert.Equal(new Vector2(-540 + 540 * i, 0), card.GetComponent<RectTransform>().anchoredPosition);
                Assert.Equal(1f, card.GetComponent<CanvasGroup>().alpha);
            }
            // The content width is 3 cards × 540 = 1620, and the scroll rect is sized to match.
            Assert.Equal(1620f, content.GetComponent<RectTransform>().sizeDelta.x);
            Assert.Equal(1620f, gift.scrollRect.sizeDelta.x);
            Assert.IsType<Texture2D>(content.GetChild(0).Find("Image").GetComponent<RawImage>().texture);
            Assert.Equal(0, gift.previews3dMount.childCount);
            // The speedometer's card shows a 2D gauge at half scale and hides its image.
            Transform gauge = content.GetChild(2).Find("Previews2d/GaugeMount").GetChild(0);
            Assert.Equal(0.5f, gauge.localScale.x);
            Assert.False(content.GetChild(2).Find("Image").gameObject.activeSelf);

            // Storage counts parts, not cards, so there are four children and four comma-separated
            // entries, the duplicate included.
            Assert.Equal(4, storage.childCount);
            Assert.Equal(4, ParkingManager.Instance.GetParkingHouse("garage").storage.Split(',').Length);
        }
    }
}
