using System.Collections.Generic;
using System.Globalization;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The classified ads. Each ad is a products entry, its id the entry's "group.key", e.g.
    /// products.newspaper_wanja.Wanja_75_new="Newcar,12000,Wanja,Wanja_75,Wanja_75": category,
    /// list price, brand, model and the items sold, separated by ';', and for a used car the
    /// condition it comes in (1, new, when none is given). Every issue sells the ads
    /// at up to a tenth above or below their list price, in a new random order; its title and text
    /// are common.newspaper.title.&lt;category&gt; and .text.&lt;category&gt;, Parts for every parts category.
    /// </summary>
    public class Newspaper
    {
        private const float priceSpread = 0.1f;

        // The page the newspaper opens on.
        public int activePage;

        private Dictionary<string, Ad> ads;
        private readonly Dictionary<string, float> listPrices = new Dictionary<string, float>();
        private readonly List<Ad> order = new List<Ad>();

        /// <summary>
        /// Time.time of the last new issue.
        /// </summary>
        public float lastRefresh;
        /// <summary>
        /// Ads expired since the last new issue.
        /// </summary>
        public int expiredItems;
        /// <summary>
        /// The number of the next issue on the buy button, 0 to 5.
        /// </summary>
        public int nextIssue;

        private void Load()
        {
            if (ads != null)
            {
                return;
            }
            ads = new Dictionary<string, Ad>();
            foreach (string group in I18n.Instance.Keys("products"))
            {
                foreach (string key in I18n.Instance.Keys("products", group))
                {
                    string[] fields = I18nExtension.i18n("products." + group + "." + key).Split(',');
                    if (fields.Length < 5 || fields.Length > 6)
                    {
                        continue;
                    }
                    var ad = new Ad();
                    ad.id = group + "." + key;
                    ad.category = fields[0].ToEnum<Ad.Category>();
                    ad.price = float.Parse(fields[1], CultureInfo.InvariantCulture);
                    ad.brand = fields[2];
                    ad.model = fields[3];
                    ad.items = fields[4].Split(';');
                    if (fields.Length > 5)
                    {
                        ad.modifier = float.Parse(fields[5], CultureInfo.InvariantCulture);
                    }
                    string kind = ad.category > Ad.Category.Parts ? "Parts" : fields[0];
                    ad.Title = "common.newspaper.title." + kind;
                    ad.Text = "common.newspaper.text." + kind;
                    ads[ad.id] = ad;
                    order.Add(ad);
                    listPrices[ad.id] = ad.price;
                }
            }
        }

        /// <summary>
        /// The ad of that id, or null when there is none.
        /// </summary>
        public Ad Get(string id)
        {
            Load();
            Ad ad;
            return ads.TryGetValue(id, out ad) ? ad : null;
        }

        /// <summary>
        /// A new issue: every ad is on offer again, at a new price near its list price, and the
        /// ads come in a new order; favourites stay marked.
        /// </summary>
        public void Randomize()
        {
            Load();
            foreach (Ad ad in ads.Values)
            {
                ad.price = Mathf.Round(listPrices[ad.id] * Random.Range(1f - priceSpread, 1f + priceSpread));
                ad.status = Ad.Status.Available;
                ad.strikethrough = -1;
                ad.inNewspaper = false;
            }
            for (int i = order.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                Ad swap = order[i];
                order[i] = order[j];
                order[j] = swap;
            }
            lastRefresh = Time.time;
            expiredItems = 0;
            nextIssue = (nextIssue + 1) % 6;
        }

        /// <summary>
        /// The price of a car of that model new: the list price of its first new-car ad, or 0 when
        /// none sells it.
        /// </summary>
        public float NewPrice(string model)
        {
            Load();
            foreach (Ad ad in ads.Values)
            {
                if (ad.category == Ad.Category.Newcar && ad.items[0] == model)
                {
                    return listPrices[ad.id];
                }
            }
            return 0f;
        }

        /// <summary>
        /// Up to max ads of the category in the issue's order, the favourites first.
        /// </summary>
        public Ad[] GetAds(Ad.Category category, int max)
        {
            Load();
            var list = new List<Ad>();
            foreach (bool favorite in new[] { true, false })
            {
                foreach (Ad ad in order)
                {
                    if (ad.category == category && ad.favorite == favorite && list.Count < max)
                    {
                        list.Add(ad);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// One more ad of those in the newspaper and on offer expires, unseen until it is picked.
        /// </summary>
        public void ExpireOneItem()
        {
            expiredItems++;
            var open = order.FindAll(ad => ad.inNewspaper && ad.status == Ad.Status.Available);
            if (open.Count > 0)
            {
                open[Random.Range(0, open.Count)].status = Ad.Status.ExpiredHidden;
            }
        }

        /// <summary>
        /// Buys an ad on offer that the player can pay and the current mission allows (it says
        /// why not): a car, used as its ad gives it, goes to a free place of the garage and
        /// becomes the player's car, and CAR "buy_car" is raised with its name; parts go to the
        /// garage storage, and nothing is charged unless each of them was made. The profile is
        /// saved and "newspaper_ad_bought" raised.
        /// </summary>
        public void BuyItem(string id)
        {
            Ad ad = Get(id);
            if (ad == null || ad.status != Ad.Status.Available)
            {
                return;
            }
            Driver player = GM.Instance.Player;
            if (player.Balance < ad.price)
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                GM.Instance.Dialog(I18nExtension.i18n("drivers.seller.name"), "item_nomoney", true);
                return;
            }
            Mission mission = MissionControl.Instance.Mission;
            if (mission != null && !mission.AllowToBuy(ad, true))
            {
                return;
            }
            string carName = null;
            if (ad.category == Ad.Category.Newcar || ad.category == Ad.Category.Usedcar)
            {
                carName = ad.items[0];
                for (int n = 2; player.HasCar(carName); n++)
                {
                    carName = ad.items[0] + " " + n;
                }
                CarLogic car = VFactory.Instance.CreateCar(ad.items[0], carName);
                if (car == null)
                {
                    return;
                }
                if (ad.category == Ad.Category.Usedcar)
                {
                    Wear(car, ad.modifier);
                }
                VFactory.Instance.Save(car);
                Profile.Instance.AddCar(carName);
                ParkingManager.Instance.MoveCarToGarage(carName);
                ParkingManager.Instance.ParkCar(car);
                player.AddCar(car);
                player.SetActiveCar(carName, false, null, null, true);
            }
            else
            {
                var parts = new List<VComp>();
                foreach (string item in ad.items)
                {
                    parts.Add(VFactory.Instance.CreatePart("VComp", item, ad.brand));
                }
                bool made = !parts.Contains(null);
                ParkingHouse garage = ParkingManager.Instance.GetParkingHouse("garage");
                foreach (VComp part in parts.FindAll(p => p != null))
                {
                    if (made)
                    {
                        garage.AddItemToStore(null, part);
                    }
                    Object.Destroy(part.gameObject);
                }
                if (!made)
                {
                    return;
                }
            }
            player.Balance -= ad.price;
            ad.status = Ad.Status.Sold;
            if (carName != null)
            {
                GM.Instance.Event(GameEventType.CAR, "buy_car", carName);
            }
            Profile.Instance.Save();
            AudioManager.Instance.PlaySound("sfx.ui.pay");
            GM.Instance.Event(GameEventType.UI, "newspaper_ad_bought", id);
        }

        /// <summary>
        /// A used car in the condition of its ad: every part worn about that far, the oil used and
        /// aged, the coolant below full, and the dirt and rust of its years in its record, which
        /// the painted parts take over.
        /// </summary>
        private static void Wear(CarLogic car, float condition)
        {
            foreach (VComp part in car.Parts)
            {
                part.Modifier *= condition * Random.Range(0.9f, 1.1f);
            }
            car.oil.Amount = car.oil.MaxAmount * (1f + condition) / 2f;
            car.water.Amount = car.water.maxAmount * (1f + condition) / 2f;
            var stats = (Stats)car.Get(VComponent.Stats);
            stats.Dirt = 1f - condition;
            stats.Rust = (1f - condition) / 2f;
            car.Command(InternalCommandType.UpdateMaterials);
        }
    }
}
