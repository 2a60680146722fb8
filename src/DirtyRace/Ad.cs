/*
 * Holds one classified ad: its category, item and blueprint ids, vehicle brand and model, price,
 * and listing state such as status, counter, favorite and newspaper flags. Title and Text store
 * translation keys, and their getters look the key up through I18n and pass the result to Format.
 * Format fills placeholders with localized names and escapes commas. Text returns an empty string
 * when its key has no translation, while Title always looks its key up.
 */
using System;

namespace JALVIVIK.DirtyRace
{
	public class Ad
	{
		public enum Category { Any, News, Newcar, Usedcar, Parts, Cooling, Electric, Interior, Engine, Filter, Suspension, Drive, Swaybar, Brake, Rim, Tire, Wheel, Gear, Exhaust, Body };



		public enum Status { NotAvailable, Available, Sold, ExpiredHidden, Expired };

		public Ad.Category category;

		public string[] items;

		public string id;

		public string brand;

		public string model;

		private string title;

		private string text;

		public float price;

		public string Title
		{
			get
			{
				return this.Format(I18n.Instance.Get(this.title));
			}
			set
			{
				this.title = value;
			}
		}

		public string Text
		{
			get
			{
				// A text key with no translation yields an empty string, so ToString and callers
				// get no text rather than the raw key.
				if (!I18n.Instance.ContainsKey(this.text))
				{
					return "";
				}
				return this.Format(I18n.Instance.Get(this.text));
			}
			set
			{
				this.text = value;
			}
		}

		public float modifier;

		public Ad.Status status;

		public int counter;

		public bool favorite;

		public string[] blueprints;

		public int strikethrough;

		public bool inNewspaper;

		public Ad()
		{
			// Defaults describe an available ad with no items, no blueprints, empty brand and
			// model, and a price modifier of 1.
			this.items = new string[0];
			this.blueprints = new string[0];
			this.model = "";
			this.brand = "";
			this.modifier = 1f;
			this.status = Ad.Status.Available;
			this.counter = 0;
			this.favorite = false;
			this.strikethrough = -1;
			this.inNewspaper = false;
		}

		public override string ToString()
		{
			return string.Format("id:{0} category:{1} title:{2} price:{3} text:{4}", new object[]
			{
				this.id,
				this.category,
				this.Title,
				this.price,
				this.Text
			});
		}

		private string Format(string ret)
		{
			ret = ret.Trim();
			// Each placeholder builds its lookup key from a field, e.g. brand "X" gives the key
			// "vcomp.brand.X" for [brand].
			if (ret.Contains("[brand]"))
			{
				ret = ret.Replace("[brand]", I18n.Instance.Get(string.Format("vcomp.brand.{0}", this.brand)));
			}
			if (ret.Contains("[type]"))
			{
				ret = ret.Replace("[type]", I18n.Instance.Get(string.Format("vcomp.id.{0}", this.model)));
			}
			if (ret.Contains("[name]"))
			{
				// Cars resolve [name] from the first item under "vcomp.car."; every other category
				// uses "vcomp.name." instead.
				if (this.category == Ad.Category.Newcar || this.category == Ad.Category.Usedcar)
				{
					ret = ret.Replace("[name]", I18n.Instance.Get(string.Format("vcomp.car.{0}", this.items[0])));
				}
				else
				{
					// Falls back to the first blueprint only when items is empty; with both arrays
					// empty, the blueprints[0] index throws IndexOutOfRangeException.
					string key = string.Format("vcomp.name.{0}", (this.items.Length == 0) ? this.blueprints[0] : this.items[0]);
					ret = ret.Replace("[name]", I18n.Instance.Get(key));
				}
			}
			// Runs after substitution, so commas inside inserted names are turned into %2c as
			// well.
			return ret.Replace(",", "%2c");
		}
	}
}
