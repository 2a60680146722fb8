/*
 * Shows a randomly drawn fuel price on a station board and passes that price on when the player
 * refuels at this station. ChangePrice draws a price between the inspector bounds and calls
 * UpdateBoard, which finds child TextMesh objects by name and rewrites their text. This happens
 * once in Awake and again on each Time game event whose data parses to zero. A Refuel UI event
 * carrying this station's ID hands petrolMan and the current price to
 * PlayerController.StartBuyingPetrol. Both GM subscriptions exist only while the component is
 * enabled.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class PetrolStationBoard : MonoBehaviour
    {
        public string petrolStationID = "";
        public string petrolStationName = "";

        List<TextMesh> names = new List<TextMesh>();
        List<TextMesh> prices = new List<TextMesh>();

        private float normalFuelPrice;
        public string petrolMan = "";

        public float minimumFuelPrice;
        public float maximumFuelPrice;

        void Awake()
        {
            ChangePrice();
        }

        private void UpdateBoard()
        {
            // This overload also returns this object's own TextMesh and skips inactive children.
            // The lists are rebuilt on every call, so the lookup reflects the children present at
            // that moment.
            TextMesh[] list = transform.GetComponentsInChildren<TextMesh>();
            TextMesh tm;

            names.Clear();
            prices.Clear();

            for (int i = 0; i < list.Length; i++)
            {
                tm = list[i];

                if (tm.name == "StationName")
                {
                    names.Add(tm);
                    continue;
                }

                if (tm.name == "PriceValue")
                {
                    prices.Add(tm);
                }
            }

            foreach (TextMesh station in names)
            {
                station.text = petrolStationName;
            }

            foreach (TextMesh price in prices)
            {
                // F2 rounds to two decimal places, so a price of 1.346 shows as $1.35/L where the
                // current culture uses a dot separator.
                price.text = string.Format("${0:F2}/L", normalFuelPrice);
            }
        }

        private void OnEnable()
        {
            GM.OnUIEvent += ProcessUIEvent;
            GM.OnGameEvent += ProcessGameEvent;
        }

        private void OnDisable()
        {
            GM.OnGameEvent -= ProcessGameEvent;
            GM.OnUIEvent -= ProcessUIEvent;
        }

        private void ProcessUIEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Refuel":
                    if (data == petrolStationID)
                    {
                        PlayerController.StartBuyingPetrol(petrolMan, normalFuelPrice);
                    }
                    break;
            }
        }

        private void ProcessGameEvent(string eventName, string data)
        {
            switch (eventName)
            {
                case "Time":
                    if (float.TryParse(data, out float minutes))
                    {
                        if (minutes == 00)
                            ChangePrice();
                    }
                    break;
            }
        }

        private void ChangePrice()
        {
            float random = Random.Range(minimumFuelPrice, maximumFuelPrice);
            normalFuelPrice = random;

            UpdateBoard();
        }
    }
}
