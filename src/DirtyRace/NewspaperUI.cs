/*
 * Builds and runs the in-game newspaper screen. Awake instantiates one page per entry in pages,
 * then collects car slots and parts columns from each page's AdvSlots child. On every enable, the
 * old ad objects are destroyed and FillSections pulls ads from the player's Newspaper. Car ads go
 * into fixed slots, while part ads, category headers and shuffled placeholder images flow down the
 * columns in order, page after page. GM UI events drive buying, favoriting, page turns and paid
 * reshuffles, and each one rebuilds only the affected section. Update keeps the buy button's
 * cooldown chart current and expires stored ads over time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.ProChart;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	//базовый класс номера газеты. создается несколько префабов разных типов из этого BaseClass.
	public class NewspaperUI : MonoBehaviour {

		/// <summary>
		/// Each value selects which of the three page prefabs Awake instantiates for one entry of
		/// pages.
		/// </summary>
		public enum Layout
		{
			CARS,//полная страница b автомобилями напроизвольное кол-во слотов
			CARS_PARTS,//текущая
			PARTS//полная страница b запчастями
		}
		public List<NewspaperUI.Layout> pages = new List<NewspaperUI.Layout>();//типы макетов страниц
		
		public float newspaperRefreshInterval = 60f;//время жизни выпуска
		public float adExpireTime = 60f;//время жизни одного объявления
		public float newspaperPrice = 2f;//стоимость новой газеты

		//если будет необходимость перейти на грузворую папку, то следует в константу newspaperPath записать путь из игровой папки
		//т.е. Data/DirtyRace_Data/StreamingAssets/_AssemblyResources/Newspaper/
		public static string carPhotoPath = "Newspaper/Image/";
		/// <summary>
		/// Prefix for the Resources path of the buy button's sprite sheet.
		/// </summary>
		private string newspaperPath = "Newspaper/";

		//картинки-заместители закончившихся объявлений
		public GameObject pageParent;
        public GameObject[] placeholders;

        //кнопки перелистывания
        public Button nextButton;
		public Image nextIcon;
        public Button prevButton;
        public Image prevIcon;
        public Text pageNumberLeft;
        public Text pageNumberRight;

		//различные префабы страниц и типов объявлений на них
        public GameObject advCar;
        public GameObject advParts;
        public GameObject advCategory;
        public GameObject layoutCars;
        public GameObject layoutCarsParts;
        public GameObject layoutParts;

		public bool useLog = false;
		/// <summary>
		/// Number of trailing pages withheld from paging. FillPartsSection sets it, and the
		/// ActivePage setter subtracts it from the page count.
		/// </summary>
		int hiddenPages = 0;

		//массив перемешивания картинок-заместителей
		static int[] placeholderOrder = new int[512];

		/// <summary>
		/// Shared by all instances. OnEnable looks it up once, and DisplayAds uses it to measure
		/// text heights.
		/// </summary>
		static TextTools textTools = null;

		/// <summary>
		/// Single-value data set for the buy button's pie chart; Awake sets its only entry.
		/// </summary>
		ChartData1D dataSet = new ChartData1D();

        //класс газеты конкретного игрока
        Newspaper newspaper;
		//места под различные типы объявлений
		List<GameObject> usedCarSlots;
		List<GameObject> newCarSlots;

		#region 2.5.2
		[Header("Hand drawn strikethroughs")]
		public Transform line1;
		public Transform line2;
		public Transform line3;

		[Header("Buy newspaper button")]
		public Button buyNewspaper;
		public Text buyNewspaperPrice;
		public Text buyNewspaperLabel;
		public Image buyNewspaperProgressBg;
		public PieChart buyNewspaperProgress;

		#endregion

		/// <summary>
		/// Per-category caps that FillPartsSection passes to Newspaper.GetAds; every category added
		/// to currentParts needs an entry in its dictionary.
		/// </summary>
		[Header("Max items per category")]
		public int cooling = 20;
		public int electric = 20;
		public int interior = 20;
		public int engine = 20;
		public int filter = 20;
		public int suspension = 20;
		public int drive = 15;
		public int swaybar = 20;
		public int brake = 20;
		public int wheel = 6;
		public int gear = 20;
		public int exhaust = 20;
		public int rim = 10;
		public int tire = 25;
		public int body = 4;

		/// <summary>
		/// Holds every RectTransform child of AdvSlots that has neither car tag, in page order;
		/// part ads flow through them in this order.
		/// </summary>
		List<RectTransform> columns;
		List<Ad.Category> currentParts;
		/// <summary>
		/// Cursor of the flowing layout: an index into columns and the vertical space already used
		/// in that column. FillPartsSection resets both and DisplayAds advances them.
		/// </summary>
		private int currentColumn;
		private float positionInColumn;

		/// <summary>
		/// Holds the last fetched ad arrays. DisplayAds compares the list it receives against these
		/// by reference to choose slots and ad type, so the same arrays must be passed in.
		/// </summary>
		private Ad[] usedCarAds;
		private Ad[] newCarAds;
		private Ad[] partAds;

		/// <summary>
		/// Id of the ad last clicked in SelectItem; the answer_* events act on it.
		/// </summary>
		private string selectedAdId;

		#region Properties

		/// <summary>
		/// The getter reads the page stored in the Newspaper, so the page survives closing the
		/// screen. The setter hides the current page and clamps the new value to 0..count-1, where
		/// count excludes hidden pages. It then dims whichever arrow is at an end, shows the new
		/// page and writes the printed page numbers.
		/// </summary>
		public int ActivePage
		{
			get
			{
				if (newspaper == null)
					return 0;

				return newspaper.activePage;
			}
			set
			{
				if (newspaper == null)
					return;

				int count = pagesObjects.Count - hiddenPages;

				// Hiding is skipped when the stored page lies beyond the visible count, as after
				// hiddenPages grows.
				if (count > newspaper.activePage)
					pagesObjects[newspaper.activePage].SetActive(false);

				newspaper.activePage = value;
				nextButton.interactable = true;
				nextIcon.color = Color.white;
				prevButton.interactable = true;
				prevIcon.color = Color.white;

				if (newspaper.activePage < 0)
				{
					newspaper.activePage = 0;
				}

				if (newspaper.activePage == 0)
				{
					prevButton.interactable = false;
					prevIcon.color = new Color(1f, 1f, 1f, 0.3f);
				}
				if (newspaper.activePage > count - 1)
				{
					newspaper.activePage = count - 1;
				}

				if (newspaper.activePage == (count - 1))
				{
					nextButton.interactable = false;
					nextIcon.color = new Color(1f, 1f, 1f, 0.3f);
				}
				
				if (count > newspaper.activePage)
					pagesObjects[newspaper.activePage].SetActive(true);

				// Printed numbers start at 12 and each spread shows two: page 0 gives 12 and 13,
				// page 3 gives 18 and 19.
				int page = 12 + (newspaper.activePage * 2);
				pageNumberLeft.text = string.Format("{0}", page);
				pageNumberRight.text = string.Format("{0}", page + 1);
			}
		}

		#endregion Properties

		List<GameObject> pagesObjects = new List<GameObject>();//объекты страниц

		VTimer timer = new VTimer(10);//таймер экспирации объявлений

		/// <summary>
		/// Takes the player's Newspaper from GM and logs each missing inspector reference without
		/// stopping. It then sets up the chart, the buy button, the shared placeholder order and
		/// the page objects.
		/// </summary>
		void Awake()
		{
			newspaper = GM.Instance.Newspaper;
			if (advCar == null)
			{
				Debug.LogError("Объявление об авто не определено");
			}
			if (advParts == null)
			{
				Debug.LogError("Объявление о деталях не определено");
			}
			if (advCategory == null)
			{
				Debug.LogError("Не определены категории");
			}
			if (layoutCars == null)
			{
				Debug.LogError("Макет страницы с авто не определен");
			}
			if (layoutCarsParts == null)
			{
				Debug.LogError("Полный  макет страницы не определен");
			}
			if (layoutParts == null)
			{
				Debug.LogError("Макет страницы с деталями не определен");
			}
			if (pageParent == null)
			{
				Debug.LogError("Родитель страниц не найден");
			}
			if (nextButton == null)
			{
				Debug.LogError("Кнопка перелистывания вперед не определена");
			}
			if (nextIcon == null)
			{
				Debug.LogError("Иконка кнопки перелистывания вперед не определена");
			}
			if (prevButton == null)
			{
				Debug.LogError("Кнопка перелистывания назад не определена");
			}
			if (prevIcon == null)
			{
				Debug.LogError("Иконка кнопки перелистывания назад не определена");
			}
			if (pageNumberLeft == null)
			{
				Debug.LogError("Нумерация на странице левая не определена");
			}
			if (pageNumberRight == null)
			{
				Debug.LogError("Нумерация на странице правая не определена");
			}
			#region 2.5.2
			if (buyNewspaper == null)
			{
				Debug.LogError("Кнопка покупки новой газеты не определена");
			}
			if (buyNewspaperPrice == null)
			{
				Debug.LogError("Надпись стоимости новой газеты не определена");
			}
			if (buyNewspaperLabel == null)
			{
				Debug.LogError("Надпись о новой газете на кнопке не определена");
			}
			if (buyNewspaperProgressBg == null)
			{
				Debug.LogError("Не определен задник круговой диаграммы");
			}
			if (buyNewspaperProgress == null)
			{
				Debug.LogError("Круговая диаграмма важности отчета не определена");
			}
			if (line1 == null)
			{
				Debug.LogError("Трансформ перечеркиваний объявлений с высотой строки 1 не определен");
			}
			if (line2 == null)
			{
				Debug.LogError("Трансформ перечеркиваний объявлени с высотой строки 2 не определен");
			}
			if (line3 == null)
			{
				Debug.LogError("Трансформ перечеркиваний объявлений с высотой строки 3 не определен");
			}
			if (placeholders.Length <= 0)
			{
				Debug.LogError("Массив картинок-заместителей закончившихся объявлений пуст");
			}
			#endregion

			#region 2.5.2
			if (buyNewspaperProgress!=null)
			{
				dataSet[0] = 50;
				buyNewspaperProgress.SetValues(ref dataSet);
				buyNewspaperProgress.SetColor(0, Color.white, default(Color));
			}
			UpdateBuyButtonSprites();
			UpdateBuyButton();

			// The shuffle is shared by all instances and filled once. A first entry of 0 counts as
			// not filled, so with more than one placeholder, a fill whose first pick is 0 is
			// redrawn on the next Awake.
			if (placeholderOrder[0] == 0 && placeholders.Length >1)
			for (int i=0;i<placeholderOrder.Length;i++)
			{
				placeholderOrder[i] = Random.Range(0, placeholders.Length);
			}
			#endregion 2.5.2

			// Pages are instantiated in the order of pages and start inactive, and the ActivePage
			// setter activates one at a time. A layout whose prefab is null adds no page, which
			// shifts the indices of later pages.
			foreach (NewspaperUI.Layout layout in pages)
			{
				GameObject page = null;
				switch(layout)
				{
					case NewspaperUI.Layout.CARS:
						page = layoutCars;
						break;
					case NewspaperUI.Layout.CARS_PARTS:
						page = layoutCarsParts;
						break;
					case NewspaperUI.Layout.PARTS:
						page = layoutParts;
						break;
				}

				if (page != null)
				{
					GameObject newPage = Instantiate(page, Vector3.zero, Quaternion.identity);

					newPage.transform.SetParent(pageParent.transform, false);

					newPage.name = page.name;
					newPage.SetActive(false);

					pagesObjects.Add(newPage);
				}
			}

			//найдем на всех страницах слоты под машины (пустые объекты).
			usedCarSlots = new List<GameObject>();
			newCarSlots = new List<GameObject>();
			columns = new List<RectTransform>();
			foreach (GameObject page in pagesObjects)
			{
				//на каждой странице должен быть объект AdvSlots и слоты на нем, иначе отваливается вся псоследующая логика связанная с слотами на этой странице.
				Transform slots = page.transform.Find("AdvSlots");
				// Returning here also leaves every later page without collected slots or columns.
				if(slots == null) {
					return;
				}
				foreach (Transform child in slots)
				{
					if (child.tag == "usedCarSlot")
					{
						usedCarSlots.Add(child.gameObject);
					}
					else if (child.tag == "newCarSlot")
					{
						newCarSlots.Add(child.gameObject);
					}
					else
					{
						// Any other child with a RectTransform becomes a parts column.
						RectTransform rect = child.gameObject.GetComponent<RectTransform>();
						if (rect != null)
						{
							columns.Add(rect);
						}
					}
				}
			}
		}

		/// <summary>
		/// Subscribes to UI events and the menu button, then rebuilds the whole newspaper on each
		/// opening.
		/// </summary>
		private void OnEnable()
		{
			GM.OnUIEvent += ProcessUIEvent;

			if (textTools == null)
			{
				// Found by scene path once and kept in the static field for all later instances.
				GameObject toolsHolder = GameObject.Find("Game/Canvas/TextTools");
				if (toolsHolder == null)
				{
					Debug.LogError("TextTools не создается");
				}

				textTools = toolsHolder.GetComponent<TextTools>();

				if (textTools == null)
				{
					Debug.LogError("Отсутствует класс TextTools");
				}
			}

			// Setting ActivePage after filling, because FillPartsSection sets hiddenPages, which
			// fixes the page count. The ads of an earlier opening go first.
			DeleteAllAds();
			FillSections();
			GM.Instance.RegisterMenuButtonHandler(OnMenuButtonDown);
			if (newspaper != null)
				ActivePage = newspaper.activePage;
			else
				ActivePage = 0;
		}

		private void OnDisable()
		{
			GM.OnUIEvent -= ProcessUIEvent;

			GM.Instance.UnregisterMenuButtonHandler(OnMenuButtonDown);
		}

		void Update()
		{
			#region 2.5.2
			UpdateBuyButton();
			#endregion
			if (newspaper == null)
				return;

			// One ad expires per adExpireTime seconds after lastRefresh. With 60 s and 150 s
			// elapsed, the floor is 2, so if expiredItems is 1, one more item expires. Only one
			// item expires per timer tick, so a backlog catches up over several ticks.
			if (timer.Tick() && (int)Mathf.Floor((Time.time - newspaper.lastRefresh) / adExpireTime) > newspaper.expiredItems)
			{
				newspaper.ExpireOneItem();
			}
		}

		/// <summary>
		/// Fetches as many car ads as there are slots of each kind and displays them. It then lists
		/// the parts categories and flows them through the columns.
		/// </summary>
		void FillSections()
		{
			if (newspaper == null)
				return;

			if (usedCarSlots != null)
			{
				usedCarAds = newspaper.GetAds(Ad.Category.Usedcar, usedCarSlots.Count);

				DisplayAds(usedCarAds);
			}

			if (newCarSlots != null)
			{
				newCarAds = newspaper.GetAds(Ad.Category.Newcar, newCarSlots.Count);

				DisplayAds(newCarAds);
			}

			currentParts = new List<Ad.Category>();
			int count = System.Enum.GetNames(typeof(Ad.Category)).Length;
			for(int i=0;i<count;i++)
			{
				Ad.Category category = (Ad.Category)i;
				// Every category after Parts in declaration order is a parts category; Parts
				// itself has no limit in FillPartsSection.
				if (category > Ad.Category.Parts)
				{
					currentParts.Add(category);
				}
			}

			FillPartsSection();
			
		}
		//метод заполняет столбцы на страницах для размещения объявления, на новой странице, если место кончилось
		void FillPartsSection()
		{
			// Limits for each parts category, taken from the inspector fields.
			Dictionary<Ad.Category, int> itemsCount = new Dictionary<Ad.Category, int>();

			itemsCount[Ad.Category.Cooling] = cooling;
			itemsCount[Ad.Category.Electric] = electric;
			itemsCount[Ad.Category.Interior] = interior;
			itemsCount[Ad.Category.Engine] = engine;
			itemsCount[Ad.Category.Filter] = filter;
			itemsCount[Ad.Category.Suspension] = suspension;
			itemsCount[Ad.Category.Drive] = drive;
			itemsCount[Ad.Category.Swaybar] = swaybar;
			itemsCount[Ad.Category.Brake] = brake;
			itemsCount[Ad.Category.Wheel] = wheel;
			itemsCount[Ad.Category.Gear] = gear;
			itemsCount[Ad.Category.Exhaust] = exhaust;
			itemsCount[Ad.Category.Rim] = rim;
			itemsCount[Ad.Category.Tire] = tire;
			itemsCount[Ad.Category.Body] = body;

			// Restarting at the top of the first column lets RefreshCategory rebuild the parts
			// section from scratch after DeleteAds.
			currentColumn = 0;
			positionInColumn = 0;
			foreach (Ad.Category category in currentParts)
			{
				// partAds is reassigned for each category so that DisplayAds recognises the list
				// as parts.
				partAds = newspaper.GetAds(category, itemsCount[category]);

				GameObject newCategory = Instantiate(advCategory, Vector3.zero, Quaternion.identity);
				AdvPartsCategory categoryHeader = newCategory.GetComponent<AdvPartsCategory>();
				if (categoryHeader.categoryName != null)
				{
					categoryHeader.categoryName.text = I18nExtension.i18n("common.newspaper.category." + category.ToString());
				}
				newCategory.transform.localScale = Vector3.one;

				RectTransform catRect = newCategory.GetComponent<RectTransform>();

				// A header that doesn't fit moves to the next column. When no column is left, the
				// loop stops and the remaining categories are not shown.
				if (catRect.rect.height + positionInColumn > columns[currentColumn].GetComponent<RectTransform>().rect.height)
				{
					if (currentColumn < (columns.Count - 1))
					{
						currentColumn++;
						positionInColumn = 0;
					} else {
						break;
					}
				}

				newCategory.transform.SetParent(columns[currentColumn].transform);
				newCategory.transform.localPosition = new Vector3(0, -positionInColumn, 0);
				newCategory.transform.localScale = Vector3.one;
				newCategory.SetActive(true);

				positionInColumn += catRect.rect.height;

				// The category's ads follow directly under the header and advance the same cursor.
				DisplayAds(partAds, true);
			}

			// Columns after the current one hold no ads, and every 8 of them hide one page. With
			// 24 columns and the cursor on index 5, 18 are empty and hiddenPages is 2.
			int emptyColumns = columns.Count - (currentColumn+1);
			hiddenPages = emptyColumns / 8;

			// The remaining space is padded with placeholder images in the shuffled order until
			// the last column overflows; the image that overflows is destroyed.
			foreach (int i in placeholderOrder)
			{
				GameObject newPlaceholder = Instantiate(placeholders[i], Vector3.zero, Quaternion.identity);
				Image placeholderImage = newPlaceholder.GetComponent<Image>();
				placeholderImage.rectTransform.localScale = Vector3.one;

				if (placeholderImage.rectTransform.rect.height + positionInColumn > columns[currentColumn].rect.height)
				{
					if (currentColumn < (columns.Count - 1))
					{
						currentColumn++;
						positionInColumn = 0;
					} else {
						Destroy(newPlaceholder);
						return;
					}
				}

				newPlaceholder.transform.SetParent(columns[currentColumn].transform);
				newPlaceholder.transform.localPosition = new Vector3(0, -positionInColumn, 0);
				newPlaceholder.transform.localScale = Vector3.one;
				newPlaceholder.SetActive(true);

				positionInColumn += placeholderImage.rectTransform.rect.height;
			}
		}

		/// <summary>
		/// Instantiates one ad object per non-null entry. Car ads go into slots in order, and part
		/// ads flow through the columns at the shared cursor. Sold and expired ads get a copy of a
		/// hand-drawn strikethrough sized to their line count.
		/// </summary>
		void DisplayAds(Ad[] list, bool part = false)
		{
			List<GameObject> slots = new List<GameObject>();
			int index = 0;

			foreach (Ad ad in list)
			{
				if (ad != null)
				{
					if (useLog)
					{
						Debug.Log("AD: " + ad.id);
					}

					ad.inNewspaper = true;
					GameObject newAd = null;
					if (!part)
					{
						newAd = Instantiate(advCar, Vector3.zero, Quaternion.identity);
					}
					else
					{
						newAd = Instantiate(advParts, Vector3.zero, Quaternion.identity);
					}

					if(newAd == null) {
					Debug.LogError("Объявление не создается");
					return;
					}

					if (!part)
						newAd.name = advCar.name;
					else
						newAd.name = advParts.name;

					
					AdvertTemplate ui = newAd.GetComponent<AdvertTemplate>();

					if (ui == null) {
						Debug.LogError("В префабе отсутствует AdvertTemplate");
						return;
					}

					// Reference comparison with the cached arrays decides the target. The used-car
					// and new-car lists use their own slots, and any other list is treated as
					// parts.
					if (list == usedCarAds)
					{
						slots = usedCarSlots;
						ui.Type = AdvertTemplate.AdType.Car;
					}
					else if (list == newCarAds)
					{
						slots = newCarSlots;
						ui.Type = AdvertTemplate.AdType.Car;
					}
					else
					{
						ui.Type = AdvertTemplate.AdType.Part;
					}

					ui.id = ad.id;
					string title = I18nExtension.unescape(ad.Title);
					if (ui.carName != null)
					{
						ui.carName.text = char.ToUpper(title[0]) + title.Substring(1);
					}
					if (ui.description != null)
					{
						ui.description.text = char.ToUpper(title[0]) + title.Substring(1);
					}
					// The measured description height drives the highlight, the line count for
					// strikethroughs and the vertical spacing of part ads.
					float height = textTools.GetHeight("AdDescription", ui.description.text);
					ui.SetHighlightHeight(height);

					if (ui.price != null)
					{
						if (ad.status == Ad.Status.Sold || ad.status == Ad.Status.Expired)
						{
							int lineCount;

							// Parts measure the description text and cars measure the title. For
							// example, a height of 38 with a line height of 18 rounds to 2 lines
							// and picks from line2; three or more lines all use line3.
							if (list == partAds)
							{
								float lineHeight = textTools.GetLineHeight("AdDescription");
								lineCount = Mathf.RoundToInt(height / lineHeight);
							}
							else
							{
								float lineHeight = textTools.GetLineHeight("AdTitle");
								lineCount = Mathf.RoundToInt(textTools.GetHeight("AdTitle", ui.carName.text) / lineHeight);
							}
							// The stroke variant is picked once and saved on the ad, so later
							// redraws reuse the same drawing.
							if (ad.strikethrough == -1)
							{
								if (lineCount == 1)
								{
									ad.strikethrough = Random.Range(0, line1.childCount);
								}
								else if (lineCount == 2)
								{
									ad.strikethrough = Random.Range(0, line2.childCount);
								}
								else
								{
									ad.strikethrough = Random.Range(0, line3.childCount);
								}
							}

							Transform oldLine;
							if (lineCount == 1)
							{
								oldLine = line1.GetChild(ad.strikethrough);
							}
							else if (lineCount == 2)
							{
								oldLine = line2.GetChild(ad.strikethrough);
							}
							else
							{
								oldLine = line3.GetChild(ad.strikethrough);
							}

							// A copy of the template stroke is parented under the text, so it
							// moves and is destroyed with the ad.
							GameObject newLine = Instantiate(oldLine.gameObject);
							if (list == partAds)
							{
								newLine.transform.SetParent(ui.description.transform, false);
							}
							else
							{
								newLine.transform.SetParent(ui.carName.transform, false);
							}
						}
						ui.price.text = I18n.Currency(ad.price);
					}

					ui.favorite.enabled = ad.favorite;

					//используем это, когда все рабочие фотографии в игровой папке.
					//если будет перенос в грузворую папку, то следует поменять перед началом пути newspaperPath (см.выше)
					if (ui.Type == AdvertTemplate.AdType.Car && ad.items.Length == 1)
					{
						// A photo is set only for car ads with exactly one item. It is looked up
						// in Resources first, then through DLCManager; if neither finds it, the
						// prefab's image stays.
						string carPhoto = carPhotoPath + ad.items[0];
						Sprite photoCar = Resources.Load<Sprite>(carPhoto);
						if (photoCar == null)
							photoCar = DLCManager.Instance.LoadSprite(carPhoto);

						if (ui.carPhoto != null && photoCar != null)
						{
							ui.carPhoto.sprite = photoCar;
						}
					}

					if (part)
					{
						// A part ad needs its text height plus the separator offset. If that
						// overflows the column, the ad moves to the next one; with no column left
						// it is destroyed and the rest of the list is skipped.
						if (height + Mathf.Abs(ui.separator.rectTransform.anchoredPosition.y)
								+ positionInColumn > columns[currentColumn].rect.height)
						{
							if (currentColumn < (columns.Count - 1))
							{
								currentColumn++;
								positionInColumn = 0;
							}
							else
							{
								Destroy(newAd);
								return;
							}
						}

						newAd.transform.SetParent(columns[currentColumn].transform);
						newAd.transform.localPosition = new Vector3(0, -positionInColumn, 0);
 
						// The extra 2 units leave a small gap between ads.
						positionInColumn += height + Mathf.Abs(ui.separator.rectTransform.anchoredPosition.y) + 2;
					}
					else
					{
						// index counts only placed ads, so null entries don't use up slots and the
						// nth placed ad goes into the nth slot.
						newAd.transform.SetParent(slots[index].transform);
						newAd.transform.localPosition = Vector3.zero;
					}

					newAd.transform.localScale = Vector3.one;
					newAd.SetActive(true);
					index++;
				}
			}
		}

		/// <summary>
		/// Handles a click on an ad. Sold and expired ads give a fail sound and a dialog; otherwise
		/// it raises newspaper_selected_item and opens the car or parts dialog with the ad. The id
		/// is stored whenever the ad is found, so the answer events can act on it.
		/// </summary>
		public void SelectItem(string id)
		{
			Ad ad = GM.Instance.Newspaper.Get(id);
			if (ad != null)
			{
				GM.Instance.DialogClear();
				selectedAdId = id;
				if (ad.status == Ad.Status.Sold)
				{
					AudioManager.Instance.PlaySound("sfx.ui.fail");
					GM.Instance.Dialog(I18nExtension.i18n("drivers.charlie.name"), "item_soldout", true);
				}
				else if (ad.status == Ad.Status.ExpiredHidden || ad.status == Ad.Status.Expired)
				{
					// An expired-hidden ad becomes Expired once the player clicks it, so the next
					// display strikes it through.
					ad.status = Ad.Status.Expired;
					AudioManager.Instance.PlaySound("sfx.ui.fail");
					GM.Instance.Dialog(I18nExtension.i18n("drivers.seller.name"), "item_expired", true);
				}
				else
				{
					AudioManager.Instance.PlaySound("sfx.ui.onClick");
			   		GM.Instance.Event(GameEventType.UI, "newspaper_selected_item", id);
					if (ad.category == Ad.Category.Newcar || ad.category == Ad.Category.Usedcar)
					{
						GameObject window = GM.Instance.ShowWindow("Dialog_Newspaper_Car");
						NewspaperCarDialog dlg = window.GetComponent<NewspaperCarDialog>();
						if (dlg != null)
						{
							dlg.SetAd(I18nExtension.i18n("drivers.seller.name"), ad);
						}
					}
					else
					{
						GameObject window = GM.Instance.ShowWindow("Dialog_Newspaper_Parts");
						NewspaperPartsDialog dlg = window.GetComponent<NewspaperPartsDialog>();
						if (dlg != null)
						{
							dlg.SetAd(I18nExtension.i18n("drivers.seller.name"), ad);
						}
					}

				}
			}
		}

		/// <summary>
		/// Reacts to GM UI events. Answers from the ad dialogs act on selectedAdId, and page events
		/// go through the clamping ActivePage setter.
		/// </summary>
		void ProcessUIEvent(string eventName, string data)
		{
			switch (eventName)
			{
				case "answer_buy_ad":// покупка объявления
					if (selectedAdId != null)
					{
						GM.Instance.Newspaper.BuyItem(selectedAdId);
					}
					break;
				case "answer_reject_ad":
					AudioManager.Instance.PlaySound("sfx.ui.onClick");
					selectedAdId = null;
					break;
				case "answer_favorite":
					Ad ad = GM.Instance.Newspaper.Get(selectedAdId);
					if (ad != null)
					{
						ad.favorite = !ad.favorite;

						// Redraws so the favorite mark follows the toggled flag.
						RefreshCategory(ad.category);
					}
					break;
				
				case "answer_refresh":
					ad = GM.Instance.Newspaper.Get(selectedAdId);
					if (ad != null)
					{
						RefreshCategory(ad.category);
					}
					break;
				
				case "newspaper_ad_bought":
					ad = GM.Instance.Newspaper.Get(data);
					if (ad != null)
					{
						RefreshCategory(ad.category);
					}
					break;
				case "newspaper_next_page":
					ActivePage++;
					break;
				case "newspaper_prev_page":
					ActivePage--;
					break;
				case "refresh_newspapercategory":
					// data must be the exact name of an Ad.Category member.
					RefreshCategory((Ad.Category)System.Enum.Parse(typeof(Ad.Category), data));
					break;
				case "newspaper_randomize":
					// A paid reshuffle takes the price only if the balance covers it; the
					// Newspaper then regenerates and every section is rebuilt.
					if (GM.Instance.Player.Balance >= newspaperPrice)
					{
							GM.Instance.Player.Balance -= newspaperPrice;
							GM.Instance.Newspaper.Randomize();
							DeleteAllAds();
							FillSections();
					}
					else
						AudioManager.Instance.PlaySound("sfx.ui.fail");
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Car categories redisplay their cached arrays without fetching again. Any other category
		/// rebuilds the whole parts section, since all parts categories share the columns and the
		/// cursor.
		/// </summary>
		void RefreshCategory(Ad.Category category)
		{
			if (category == Ad.Category.Usedcar)
			{
				DeleteAds(Ad.Category.Usedcar);
				DisplayAds(usedCarAds);
			}
			else if (category == Ad.Category.Newcar)
			{
				DeleteAds(Ad.Category.Newcar);
				DisplayAds(newCarAds);
			}
			else
			{
				DeleteAds(Ad.Category.Parts);
				FillPartsSection();
			}
		}

		void DeleteAllAds()
		{
			DeleteAds(Ad.Category.Newcar);
			DeleteAds(Ad.Category.Usedcar);
			DeleteAds(Ad.Category.Parts);
		}
		//удаляет объявления с экрана по категории
		void DeleteAds(Ad.Category category)
		{
			// Destroy takes effect at the end of the frame, so objects placed by a rebuild in the
			// same frame sit beside ones still pending removal. Placement uses the cursor, not
			// child counts.
			switch (category)
			{
				case Ad.Category.Newcar:
					foreach (GameObject slot in newCarSlots)
					{
						foreach (Transform ad in slot.transform)
						{
							Destroy(ad.gameObject);
						}
					}

					break;
				case Ad.Category.Usedcar:
					foreach (GameObject slot in usedCarSlots)
					{
						foreach (Transform ad in slot.transform)
						{
							Destroy(ad.gameObject);
						}
					}

					break;
				// Clears every child of every column, including category headers and placeholders.
				case Ad.Category.Parts:
					for (int i=0;i<columns.Count;i++)
					{
						Transform column = columns[i].transform;
						foreach(Transform ad in column)
						{
							Destroy(ad.gameObject);
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Runs every frame. The button state flips only when interactable differs from what the
		/// elapsed time calls for, while the chart angle updates on every frame of the wait.
		/// </summary>
		void UpdateBuyButton()
		{
			if (newspaper == null || buyNewspaper == null || buyNewspaperPrice == null
				|| buyNewspaperProgressBg == null || buyNewspaperProgress == null || buyNewspaperLabel == null)
				return;

			if (newspaper.lastRefresh + newspaperRefreshInterval > Time.time)
			{
				if (buyNewspaper.interactable)
				{
					UpdateBuyButtonSprites();
					buyNewspaper.interactable = false;

					Color labelColor = new Color(1f, 1f, 1f, 0.5f);
					buyNewspaper.image.color = labelColor;
					buyNewspaperLabel.color = labelColor;
					buyNewspaperPrice.gameObject.SetActive(false);
					buyNewspaperProgressBg.gameObject.SetActive(true);
					buyNewspaperProgress.gameObject.SetActive(true);
				}

				// Elapsed share of the interval as degrees: 15 s into a 60 s interval gives 90.
				buyNewspaperProgress.ChartSize = ((Time.time - newspaper.lastRefresh) / newspaperRefreshInterval) * 360f;
			}
			else
			{
				if (!buyNewspaper.interactable)
				{
					buyNewspaper.interactable = true;
					buyNewspaper.image.color = Color.white;
					buyNewspaperLabel.color = Color.white;

					buyNewspaperPrice.text = I18n.Currency(newspaperPrice);

					buyNewspaperPrice.gameObject.SetActive(true);
					buyNewspaperProgressBg.gameObject.SetActive(false);
					buyNewspaperProgress.gameObject.SetActive(false);
				}
			}
		}
		//текст "скоро выйдет новый выпуск. Доступен выпуск 3.
		void UpdateBuyButtonSprites()
		{
			// Normal and disabled states use index nextIssue, and highlighted and pressed use
			// nextIssue + 6. With nextIssue 2 it uses sprites 2 and 8, so at least 9 sprites are
			// needed or nothing changes.
			Sprite[] sprites = Resources.LoadAll<Sprite>(newspaperPath + "btn_newspaper_new");

			if (sprites == null || sprites.Length <= (newspaper.nextIssue + 6))
			{
				return;
			}

			buyNewspaper.image.sprite = sprites[newspaper.nextIssue];
			SpriteState ss = new SpriteState();
			ss.highlightedSprite = sprites[newspaper.nextIssue + 6];
			ss.pressedSprite = sprites[newspaper.nextIssue + 6];
			ss.disabledSprite = sprites[newspaper.nextIssue];
			buyNewspaper.spriteState = ss;
		}

		/// <summary>
		/// The menu button asks GM to hide the newspaper through a UI event.
		/// </summary>
		void OnMenuButtonDown()
		{
			GM.Instance.Event(GameEventType.UI, "Hide", "Newspaper");
		}
	}
}
