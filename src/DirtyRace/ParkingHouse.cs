using System.Collections.Generic;
using JALVIVIK.Vehicle;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// A garage or rented parking house: its places, whether the player has it, and its storage
    /// of loose parts (a comma list of serials) and petrol can.
    /// </summary>
    public class ParkingHouse
    {
        public string id;
        public float price;
        public bool available;
        public float petrolInCan;
        public float canVolume = 20f;
        public string storage = "";
        public List<ParkingPlace> places = new List<ParkingPlace>();

        public ParkingHouse(string id, int numberOfPlaces, float price, bool available)
        {
            this.id = id;
            this.price = price;
            this.available = available;
            for (int i = 0; i < numberOfPlaces; i++)
            {
                places.Add(new ParkingPlace { id = string.Format("{0}_{1}", id, i) });
            }
        }

        /// <summary>
        /// Gives away every loose part kept in the storage.
        /// </summary>
        public void RemoveAllItemsFromStorage()
        {
            storage = "";
        }

        /// <summary>
        /// Puts the part and the parts on it into storage, saved; under the storage object when
        /// one is given, where it stays in the scene.
        /// </summary>
        public void AddItemToStore(Transform storageObject, VComp item)
        {
            foreach (VComp part in item.Parts)
            {
                storage = storage.Length == 0 ? part.serial.ToString() : storage + "," + part.serial;
            }
            VFactory.Instance.Save(item, true);
            if (storageObject != null)
            {
                item.transform.SetParent(storageObject, false);
            }
        }

        /// <summary>
        /// Takes the part of that serial out of the storage.
        /// </summary>
        public void RemoveItemFromStore(int serial)
        {
            var kept = new List<string>(storage.Split(','));
            kept.Remove(serial.ToString());
            storage = string.Join(",", kept);
        }

        public VProp GetProp()
        {
            var prop = new VProp();
            prop.SetString("id", id);
            prop.SetFloat("price", price);
            prop.SetBool("available", available);
            prop.SetFloat("petrolInCan", petrolInCan);
            prop.SetFloat("canVolume", canVolume);
            prop.SetString("storage", storage);
            return prop;
        }

        public void SetProp(VProp prop)
        {
            price = prop.GetFloat("price", price);
            available = prop.GetBool("available", available);
            petrolInCan = prop.GetFloat("petrolInCan", petrolInCan);
            canVolume = prop.GetFloat("canVolume", canVolume);
            storage = prop.GetString("storage", storage);
        }
    }
}
