namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The steering wheel mounted on the steering.
    /// </summary>
    public class SteeringWheel : VComp
    {
    }
}
