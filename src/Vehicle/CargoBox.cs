using System;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A cargo model shown while the used cargo space is below its capacity.
    /// </summary>
    [Serializable]
    public class CargoBox
    {
        public GameObject model;
        public float capacity;
    }
}
