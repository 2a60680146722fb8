/*
 * Shows the player's name in capitals and reveals the button once the animator reaches its end
 * state. Any key press raises a UI "Next" event, even before the animation ends.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JALVIVIK.DirtyRace
{
    public class GameIntro : MonoBehaviour
    {
        public Text playerName;
        public GameObject button;
        public Canvas canvas;
        public Animator animator;
        
        private void Start()
        {
            if(canvas != null)
            {
                canvas.worldCamera = Camera.main;
            }
            
            playerName.text = GM.Instance.Player.Name.ToUpper();
            
            button.SetActive(false);
        }

        private void Update()
        {
            if(animator != null && button != null)
            {
                // This compares full path hashes, so the state must be named IntroEnd on the Base
                // Layer. Once shown, the button is never hidden again here.
                if(animator.GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Base Layer.IntroEnd"))
                {
                    button.SetActive(true);
                }
            }
            
            // Only the frame a key goes down counts, so a key held down advances once.
            if (Input.anyKeyDown)
            {
                GM.Instance.Event(GameEventType.UI, "Next", "");
            }
        }
    }
}
