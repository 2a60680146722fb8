/*
 * Shows the player's active car in a card and lets the player cycle through the cars in the
 * profile's list. OnEnable subscribes to the game manager's static car and UI events and fills the
 * card at once. A car "Changed" event or a UI "CarLift"/"Lowered" event refills it, and OnDisable
 * removes both handlers. SelectNextCar parks the current car, makes the next one active, raises a
 * car "Changed" event (the name ProcessCarEvent refreshes on) and moves the new car into the
 * garage. UpdateCard also decides whether the select button can be used.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
    public class CardCar : MonoBehaviour
    {
        /// <summary>
        /// Value fields written by UpdateCard; any left unassigned in the inspector is skipped.
        /// </summary>
        [SerializeField]
        private Text typeValue;
        [SerializeField]
        private Text yearValue;
        [SerializeField]
        private Text mileageValue;
        [SerializeField]
        private Text maxspeedValue;
        [SerializeField]
        private Text sellPriceValue;
        [SerializeField]
        private Text powerValue;
        //用于选择车辆的按钮
        [SerializeField]
        private Button selectCar;
        //用于选择车辆的按钮的文字
        [SerializeField]
        private Text selectCarText;

        /// <summary>
        /// These properties expose the serialized fields; assigning one changes which Text the next
        /// UpdateCard writes to.
        /// </summary>
        public Text TypeValue
        {
            get
            {
                return this.typeValue;
            }
            set
            {
                this.typeValue = value;
            }
        }

        public Text YearValue
        {
            get
            {
                return this.yearValue;
            }
            set
            {
                this.yearValue = value;
            }
        }

        public Text MileageValue
        {
            get
            {
                return this.mileageValue;
            }
            set
            {
                this.mileageValue = value;
            }
        }

        public Text MaxspeedValue
        {
            get
            {
                return this.maxspeedValue;
            }
            set
            {
                this.maxspeedValue = value;
            }
        }

        public Text SellPriceValue
        {
            get
            {
                return this.sellPriceValue;
            }
            set
            {
                this.sellPriceValue = value;
            }
        }

        public Text PowerValue
        {
            get
            {
                return this.powerValue;
            }
            set
            {
                this.powerValue = value;
            }
        }
        /// <summary>
        /// 选车按钮
        /// </summary>
        public Button SelectCar 
        {
            get {
                return this.selectCar;
            }
            set {
                this.selectCar = value;
            }
        }
        /// <summary>
        /// 选车字符
        /// </summary>
        public Text SelectCarText 
        {
            get {
                return this.selectCarText;
            }
            set {
                this.selectCarText = value;
            }
        }
       

        private void OnEnable()
        {
            GM.OnCarEvent += ProcessCarEvent;
            GM.OnUIEvent += ProcessUIEvent;

            // Filled here directly because events raised while the card was disabled were not
            // received.
            UpdateCard();
        }

        private void UpdateCard()
        {
            // With no player or no active car, nothing on the card changes: texts and button state
            // keep their last values.
            if (GM.Instance.Player == null || GM.Instance.Player.car == null)
            {
                return;
            }
            CarLogic carLogic = GM.Instance.Player.car;
            if (carLogic != null)
            {
                if (this.typeValue != null)
                {
                    this.typeValue.text = carLogic.Model;
                }
                if (this.yearValue != null)
                {
                    this.yearValue.text = carLogic.ModelYear.ToString();
                }
                if (this.mileageValue != null)
                {
                    this.mileageValue.text = carLogic.Mileage.ToString();
                }
                if (this.maxspeedValue != null)
                {
                    this.maxspeedValue.text = carLogic.TopSpeed.ToString();
                }
                if (this.sellPriceValue != null)
                {
                    this.sellPriceValue.text = carLogic.SellPrice.ToString();
                }
                if (this.powerValue != null)
                {
                    this.powerValue.text = carLogic.Power.ToString();
                }
            }
            else
            {
                this.typeValue.text = "N/A";
                this.yearValue.text = "N/A";
                this.mileageValue.text = "N/A";
                
                this.sellPriceValue.text = "N/A";
                this.powerValue.text = "N/A";
            }
            // && binds tighter than ||, so this reads (more than one car, one active, and it is in
            // edit mode NONE) or (at least one car and none active). Example: one car that is
            // active gives false, since there is nothing to switch to; three cars with the active
            // one in another edit mode also give false.
            if (GM.Instance.Player.NumberOfCars > 1 && carLogic != null && carLogic.EditMode == CarEditMode.NONE || GM.Instance.Player.NumberOfCars > 0 && carLogic == null)
            {
                if (selectCarText != null) {
                    // Only alpha changes, 1 here and 0.3 below, so the label dims without losing
                    // its colour.
                    selectCarText.color = new Color(selectCarText.color.r, selectCarText.color.g, selectCarText.color.b, 1);
                }
                if (selectCar != null) {
                    selectCar.interactable = true;
                    
                }
            }
            else
            {
                if (selectCarText != null) {
                    selectCarText.color = new Color(selectCarText.color.r, selectCarText.color.g, selectCarText.color.b, 0.3f);
                }
                if (selectCar != null) {
                    selectCar.interactable = false;
                }
            }
        }

        private void OnDisable()
        {
            // The events are static, so without removal they would keep calling into this
            // component after it is gone.
            GM.OnCarEvent -= ProcessCarEvent;
            GM.OnUIEvent -= ProcessUIEvent;
        }
        /// <summary>
        /// 切换车辆用
        /// </summary>
        /// <param name="eventName">car事件名称</param>
        /// <param name="data">切换的数据</param>
        private void ProcessCarEvent(string eventName, string data)
        {
            // Unity's overloaded equality reports a destroyed component as null, so a handler
            // still invoked after destruction stops here.
            if (this == null)
            {
                return;
            }
            if (eventName == "Changed")
            {
                UpdateCard();
            }
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            if (this == null)
            {
                return;
            }

            if (eventName == "CarLift" && data == "Lowered")
            {
                UpdateCard();
            }
        }
        /// <summary>
        /// The select button: the player's next car, after the current one in the profile's list
        /// (the first without one, as after a car was handed over), takes the current one's place
        /// in the garage and becomes the active car.
        /// </summary>
        public void SelectNextCar()
        {
            Driver player = GM.Instance.Player;
            List<string> cars = Profile.Instance.CarList;
            // Next index is the current car's index plus one, wrapped. Example with ["A","B","C"]:
            // current B gives 2, so C; current C gives 3 % 3 = 0, so A; no car gives 0, so A. A
            // current name missing from the list gives IndexOf -1, then 0, so the first car. The
            // list needs at least one entry, or the % throws DivideByZeroException.
            string next = cars[(player.car != null ? cars.IndexOf(player.car.name) + 1 : 0) % cars.Count];
            if (player.car != null)
            {
                // The current car leaves the garage before the switch, so the garage is free for
                // the new one.
                ParkingManager.Instance.MoveCarToNextFreeParkingPlace(player.car.name, true);
            }
            // Set active before the event so that UpdateCard, running on "Changed", reads the new
            // car.
            player.SetActiveCar(next);
            GM.Instance.Event(GameEventType.CAR, "Changed");
            ParkingManager.Instance.MoveCarToGarage(next);
        }

        /// <summary>
        /// 点击窗口外部，隐藏窗口
        /// </summary>
        public void ClickedOutside()
        {
            // Hides the "CarInfo" window; the card's state is left as it is.
            GM.Instance.HideWindow("CarInfo");
        }
    }
}
