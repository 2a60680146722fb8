/*
 * Builds one event card from localized strings keyed "events.<id>.*", plus result data from
 * RaceManager and purchase state from DLCManager. Assigning eventID runs UpdateCard. UpdateCard
 * picks the title, mode icons and badge, decides whether the card is locked, and then fills either
 * the data sheet (laps, bet and reward ranges, cup, limitations) or the locked message.
 * Limitations are a comma list of "kind:value" pairs: SetLimitation shows them as icons, and the
 * static IsValidRace checks them against a driver's car. The practice, mission, dlc and blocked
 * fields are read during that rebuild, so set them before eventID.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK;
using JALVIVIK.Vehicle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace JALVIVIK.DirtyRace
{
	public class EventCard : MonoBehaviour
	{
		/// <summary>
		/// These two IDs have no "events.&lt;id&gt;.order" key read for them. The multiplayer card
		/// stops UpdateCard early, and the DLC card always ends up locked.
		/// </summary>
		public const string multiplayerEventID = "multiplayer";
		public const string dlcEventID = "dlc_event";



		string m_eventID;

		/// <summary>
		/// Assigning the ID rebuilds the whole card at once, so assignment is what triggers a
		/// refresh.
		/// </summary>
		public string eventID
		{
			get { return m_eventID; }
			set
			{
				m_eventID = value;
				UpdateCard();
			}
		}
		
		/// <summary>
		/// This is the text after the first underscore, matched against RaceResult.race. For
		/// example "a_b_c" gives "b_c", and an ID with no underscore gives an empty string.
		/// </summary>
		public string race
		{
			get
			{
				int index = eventID.IndexOf('_');
				if(index == -1)
				{
					return "";
				}
				return eventID.Substring(index + 1);
			}
		}
		
		/// <summary>
		/// Special and mission cards return -1, so they sort ahead of numbered events. Other IDs
		/// read "events.&lt;id&gt;.order", and int.Parse throws if that text is not an integer.
		/// </summary>
		public int order
		{
			get
			{
				if(eventID == multiplayerEventID || eventID == dlcEventID || mission)
				{
					return -1;
				}
				return int.Parse(I18nExtension.i18n(string.Format("events.{0}.order", eventID)));
			}
		}
		
		/// <summary>
		/// Only UpdateCard writes this here. Unlike eventID, the setter does not refresh the card.
		/// </summary>
		public bool locked
		{
			get { return m_locked; }
			set
			{
				m_locked = value;
			}
		}
		
		
		
		public Button backgroundButton;
		
		public RectTransform dataSheet;
		public RectTransform lockedGroup;
		public Text lockedText;
		
		public Text missionTitle;
		public Text title;
		public Text bestResults;
		public Image timetrialIcon;
		public Image raceIcon;
		public Image challengeIcon;
		public Image practiceIcon;
		public Text laps;
		public Text bet;
		public Text rewards;
		public Image cup;
		public Image reverseIcon;
		public Image raceBadge;
		public Image[] limitationIcons;
		public Text[] limitationTexts;
		
		public Sprite defaultBackground;
		public Sprite defaultBackgroundOver;
		public Sprite missionBackground;
		public Sprite missionBackgroundOver;
		
		public Sprite nolimitIcon;
		public Sprite carIcon;
		public Sprite tireIcon;
		public Sprite powerIcon;
		public Sprite weightIcon;
		public Sprite skillIcon;
		public Sprite chassisIcon;
		
		public Sprite waleaIcon;
		public Sprite wanjaIcon;
		public Sprite buthanbangIcon;
		public Sprite jinguIcon;
		public Sprite maguraIcon;
		public Sprite pananiaIcon;
		public Sprite narnooIcon;
		public Sprite dragBadge;
		public Sprite amateurBadge;
		public Sprite proBadge;
		public Sprite revheadBadge;
		public Sprite projectBadge;
		
		public Image unlockTrackBackground;
		
		public Image unlockTrackImalona;
		public Image unlockTrackGutta;
		public Image unlockTrackYanaginForest;
		public Image unlockTrackMountYanagin;
		public Image unlockTrackDoogaMine;
		public Image unlockTrackBoodjaLake400;
		public Image unlockTrackBoodjaLake800;
		public Image unlockTrackBoodjaLake1600;
		public Image unlockTrackBulletRun;
		
		public Sprite goldCup;
		public Sprite silverCup;
		public Sprite bronzeCup;
		
		/// <summary>
		/// This is the finishing position from RaceManager for this race. 0 shows no cup, 1 to 3
		/// pick gold, silver and bronze, and anything higher hides the cup.
		/// </summary>
		int m_position;
		public int position
		{
			get { return m_position; }
			set { m_position = value; }
		}
		
		/// <summary>
		/// Set to false when the event's ".usebets" key reads "0".
		/// </summary>
		public bool usebets = true;
		public string prize = "";
		
		bool m_locked = true;
		
		public bool practice;
		public bool mission;
		public string dlc;
		public bool blocked;

		/// <summary>
		/// Holds the raw comma list last shown by SetLimitationInfos, or an empty string when the
		/// event has none. It uses the same format that IsValidRace parses.
		/// </summary>
		public string limitations;
		
		void Awake()
		{
		}
		
		public void UpdateCard()
		{
			// The multiplayer card gets only its title and the mission-style background, then
			// returns. Every other element keeps what it showed before.
			if(eventID == multiplayerEventID)
			{
				title.text = multiplayerEventID;
				name = title.text;
				backgroundButton.image.sprite = missionBackground;
				SpriteState ss = default(SpriteState);
				ss.highlightedSprite = missionBackgroundOver;
				ss.pressedSprite = missionBackgroundOver;
				backgroundButton.spriteState = ss;
				cup.enabled = false;
				reverseIcon.enabled = false;
				return;
			}
			else if(eventID == dlcEventID)
			{
				// The DLC card has no event keys, so its title is blanked here and it is forced to
				// locked further down.
				title.text = "";
				cup.enabled = false;
				reverseIcon.enabled = false;
			}
			
			if(mission)
			{
				// Mission cards swap to the mission background, and the highlighted and pressed
				// states both use the hover sprite.
				backgroundButton.image.sprite = missionBackground;
				SpriteState ss = default(SpriteState);
				ss.highlightedSprite = missionBackgroundOver;
				ss.pressedSprite = missionBackgroundOver;
				backgroundButton.spriteState = ss;
			}
			
			string mode = null;
			string badge = null;
			
			// This stays null only for the DLC card, which always ends up locked and returns
			// before any prefix-based key is read.
			string prefix = null;
			if(eventID != dlcEventID)
			{
				prefix = string.Format("events.{0}", eventID);
				if(!mission)
				{
				I18n.Instance.ContainsKey(prefix + ".order");
				}
				if(practice && !mission)
				{
					title.text = I18nExtension.i18n(prefix + ".practice_title");
				}
				else
				{
					title.text = I18nExtension.i18n(prefix + ".title");
				}
	
				// Renames the GameObject after the localized title.
				name = title.text;
				
				mode = I18nExtension.i18n(prefix + ".mode");
				// In practice mode only the practice icon shows, whatever the mode says. RACE and
				// SPEED share one icon.
				timetrialIcon.enabled = (mode == "TIME" && !practice);
				raceIcon.enabled = ((mode == "RACE" || mode == "SPEED") && !practice);
				challengeIcon.enabled = (mode == "CHALLENGE" && !practice);
				practiceIcon.enabled = practice;
				
				SetReverseIcon(prefix + ".reverse");
				// The badge value is kept so the reward calculation below can tell drag events
				// apart.
				badge = SetBadgeIcon(prefix + ".badge");
			}

			// The card starts locked. Practice and mission cards are always open. For a purchased
			// DLC, a missing RaceManager entry still leaves the card unlocked and only affects the
			// trophy.
			locked = true;
			if(practice || mission)
			{
				locked = false;				
			}
			else if(!string.IsNullOrEmpty(dlc) && DLCManager.Instance.IsPurchased(dlc))
			{
				locked = false;
				foreach(RaceResult result in RaceManager.Instance.GetAvailableRaces(true))
				{
					if(result.race == race)
					{
						m_position = result.position;
					}
				}
			}
			else
			{
				// An event unlocks only if RaceManager lists a result with a matching race. If
				// several match, the last one sets the position.
				foreach(RaceResult result in RaceManager.Instance.GetAvailableRaces(true))
				{
					if(result.race == race)
					{
						locked = false;
						m_position = result.position;
					}
				}
			}
			// Blocked cards and the DLC card stay locked, whatever the checks above found.
			if(blocked)
			{
				locked = true;
			}
			if(eventID == dlcEventID)
			{
				locked = true;
			}
			
			// Exactly one of the data sheet and the locked panel is shown.
			dataSheet.gameObject.SetActive(!locked);
			lockedGroup.gameObject.SetActive(locked);
			if(!locked)
			{
				if(!practice)
				{					
					SetTrackBadge(prefix + ".unlock");
					
					laps.text = I18nExtension.i18n(prefix + ".laps");
					// A usebets value of "0" replaces the money ranges with the mission reward
					// text.
					if(I18n.Instance.ContainsKey(prefix + ".usebets") && I18nExtension.i18n(prefix + ".usebets") == "0")
					{
						usebets = false;
						rewards.text = I18nExtension.i18n("race.lobby.reward_mission");
						bet.text = "--";
					}
					else
					{
						string format = "{0} - {1}";
						if(I18n.Instance.ContainsKey(prefix + ".bet"))
						{
							format = I18nExtension.i18n(prefix + ".bet");
						}
						// The invariant culture makes text such as "12.5" parse the same in every
						// locale. float.Parse throws if the text is not a number.
						float highbet = float.Parse(I18nExtension.i18n(prefix + ".bet_high"), CultureInfo.InvariantCulture);
						float lowbet = float.Parse(I18nExtension.i18n(prefix + ".bet_low"), CultureInfo.InvariantCulture);
						bet.text = string.Format(format, I18n.Currency(lowbet), I18n.Currency(highbet));
						
						format = "{0} - {1}";
						if(I18n.Instance.ContainsKey(prefix + ".rewards"))
						{
							format = I18nExtension.i18n(prefix + ".rewards");
						}
						// Rewards default to twice the bet, so bets of 100 to 400 give 200 to 800.
						// RACE events without the drag badge use bet × 4 × 0.625 instead, which
						// gives 250 to 1000.
						float lowreward = lowbet * 2;
						float highreward = highbet * 2;
						if(mode == "RACE" && badge != "drag")
						{
							lowreward = lowbet * 4 * 0.625f;
							highreward = highbet * 4 * 0.625f;
						}
						rewards.text = string.Format(format, 
							I18n.Currency(lowreward),
							I18n.Currency(highreward));
					}
					
					if(m_position == 0)
					{
						cup.enabled = false;
					}
					else 
					{
						cup.enabled = true;
						if(m_position == 1)
						{
							cup.sprite = goldCup;
						}
						else if(m_position == 2)
						{
							cup.sprite = silverCup;						
						}
						else if(m_position == 3)
						{
							cup.sprite = bronzeCup;
						}
						else
						{
							cup.sprite = null;
							cup.enabled = false;
						}
					}
				}
				else
				{
					// Practice cards show dashes and never show a cup or best results.
					laps.text = "-";
					rewards.text = "-";
					bet.text = "-";
					bestResults.enabled = false;
					cup.sprite = null;
					cup.enabled = false;
				}
				
				// Limitations are shown for practice cards too.
				SetLimitationInfos();
			}
			else
			{
				// The locked text is chosen in this order: the blocked message, then the
				// DLC-required message with the DLC's localized name, then the requirement event.
				if(blocked)
				{
					lockedText.text = I18nExtension.i18n("race.lobby.blocked");
					return;
				}
				if(eventID == dlcEventID)
				{
					lockedText.text = I18nExtension.i18n("common.store.dlcrequired").Replace("[dlcname]", I18nExtension.i18n(string.Format("common.{0}.name", dlc)));					
					return;
				}
				// The requirement is another event ID. Its track (the text before its first
				// underscore), position and title fill unlock_text as {0} position, {1} track name
				// and {2} title. Without a requirement key the locked text is left as it was.
				string requirekey = prefix + ".requirement";
				if(I18n.Instance.ContainsKey(requirekey))
				{
					string requirement = I18nExtension.i18n(requirekey);
					string racename = I18nExtension.i18n(string.Format("race.{0}.name", GetTrackName(requirement)));
					string position = I18nExtension.i18n(string.Format("events.{0}.position", requirement));
					string name = I18nExtension.i18n(string.Format("events.{0}.title", requirement));
					lockedText.text = string.Format(I18nExtension.i18n("race.lobby.unlock_text"), position, racename, name);
				}
			}
		}

		/// <summary>
		/// Places the card in its parent's local space with z 0 and resets its scale to one. Does
		/// nothing without a RectTransform.
		/// </summary>
		public void SetPosition(float x, float y)
		{
			RectTransform rt = GetComponent<RectTransform>();
			if(rt == null)
			{
				return;
			}
			rt.localScale = Vector3.one;
			rt.localPosition = new Vector2(x, y);
		}
		
		
		
		void SetReverseIcon(string id)
		{
			// The reverse icon shows only when the key exists and reads exactly "1".
			if(I18n.Instance.ContainsKey(id) && I18nExtension.i18n(id) == "1")
			{
				reverseIcon.enabled = true;
			}
			else
			{
				reverseIcon.enabled = false;
			}
		}
		
		
		
		/// <summary>
		/// Mission cards always get the project badge and return "project". Otherwise the badge
		/// key's value picks the sprite and is returned. An unlisted value keeps the previous
		/// sprite but still shows it, and a missing key hides the badge and returns null.
		/// </summary>
		string SetBadgeIcon(string id)
		{
			if(mission)
			{
				raceBadge.sprite = projectBadge;
				raceBadge.enabled = true;
				return "project";
			}
			
			if(I18n.Instance.ContainsKey(id))
			{
				string badge = I18nExtension.i18n(id);
				switch(badge)
				{
				case "walea": raceBadge.sprite = waleaIcon; break;
				case "wanja": raceBadge.sprite = wanjaIcon; break;
				case "buthanbang": raceBadge.sprite = buthanbangIcon; break;
				case "magura": raceBadge.sprite = maguraIcon; break;
				case "jingu": raceBadge.sprite = jinguIcon; break;
				case "panania": raceBadge.sprite = pananiaIcon; break;
				case "narnoo": raceBadge.sprite = narnooIcon; break;
				case "drag": raceBadge.sprite = dragBadge; break;
				case "amateur": raceBadge.sprite = amateurBadge; break;
				case "pro": raceBadge.sprite = proBadge; break;
				case "revhead": raceBadge.sprite = revheadBadge; break;
				}
				raceBadge.enabled = true;
				
				return badge;
			}
			else
			{
				raceBadge.enabled = false;
			}
			return null;
		}
		
		/// <summary>
		/// Every slot is hidden first so a shorter list leaves nothing stale. Then one slot is
		/// filled per comma entry, so the list must not have more entries than limitationIcons, and
		/// limitationTexts must be at least as long. A missing key shows a single no-limit slot.
		/// </summary>
		void SetLimitationInfos()
		{		
			string key = string.Format("events.{0}.limitations", eventID);
			for(int i = 0; i < limitationIcons.Length; i++)
			{
				limitationIcons[i].enabled = false;
				limitationTexts[i].enabled = false;
			}
			if(I18n.Instance.ContainsKey(key))
			{
				limitations = I18nExtension.i18n(key);
				string[] properties = limitations.Split(',');
				for(int i = 0; i < properties.Length; i++)
				{
					SetLimitation(i, properties[i]);
				}
			}
			else
			{
				limitations = "";
				SetLimitation(0, "nolimit:nolimit");
			}
		}
		
		/// <summary>
		/// Reads a comma list of event IDs that this event unlocks. For each one whose track
		/// RaceManager still reports as locked, it shows the unlock background and that track's
		/// image; Redland hides the background instead. This method only turns images on.
		/// </summary>
		void SetTrackBadge(string id)
		{
			if(I18n.Instance.ContainsKey(id))
			{
				string[] unlockedEvents = I18nExtension.i18n(id).Split(',');

				foreach(string item in unlockedEvents)
				{
					string raceName = GetTrackName(item);

					if(RaceManager.Instance.IsLocked(raceName))
					{
						unlockTrackBackground.enabled = true;

						switch(raceName)
						{
							case "Redland":
								unlockTrackBackground.enabled = false;								
								break;
							case "Imalona":
								unlockTrackImalona.enabled = true;
								break;
							case "Gutta":
								unlockTrackGutta.enabled = true;
								break;
							case "Yanagin":
								unlockTrackYanaginForest.enabled = true;
								break;
							case "MountYanagin":
								unlockTrackMountYanagin.enabled = true;
								break;
							case "DoogaMine":
								unlockTrackDoogaMine.enabled = true;
								break;
							case "BoodjaLake400":
								unlockTrackBoodjaLake400.enabled = true;
								break;
							case "BoodjaLake800":
								unlockTrackBoodjaLake800.enabled = true;
								break;
							case "BoodjaLake1600":
								unlockTrackBoodjaLake1600.enabled = true;
								break;
							case "BulletRun":
								unlockTrackBulletRun.enabled = true;
								break;
						}						
					}
				}
			}
		}
		
		/// <summary>
		/// Each entry is "kind:value", and the kind picks the icon. The value is either passed as
		/// an argument to the localized text (maxpower, minweight) or used to build the key (tire,
		/// skill, chassis). An unrecognized kind still enables the icon, with its old sprite and an
		/// empty text.
		/// </summary>
		void SetLimitation(int index, string limitation)
		{
			string[] set = limitation.Split(':');
			string raceInfo = "";
			
			limitationIcons[index].enabled = true;

			switch(set[0])
			{
			case "nolimit":
				// For missions, "no limit" is shown as requiring the project car.
				if(mission)
				{
					raceInfo = I18nExtension.i18n("race.limits.projectcar");
					limitationIcons[index].sprite = carIcon;						
				}
				else
				{
					raceInfo = I18nExtension.i18n(string.Format("race.limits.{0}", set[0]));
					limitationIcons[index].sprite = nolimitIcon;
				}

				break;
			case "maxpower":
				raceInfo = I18nExtension.i18n(string.Format("race.limits.{0}", set[0]), set[1]);
				limitationIcons[index].sprite = powerIcon;
				break;
			case "minweight":
				raceInfo = I18nExtension.i18n(string.Format("race.limits.{0}", set[0]), set[1]);
				limitationIcons[index].sprite = weightIcon;
				break;
			case "tire":
				raceInfo = I18nExtension.i18n(string.Format("race.limits.{0}", set[1]));
				
				limitationIcons[index].sprite = tireIcon;
				break;
			case "car":
				if(set[1] == "projectcar")
				{
					raceInfo = I18nExtension.i18n("race.limits.projectcar");
				}
				else
				{
					// Car names other than projectcar are shown as written.
					raceInfo = set[1];
				}
				limitationIcons[index].sprite = carIcon;
				break;
			case "skill":
				raceInfo = I18nExtension.i18n(string.Format("common.playerinfo.{0}", set[1].ToLower(CultureInfo.InvariantCulture)));
				limitationIcons[index].sprite = skillIcon;
				break;
			case "chassis":
				raceInfo = I18nExtension.i18n(string.Format("vcomp.bodyvariant.{0}", set[1]));
				limitationIcons[index].sprite = chassisIcon;
				break;
			}

			limitationTexts[index].enabled = true;
			limitationTexts[index].text = raceInfo;

		}
		
		
		
		/// <summary>
		/// Returns the part before the first underscore, so "a_b" gives "a". Returns null for null
		/// or empty input, or when there is no underscore.
		/// </summary>
		public static string GetTrackName(string eventName)
		{
			if(!string.IsNullOrEmpty(eventName))
			{
				int start = eventName.IndexOf('_');
				if(start != -1)
				{
					return eventName.Substring(0, start);
				}
			}

			return null;
		}
		
		/// <summary>
		/// Returns an empty string when the driver's car meets every limitation. Otherwise it
		/// returns one "\n- label: info" line per failed rule, ready to append to a message.
		/// </summary>
		public static string IsValidRace(Driver driver, string limitations, bool mission)
		{
			string failures = "";
			
			if(limitations.Length == 0)
			{
				return failures;
			}
			
			foreach(string limitation in limitations.Split(','))
			{
				string[] set = limitation.Split(':');
				switch(set[0])
				{
				// A nolimit entry ends the check at once. It keeps failures collected from earlier
				// entries and skips the ones after it.
				case "nolimit":
					return failures;
				case "maxpower":
					// Values are rounded before comparing: power 150.4 becomes 150 and passes a
					// limit of 150, while 150.6 becomes 151 and fails.
					if(Mathf.Round(driver.car.Power) > int.Parse(set[1]))
					{						
						string raceProperty = I18nExtension.i18n("race.limits.power");
						string raceInfo = I18nExtension.i18n(string.Format("race.limits.{0}", set[0]), set[1]);

						failures += string.Format("\n- {0}: {1}", raceProperty, raceInfo);
					}
					break;
				case "minweight":
					if(Mathf.Round(driver.car.Mass) < int.Parse(set[1]))
					{
						string raceInfo = I18nExtension.i18n(string.Format("race.limits.{0}", set[0]), set[1]);
						
						failures += string.Format("\n- {0}: {1}", I18nExtension.i18n("race.limits.weight"), raceInfo);
					}
					break;
				case "tire":
					bool onlyOneType = true;
					string[] wheelpositions = new string[] { "SuspensionMountFL", "SuspensionMountFR", "SuspensionMountRL", "SuspensionMountRR" };
					// Every mounted tire's Type name must equal the value. Empty mounts, which
					// come back null, are ignored.
					foreach(string position in wheelpositions)
					{
						Tire tire = (Tire)driver.car.Get("Tire", position);
						if(tire != null)
						{
							if(tire.Type.ToString() != set[1])
							{
								onlyOneType = false;
							}
						}
					}
					if(!onlyOneType)
					{
						failures += string.Format("\n- {0}: {1}", I18nExtension.i18n("race.limits.tire"), I18nExtension.i18n(string.Format("race.limits.{0}", set[1])));		
					}
					break;
				case "car":
					// Brand limits are skipped for missions.
					if((driver.car.carBrand).ToString() != set[1] && !mission)
					{
						failures += string.Format("\n- {0}: {1}", I18nExtension.i18n("race.limits.car"), set[1]);
					}
					break;
				case "skill":
					string skillString = set[1].ToUpper();
					// A skill that is empty or fails to parse stays NONE. The driver passes if
					// their skill is not below the required one in enum order.
					Driver.Skills skill = Driver.Skills.NONE;
					try
					{
						if(!string.IsNullOrEmpty(skillString))
						{
							skill = (Driver.Skills)Enum.Parse(typeof(Driver.Skills), skillString);
						}
					}
					catch(Exception)
					{
					}
					if(driver.Skill < skill)
					{
						failures += string.Format("\n- {0} {1}", 
							I18nExtension.i18n("common.playerinfo.skill"),
							I18nExtension.i18n(string.Format("common.playerinfo.{0}", skillString.ToLower(CultureInfo.InvariantCulture)))
							);
					}
					break;
				case "chassis":
					// Enum.Parse throws ArgumentException if the value is not a BodyVariant name.
					if(driver.car.body.bodyVariant != (BodyVariant)Enum.Parse(typeof(BodyVariant), set[1]))
					{
						failures += string.Format("\n- {0}: {1}", I18nExtension.i18n("race.limits.chassis"), set[1]);
					}
					break;
				}
			}
			
			return failures;
		}
		
	}
	
	/// <summary>
	/// Sorts cards ascending by order, so special and mission cards (order -1) come first.
	/// </summary>
	public class EventCardComparer : IComparer<EventCard>
	{
		/// <summary>
		/// Events with equal order put the practice card first. If both are practice, they rank
		/// equal.
		/// </summary>
		public int Compare(EventCard a, EventCard b)
		{
			if(a.order == b.order)
			{
				if(a.practice && !b.practice)
				{
					return -1;
				}
				else if(b.practice && !a.practice)
				{
					return 1;
				}
			}
			// Example: orders 3 and 5 give -2, so the order-3 card comes first.
			return a.order - b.order;
		}	
	}
}
