using System.Collections.Generic;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    /// <summary>
    /// Downloadable content: each DLC's files sit under Resources/DLC/&lt;name&gt;/ and are used only
    /// once the store reports the DLC purchased.
    /// </summary>
    public sealed class DLCManager
    {
        private static readonly DLCManager instance = new DLCManager();

        /// <summary>
        /// Each DLC with the localisation files it adds: common data files are named data_&lt;res&gt;.
        /// </summary>
        private readonly Dictionary<string, string[]> localizations = new Dictionary<string, string[]>
        {
            { "convertible", new[] { "data_convertible", "convertible" } }
        };

        public static DLCManager Instance
        {
            get { return instance; }
        }

        public bool IsPurchased(string dlc)
        {
            return SteamManager.IsDlcOwned(dlc);
        }

        private IEnumerable<string> Purchased()
        {
            foreach (string dlc in localizations.Keys)
            {
                if (IsPurchased(dlc))
                {
                    yield return dlc;
                }
            }
        }

        public IEnumerable<string> GetCommonResources()
        {
            foreach (string dlc in Purchased())
            {
                yield return dlc;
            }
        }

        public IEnumerable<string> GetLocalizations()
        {
            foreach (string dlc in Purchased())
            {
                foreach (string res in localizations[dlc])
                {
                    yield return res;
                }
            }
        }

        public TextAsset LoadTextAsset(string path)
        {
            foreach (string dlc in Purchased())
            {
                TextAsset asset = Resources.Load<TextAsset>("DLC/" + dlc + "/" + path);
                if (asset != null)
                {
                    return asset;
                }
            }
            return null;
        }

        /// <summary>
        /// The sprite at that path in the first purchased DLC's files; null without one.
        /// </summary>
        public Sprite LoadSprite(string path)
        {
            foreach (string dlc in Purchased())
            {
                return Resources.Load<Sprite>("DLC/" + dlc + "/" + path);
            }
            return null;
        }
    }
}
