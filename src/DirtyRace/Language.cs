namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The languages of the localisation files; each name is its folder under Localization/.
    /// </summary>
    public enum Language
    {
        NONE,
        AUS,
        ENG,
        HUN,
        DAN,
        TUR,
        UKR,
        CZE,
        ROM,
        FRA,
        GER,
        ESP,
        RUS,
        POL,
        BRA,
        NED
    }
}
