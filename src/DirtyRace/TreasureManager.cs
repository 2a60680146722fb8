using System.Collections.Generic;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// The treasures the player has found, saved with the profile.
    /// </summary>
    public sealed class TreasureManager
    {
        private static readonly TreasureManager instance = new TreasureManager();

        private readonly List<string> found = new List<string>();

        public static TreasureManager Instance
        {
            get { return instance; }
        }

        public void Save(string profileId)
        {
            Profile.Instance.saveManager.SetString(profileId + ".treasures", string.Join(",", found));
        }
    }
}
