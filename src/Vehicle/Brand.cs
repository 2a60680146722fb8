namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Makers of cars and parts.
    /// </summary>
    public enum Brand
    {
        None, Walea, Wanja, Jingu, Panania, Kanji, Magura, Narnoo, Camira, Buthanbang, Euroa1, Euroa2
    }
}
