using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The classified ads. Each ad is a products entry, its id the entry's "group.key", e.g.
    /// products.newspaper_wanja.Wanja_75_new="Newcar,12000,Wanja,Wanja_75,Wanja_75": category,
    /// list price, brand, model and the items sold, separated by ';'. Every issue sells the ads
    /// at up to a tenth above or below their list price.
    /// </summary>
    public class Newspaper
    {
        private const float priceSpread = 0.1f;

        // The page the newspaper opens on.
        public int activePage;

        private Dictionary<string, Ad> ads;
        private readonly Dictionary<string, float> listPrices = new Dictionary<string, float>();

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
                    if (fields.Length != 5)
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
                    ads[ad.id] = ad;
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
        /// A new issue: every ad is on offer again, at a new price near its list price.
        /// </summary>
        public void Randomize()
        {
            Load();
            foreach (Ad ad in ads.Values)
            {
                ad.price = Mathf.Round(listPrices[ad.id] * Random.Range(1f - priceSpread, 1f + priceSpread));
                ad.status = Ad.Status.Available;
            }
        }
    }
}
