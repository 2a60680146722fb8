/*
 * Builds a paged lobby of race event cards for the current track, sorting events into groups using
 * keys read through I18n. OnEnable restores the saved group and page from RaceManager, calls
 * Redraw to rebuild the cards and navbar, then calls Refresh to show only the four cards of the
 * current page. Page and group changes are written back into RaceManager dictionaries, keyed by
 * track and by "track_group", so the lobby reopens on the same group and page. GM UI, game and
 * race events drive paging, leaving the track and refreshing. OnClick checks the chosen card and
 * hands its race to RaceManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Rewired;

namespace JALVIVIK.DirtyRace
{
    public class RaceLobby : MonoBehaviour
    {
        public Transform cardsGroup;
        public Transform navbarGroup;
        public GameObject eventGroupButton;
        public RectTransform cardPosition;
        public GameObject cardTemplate;
        public GameObject navbarIconTemplate;
        public GameObject navbarButtonTemplate;
        public Sprite navbarSprite;
        public Sprite navbarSpriteDisabled;
        public Sprite navbarSpriteGold;
        public Sprite navbarSpriteSilver;
        public Sprite navbarSpriteBronze;
		public Sprite navbarSpriteMission;
        public Button nextButton;
        public Button prevButton;
        public Button nextGroupButton;
        public Button prevGroupButton;
        public Text groupText;
        public Toggle unlockAll;

        /// <summary>
        /// Created at most once, in Refresh, from the Resources path plus trackID; it stays null
        /// while the player has no car.
        /// </summary>
        private GameObject racemodeHeader = null;
        private string racemodeHeaderPath = "Prefabs/UI/Racemode_header/";
        private Text trackLength;
        private Text trackType;
        private Text trackRevhead;
        private Text trackInfo;

        private string trackID;
        /// <summary>
        /// Set by Redraw from the current mission; OnEnable reads it after Redraw to mark every
        /// non-mission card as blocked.
        /// </summary>
        private bool lobbyBlockedByMission;

        private List<EventCard> cards = new List<EventCard>();
        private List<Image> navbarIcons = new List<Image>();
        private List<Button> navbarButtons = new List<Button>();
        /// <summary>
        /// Distinct group names for the current track, in the order they were first found; the
        /// group field is an index into this list.
        /// </summary>
        private List<string> groups = new List<string>(); 

        private int m_page = 0;
        /// <summary>
        /// The setter stores the page in RaceManager under "trackID_group", for example "Gutta_1"
        /// for group 1 of Gutta. Because the key uses the current group, group must already hold
        /// its new value when page is assigned.
        /// </summary>
        private int page
        {
            get { return m_page; }
            set
            {
                m_page = value;
                // set page property in RaceManager
                var key = string.Format("{0}_{1}", trackID, group);
                RaceManager.Instance.raceLobbyPage[key] = m_page;
            }
        }
        /// <summary>
        /// Not clamped here; Redraw falls back to the first group name when this index is past the
        /// end of groups.
        /// </summary>
        private int group = 0;

        void Awake()
        {

        }

        /// <summary>
        /// Destroys every card, navbar icon and navbar button from the last build, then rebuilds
        /// all of them for the current group. Pass refresh as true to apply paging at the end;
        /// OnEnable passes false because it blocks cards before calling Refresh itself.
        /// </summary>
        void Redraw(bool refresh = false)
        {
            for (int i = cards.Count -1; i >=0; i--)
            {
                Destroy(cards[i].gameObject);
            }
            cards.Clear();

            for (int i = navbarIcons.Count -1; i >= 0; i--)
            {
                Destroy(navbarIcons[i].gameObject);
            }
            navbarIcons.Clear();

            for (int i = navbarButtons.Count -1; i>=0; i--)
            {
                Destroy(navbarButtons[i].gameObject);
            }
            navbarButtons.Clear();

            string[] eventStrings = I18n.Instance.Keys("events");
            // For each event whose unlock value lists other events, for example "B,C" on event A,
            // sets events.B.requirement and events.C.requirement to A. An existing requirement key
            // is never overwritten, so the first unlocking event to be processed keeps the entry.
            foreach (string eventString in eventStrings)
            {
				// although it has nothing to do with this, we need to make 
				// provide requirements for events by referencing the events unlock
				var unlockKey = string.Format("events.{0}.unlock", eventString);
				if (I18n.Instance.ContainsKey(unlockKey))
				{
					var eventsThatCanBeUnlocked = unlockKey.i18n().Split(',');
					foreach (var eventThatCanBeUnlocked in eventsThatCanBeUnlocked)
					{
						var requirementString = string.Format("events.{0}.requirement", eventThatCanBeUnlocked);
						if (!I18n.Instance.ContainsKey(requirementString))
						{
							I18n.Instance.Set(requirementString, eventString);
						}
					}
				}
			}
			
            // See if there's a mission event.
            Mission mission = MissionControl.Instance.Mission;
            // With no mission the lobby is never blocked.
            lobbyBlockedByMission = mission != null ? mission.BlocksRaceEvents() : false;

            // A mission card is added only while the mission is not DONE and its race event ID
            // starts with trackID. It enters the list before sorting, so the comparer decides
            // where it ends up.
            if (mission != null && mission.IsMissionComplete() != Mission.TaskState.DONE)
            {
                string raceEvent = MissionControl.Instance.Mission.GetRaceEvent();
                if (!string.IsNullOrEmpty(raceEvent) && raceEvent.StartsWith(trackID))
                {
                    GameObject instance = Instantiate(cardTemplate);
                    instance.transform.SetParent(cardsGroup, false);
                    EventCard card = instance.GetComponent<EventCard>();

                    card.mission = true;
                    card.practice = mission.IsPractice();
                    card.eventID = raceEvent;
                    card.prize = mission.GetPrize(false);
                    instance.SetActive(true);
                    cards.Add(card);
                }
            }

			groups.Clear();

			// First pass: collects the group names of this track's events, skipping events marked
			// mission-only with the value "1".
			foreach (string eventString in eventStrings)
            {
                if (eventString.StartsWith(trackID))
                {
                    string missionKey = string.Format("events.{0}.mission", eventString);
                    if (!I18n.Instance.ContainsKey(missionKey) || missionKey.i18n() != "1")
                    {
                        string eventGroupText = string.Format("events.{0}.group", eventString).i18n();
                        if (!groups.Contains(eventGroupText))
                        {
							groups.Add(eventGroupText);
						}
					}
                }
            }   

			// see if we need to add an extra "convertible" group
			{
				int eventCount = 0;
				// The convertible group is added only when the DLC event count for this track
				// parses as an integer greater than zero. A value that does not parse adds no
				// group.
				if (int.TryParse(string.Format("common.dlc_events.{0}.{1}", "convertible", trackID).i18n(), out eventCount))
				{
					if (!groups.Contains("convertible") && eventCount > 0)
					{
						groups.Add("convertible");
					}
				}
			}
			

			// An index past the end, for example group 2 when only two groups exist, shows the
			// first group, while the group field itself keeps its old value.
			var currentGroup = (group < groups.Count) ? groups[group] : groups[0];
			groupText.text = string.Format("race.groups.{0}", currentGroup).i18n();

			// Second pass: creates cards only for this track's non-mission events in the current
			// group, using the same filters as the group pass.
			foreach (string eventString in eventStrings)
            {
                if (!eventString.StartsWith(trackID))
                {
                    continue;
                }

                string missionKey = string.Format("events.{0}.mission", eventString);
                if (I18n.Instance.ContainsKey(missionKey) && missionKey.i18n() == "1")
                {
                    continue;
                }

				if (string.Format("events.{0}.group", eventString).i18n() != currentGroup)
				{
					continue;
				}

				// check if there's an event with practice
				string hasPracticeKey = string.Format("events.{0}.has_practice", eventString);
				// An event with has_practice set to "1" gets a practice card placed before its
				// race card.
				if(I18n.Instance.ContainsKey(hasPracticeKey) && hasPracticeKey.i18n() == "1")
				{
					GameObject instancePractice = Instantiate(cardTemplate);
					instancePractice.transform.SetParent(cardsGroup, false);
					EventCard cardPractice = instancePractice.GetComponent<EventCard>();
					cardPractice.practice = true;
					cardPractice.eventID = eventString;
					instancePractice.SetActive(true);
					cards.Add(cardPractice);
				}

				// create racing event
				GameObject instanceRace = Instantiate(cardTemplate);
				instanceRace.transform.SetParent(cardsGroup, false);
				EventCard cardRace = instanceRace.GetComponent<EventCard>();
				// In the convertible group, an unpurchased DLC shows the placeholder ID
				// "dlc_event" instead of the real event.
				if (currentGroup == "convertible")
				{
					cardRace.dlc = "convertible";
					if (!DLCManager.Instance.IsPurchased("convertible"))
					{
						cardRace.eventID = "dlc_event";
					}
					else
					{
						cardRace.eventID = eventString;
					}
				}
				else
				{
					// default event setup - group EventCards may rely on the eventID
					cardRace.eventID = eventString;
				}
				instanceRace.SetActive(true);
				cards.Add(cardRace);
			}

			// To add the convertible to the racing loby - just add some fake EventCards with the location
			if (currentGroup == "convertible" && !DLCManager.Instance.IsPurchased("convertible"))
			{
				int eventCount = 0;
				if (int.TryParse(string.Format("common.dlc_events.{0}.{1}", currentGroup, trackID).i18n(), out eventCount))
				{
					for(int i = 0; i < eventCount; ++i)
					{
						GameObject instanceRace = Instantiate(cardTemplate);
						instanceRace.transform.SetParent(cardsGroup, false);
						EventCard cardRace = instanceRace.GetComponent<EventCard>();
						cardRace.dlc = "convertible";
						cardRace.eventID = "dlc_event";
						instanceRace.SetActive(true);
						cards.Add(cardRace);
					}
				}
			}

			// sort the cards
			cards.Sort(new EventCardComparer());

			// arrange cards
			float x = cardPosition.localPosition.x;
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].SetPosition(x, cardPosition.localPosition.y);
                x += cardPosition.sizeDelta.x; // Cards are a little overlapping (higher numbers are in the back)
                if (x > cardPosition.localPosition.x + (3 * cardPosition.sizeDelta.x))
                {
                    x = cardPosition.localPosition.x; // Take card back to front again
                }
            }

            // Add navbar icons
            x = (cards.Count - 1) * -50 / 2;
            for (int i = 0; i < (cards.Count + 3) / 4; i++) // Add ceil of division by four
            {
                GameObject instance = Instantiate(navbarButtonTemplate);
                instance.name = "navbarButton";
                instance.transform.SetParent(navbarGroup, false);
                Button navbarButton = instance.GetComponent<Button>();
                navbarButton.image.color = (page == i) ? Color.white : Color.clear;
                RectTransform rectTransform = instance.GetComponent<RectTransform>();
                rectTransform.localScale = Vector3.one;
                rectTransform.localPosition = new Vector2(x, 0f);
                // Stores the page index as text, the same form that ProcessUIEvent parses for
                // "RacelobbyPage".
                instance.GetComponent<ButtonHelper>().data = i.ToString();
                navbarButtons.Add(navbarButton);
                x += 200f;
            }
            x = (cards.Count - 1) * -50 / 2;
            foreach (EventCard card in cards)
            {
                GameObject instance = Instantiate(navbarIconTemplate);
                instance.name = "navbarIcon";
                instance.transform.SetParent(navbarGroup, false);
                Image navbarIconImage = instance.GetComponent<Image>();
                // A locked card always shows the disabled sprite. Otherwise positions 1 to 3 map
                // to gold, silver and bronze, and any other position gets the plain sprite.
                if (card.locked)
                {
                    navbarIconImage.sprite = navbarSpriteDisabled;
                }
                else
                {
                    if (card.position == 1)
                    {
                        navbarIconImage.sprite = navbarSpriteGold;
                    }
                    else if (card.position == 2)
                    {
                        navbarIconImage.sprite = navbarSpriteSilver;
                    }
                    else if (card.position == 3)
                    {
                        navbarIconImage.sprite = navbarSpriteBronze;
                    }
                    else
                    {
                        navbarIconImage.sprite = navbarSprite;
                    }
                }
                RectTransform rectTransform = instance.GetComponent<RectTransform>();
                rectTransform.localScale = Vector3.one;
                rectTransform.localPosition = new Vector2(x, 0f);
                instance.SetActive(true);
                navbarIcons.Add(navbarIconImage);
                x += 50f;
            }

            // The group switcher is shown only when there is more than one group, and each arrow
            // is enabled only when a group exists in its direction.
            eventGroupButton.SetActive((groups.Count > 1));
            prevGroupButton.interactable = (group > 0);
            nextGroupButton.interactable = (group < groups.Count  - 1);

            if (refresh) // If refresh flag then call base
            {
                Refresh();
            }
        }

        /// <summary>
        /// The order matters: the group is restored before the page key is built, Redraw sets
        /// lobbyBlockedByMission before the blocking loop reads it, and Refresh runs last to apply
        /// paging.
        /// </summary>
        void OnEnable()
        {
            trackID = RaceManager.Instance.TrackID;

            if (RaceManager.Instance.raceLobbyGroup.ContainsKey(trackID))
            {
                group = RaceManager.Instance.raceLobbyGroup[trackID];
            }

            // get page from RaceManager
            var key = string.Format("{0}_{1}", trackID, group);
            // Assigning through page also writes the same value back to RaceManager under the same
            // key.
            if (RaceManager.Instance.raceLobbyPage.ContainsKey(key))
            {
                page = RaceManager.Instance.raceLobbyPage[key];
            }

            Redraw();
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnGameEvent += ProcessGameEvent;
            GM.OnRaceEvent += ProcessRaceEvent;
            unlockAll.gameObject.SetActive(false);

            if (lobbyBlockedByMission)
            {
                foreach (EventCard card in cards)
                {
                    if (!card.mission)
                    {
                        card.blocked = true;
                        card.UpdateCard();
                    }
                }
            }
            Refresh();
        }

        void OnDisable()
        {
            GM.OnUIEvent -= ProcessUIEvent;
            GM.OnGameEvent -= ProcessGameEvent;
            GM.OnRaceEvent -= ProcessRaceEvent;
        }

        /// <summary>
        /// "Garage" simply closes the lobby. "LeaveTrack" sends a player with no car to the garage;
        /// otherwise it sets the travel position for trackID and loads the track that contains it.
        /// Imalona and Gutta set a DRIVE game mode and load Redland instead of raising "Drive". A
        /// trackID not listed in the switch only closes the lobby.
        /// </summary>
        public void ProcessGameEvent(string eventName, string data)
        {
            if (eventName == "Garage")
            {
                Destroy(gameObject);
            }
            else if (eventName == "LeaveTrack") // Called when paused and goto "start"
            {
                if (GM.Instance.Player.car == null)
                {
                    GM.Instance.Event(GameEventType.UI, "GoGarage");
                }
                else
                {
                    switch (trackID)
                    {
                        case "Redland":
                            GM.Instance.travelToCarPosition = "Backyard";
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                        case "Yanagin":
                            GM.Instance.travelToCarPosition = "YanaginForest";
                            RaceManager.Instance.LoadTrack("Yanagin");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                        case "MountYanagin":
                            GM.Instance.travelToCarPosition = "MountYanagin";
                            RaceManager.Instance.LoadTrack("Yanagin");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                        case "Imalona":
                            GM.Instance.travelToCarPosition = "Imalona";
                            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                            RaceManager.Instance.LoadTrack("Redland");
                            break;
                        case "Gutta":
                            GM.Instance.travelToCarPosition = "Gutta";
                            GM.Instance.travelToGameMode = GameController.Mode.DRIVE;
                            RaceManager.Instance.LoadTrack("Redland");
                            break;
                        case "DoogaMine":
                            GM.Instance.travelToCarPosition = "DoogaMine";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                        case "BulletRun":
                            GM.Instance.travelToCarPosition = "BulletRun";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                        case "BoodjaLake400":
                            GM.Instance.travelToCarPosition = "BoodjaLake400";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                        case "BoodjaLake800":
                            GM.Instance.travelToCarPosition = "BoodjaLake800";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                        case "BoodjaLake1600":
                            GM.Instance.travelToCarPosition = "BoodjaLake1600";
                            RaceManager.Instance.LoadTrack("DoogaMine");
                            GM.Instance.Event(GameEventType.GAME, "Drive");
                            break;
                    }
                }
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// The race event "Lobby" only re-applies paging and does not rebuild the cards.
        /// </summary>
        public void ProcessRaceEvent(string eventName, string data)
        {
            if (eventName == "Lobby")
            {
                Refresh();
            }
        }

        /// <summary>
        /// The event "RacelobbyPage" with numeric data switches to that page. Empty or non-numeric
        /// data leaves the page unchanged.
        /// </summary>
        private void ProcessUIEvent(string eventName, string data)
        {
            if (eventName == "RacelobbyPage")
            {
                if (!string.IsNullOrEmpty(data))
                {
                    int newPage = 0;
                    if (int.TryParse(data, out newPage))
                    {
                        page = newPage;
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Shows only cards page*4 to page*4+3, for example cards 4 to 7 on page 1. Next stays
        /// enabled while page &lt; (cards.Count - 1) / 4. With 9 cards the last page is 2, and with
        /// 0 cards (-1) / 4 truncates to 0, so next is disabled. The navbar highlight follows the
        /// page.
        /// </summary>
        public void Refresh()
        {
            for (int i = 0; i < cards.Count; i++)
            {
                if (i >= page * 4 && i < page * 4 + 4)
                {
                    cards[i].gameObject.SetActive(true);
                }
                else
                {
                    cards[i].gameObject.SetActive(false);
                }
            }
            nextButton.enabled = page < (cards.Count - 1) / 4;
            nextButton.image.enabled = nextButton.enabled;
            prevButton.enabled = page > 0;
            prevButton.image.enabled = prevButton.enabled;

            for (int i = 0; i < navbarButtons.Count; i++)
            {
                navbarButtons[i].image.color = (page == i) ? Color.white : Color.clear;
            }

            // Without a car the header is neither created nor bound.
            if (GM.Instance.Player.car == null)
            {
                return;
            }

            if (racemodeHeader == null && !string.IsNullOrEmpty(trackID))
            {
                racemodeHeader = Instantiate<GameObject>(Resources.Load<GameObject>(racemodeHeaderPath + trackID));
                racemodeHeader.transform.SetParent(transform, false);
                racemodeHeader.SetActive(true);
                // Searches every Text under this lobby, not only under the new header, and binds
                // the four track data fields by object name.
                Text[] texts = GetComponentsInChildren<Text>();
                foreach (Text text in texts)
                {
                    switch (text.name)
                    {
                        case "Data_Length":
                            trackLength = text;
                            break;
                        case "Data_Type":
                            trackType = text;
                            break;
                        case "Data_Revhead":
                            trackRevhead = text;
                            break;
                        case "Data_Info":
                            trackInfo = text;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the menu for track and game mode involved after leaving the car.
        /// </summary>
        public void OnClick(EventCard card)
        {
            // A locked card, a missing player or a player with no car plays the fail sound and
            // does nothing else.
            if (card.locked || GM.Instance.Player == null || GM.Instance.Player.car == null)
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                return;
            }

			// The multiplayer card replaces this lobby with the MultiplayerLobby UI.
			if (card.eventID == EventCard.multiplayerEventID)
			{
				Destroy(gameObject);
				GM.Instance.CreateUI("MultiplayerLobby", 200, true);
				return;
			}

            string option = null;
            bool showMenu = true;
            if (card.mission)
            {
                // Figure out car for mission. Check requirements.
                Mission mission = MissionControl.Instance.Mission;
                if (mission != null)
                {
                    // A mission card requires the player's current car name to equal the mission's
                    // car. A mission practice card then skips the menu.
                    if (mission.missionCar != GM.Instance.Player.car.name)
                    {
                        AudioManager.Instance.PlaySound("sfx.ui.fail");
                        GM.Instance.Dialog("Charlie", "missioncar_required");
                        return;
                    }
                    if (card.practice)
                    {
                        option = "accept_practice";
                        showMenu = false;
                    }
                }
            }
            // An empty warning means the car meets the card's limitations. Practice cards and
            // cards without bets pick their option and skip the menu; betting races show the menu
            // with no preset option.
            string warning = EventCard.IsValidRace(GM.Instance.Player, card.limitations, card.mission);
            if (warning.Length == 0)
            {
                AudioManager.Instance.PlaySound("sfx.ui.onClick");
                if (card.practice)
                {
                    option = "accept_practice";
                    showMenu = false;
                }
                else if (!card.usebets)
                {
                    option = "accept_race_prize";
                    showMenu = false;
                }
                // Add events to the race manager
                RaceManager.Instance.AddRace(card.race, showMenu, option);
                Destroy(gameObject);
            }
            else
            {
                AudioManager.Instance.PlaySound("sfx.ui.fail");
                GM.Instance.DialogWithParam<string>("Charlie", "car_not_conform", warning);
            }
        }

        /// <summary>
        /// No bounds check here; Refresh disables nextButton on the last page.
        /// </summary>
        public void NextPage()
        {
            page++;
            Refresh();
        }

        /// <summary>
        /// No bounds check here; Refresh disables prevButton on page 0.
        /// </summary>
        public void PrevPage()
        {
            page--;
            Refresh();
        }

        public void NextGroup()
        {
            // The group is updated and saved before the page lookup, because the page setter
            // writes under the key of the current group. A group with no saved page starts at 0,
            // and that 0 is saved too. Redraw(true) then rebuilds the cards and applies paging.
            group++;
            RaceManager.Instance.raceLobbyGroup[trackID] = group;

            // set page for group
            var key = string.Format("{0}_{1}", trackID, group);
            if (RaceManager.Instance.raceLobbyPage.ContainsKey(key))
            {
                page = RaceManager.Instance.raceLobbyPage[key];
            }
            else
            {
                page = 0;
            }

            Redraw(true);
        }

        public void PrevGroup()
        {
            // Mirrors NextGroup: the saved page of the new group is restored, or 0 if none is
            // saved.
            group--;
            RaceManager.Instance.raceLobbyGroup[trackID] = group;

            // set page for group
            var key = string.Format("{0}_{1}", trackID, group);
            if (RaceManager.Instance.raceLobbyPage.ContainsKey(key))
            {
                page = RaceManager.Instance.raceLobbyPage[key];
            }
            else
            {
                page = 0;
            }

            Redraw(true);
        }
    }
}
