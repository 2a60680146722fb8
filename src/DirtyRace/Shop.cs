using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The products on sale, read from Resources/Data/shop: one line a product,
    /// "id,name,type,brand,blueprint" (blueprint 1 for a part built with the parts mounted on it).
    /// </summary>
    public class Shop
    {
        private Dictionary<string, ShopItem> items;

        public ShopItem GetItem(string productId)
        {
            if (items == null)
            {
                items = new Dictionary<string, ShopItem>();
                TextAsset data = Resources.Load<TextAsset>("Data/shop");
                foreach (string line in data.text.Split('\n'))
                {
                    string[] fields = line.Trim().Split(',');
                    if (fields.Length == 5)
                    {
                        items[fields[0]] = new ShopItem
                        {
                            name = fields[1],
                            type = fields[2].ToEnum<VComponent>(),
                            brand = fields[3].ToEnum<Brand>(),
                            blueprint = fields[4] == "1"
                        };
                    }
                }
            }
            ShopItem item;
            return items.TryGetValue(productId, out item) ? item : null;
        }
    }
}
