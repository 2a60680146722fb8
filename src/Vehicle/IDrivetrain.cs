namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// A part that turns with the wheel and so adds to its rotating mass.
    /// </summary>
    public interface IDrivetrain
    {
    }
}
