/*
 * Shows the avatar that matches the saved profile gender while this object is enabled, and hides
 * both avatars when it is disabled. Any gender other than MALE shows the female avatar.
 */
using JALVIVIK.Avatar;
using UnityEngine;

namespace JALVIVIK.DirtyRace
{
    public class SelectAvatar : MonoBehaviour
    {
        public GameObject maleAvatar;
        public GameObject femaleAvatar;

        void Awake()
        {
            // Runs once, before any OnEnable, and clears isProcessInput on the first LocoAvatar
            // found in each avatar's hierarchy.
            if (maleAvatar)
            {
                LocoAvatar avatar = maleAvatar.GetComponentInChildren<LocoAvatar>();
                if (avatar)
                {
                    avatar.isProcessInput = false;
                }
            }
            if (femaleAvatar)
            {
                LocoAvatar avatar = femaleAvatar.GetComponentInChildren<LocoAvatar>();
                if (avatar)
                {
                    avatar.isProcessInput = false;
                }
            }
        }

        void OnEnable()
        {
            if (Profile.gender == Gender.MALE)
            {
                if (maleAvatar != null)
                {
                    maleAvatar.gameObject.SetActive(true);
                }
                if (femaleAvatar != null)
                {
                    femaleAvatar.gameObject.SetActive(false);
                }
            }
            else
            {
                if (maleAvatar != null)
                {
                    maleAvatar.gameObject.SetActive(false);
                }
                if (femaleAvatar != null)
                {
                    femaleAvatar.gameObject.SetActive(true);
                }
            }
        }

        void OnDisable()
        {
            if (maleAvatar != null)
            {
                maleAvatar.gameObject.SetActive(false);
            }
            if (femaleAvatar != null)
            {
                femaleAvatar.gameObject.SetActive(false);
            }
        }
    }
}
