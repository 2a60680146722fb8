using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The fuel in the tank: Reservoir is what the tank holds, the amount is kept in the save and
    /// weighs with the car.
    /// </summary>
    public class Fuel : VComp
    {
        public float Reservoir = 40f;
        [SerializeField] private float amount;

        public float Amount
        {
            get { return amount; }
            set
            {
                amount = Mathf.Clamp(value, 0f, Reservoir);
                mass = amount;
            }
        }

        public override void SetProp(VProp newProp)
        {
            base.SetProp(newProp);
            Amount = newProp.GetFloat("amount", amount);
        }

        public override VProp GetProp()
        {
            VProp prop = base.GetProp();
            prop.SetFloat("amount", amount);
            return prop;
        }
    }
}
