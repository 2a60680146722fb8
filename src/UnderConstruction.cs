/*
 * OnClick passes the levelToLoad name to GM.Instance.LoadLevel; the component does nothing else.
 */
using UnityEngine;
using Rewired;

namespace JALVIVIK
{
    namespace DirtyRace
    {
        public class UnderConstruction : MonoBehaviour
        {
            public string levelToLoad = null;

            public void OnClick()
            {
                GM.Instance.LoadLevel(levelToLoad);
            }
        }
    }
}
