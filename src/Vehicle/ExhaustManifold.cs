namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// The exhaust manifold of an engine layout.
    /// </summary>
    public class ExhaustManifold : VComp
    {
        public Motor.Distributions distribution;
    }
}
