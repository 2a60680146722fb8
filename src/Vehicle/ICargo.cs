namespace JALVIVIK.Vehicle
{
    public interface ICargo
    {
        float GetCargoMassCapacity();
        float GetCargoSpaceCapacity();
        void UpdateCargoVisibility(float usedSpace);
    }
}
