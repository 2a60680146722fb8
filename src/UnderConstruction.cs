using UnityEngine;
using Rewired;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        /// <summary>
        /// Button handler that passes the configured level name to GM.Instance.LoadLevel when
        /// clicked.
        /// </summary>
        public class UnderConstruction : MonoBehaviour
        {
            public string levelToLoad = null;

            void Awake()
            {
                if (levelToLoad != null)
                {
                    int n = levelToLoad.Length;
                }
            }

            public void OnClick()
            {
                GM.Instance.LoadLevel(levelToLoad);
            }
        }
    }
}
