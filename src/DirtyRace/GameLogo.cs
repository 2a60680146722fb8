/*
 * On start, restores the saved audio volumes of the selected profile slot, then fades the logo
 * screen in frame by frame. Each element's alpha or scale is a curve sampled at elapsed time
 * divided by animationLength, so curve times 0 to 1 span one animation length.
 */
using UnityEngine;
using UnityEngine.UI;
using JALVIVIK.Vehicle;

namespace JALVIVIK.DirtyRace
{
	public class GameLogo : MonoBehaviour
	{
		public Image background;
		public Image logo;
		public Image titleBg;
		public Image title;
		
		
		public Image startButton;
		public Text startText;
		
		public LocalizedText version;

		
		public float animationLength;
		public AnimationCurve bgAlpha;
		public AnimationCurve logoAlpha;
		public AnimationCurve logoScale;
		public AnimationCurve titleAlpha;
		
		float time;

		Shadow startTextShadow;
		Outline startTextOutline;
		
		void Start()
		{
			// Update needs both a Shadow and an Outline on startText, because it writes to both
			// every frame.
			startTextShadow = startText.gameObject.GetComponent<Shadow>();
			startTextOutline = startText.gameObject.GetComponent<Outline>();
			
			SaveManager data = Profile.Instance.saveManager;
			
			
			
			if(data.HasKey("selectedIndex"))
			{
				// Slot keys are "p" plus the index, so index 2 reads "p2.volume". Each volume is
				// set only when its own key exists, otherwise the current AudioManager value
				// stays.
				string key = string.Format("p{0}", data.GetInt("selectedIndex", 0));
				if(data.HasKey(key + ".volume"))
				{
					AudioManager.Instance.Volume = data.GetFloat(key + ".volume", 0);
				}
				if(data.HasKey(key + ".sfxvolume"))
				{
					AudioManager.Instance.SFXVolume = data.GetFloat(key + ".sfxvolume", 0);
				}
				if(data.HasKey(key + ".menumusicvolume"))
				{
					AudioManager.Instance.MenuMusicVolume = data.GetFloat(key + ".menumusicvolume", 0);
				}
				if(data.HasKey(key + ".racemusicvolume"))
				{
					AudioManager.Instance.RaceMusicVolume = data.GetFloat(key+ ".racemusicvolume", 0);
				}
			}
		}
		
		void Update()
		{			
			time += Time.deltaTime;
			float percent = time / animationLength;
			
			background.color = new Color(1f, 1f, 1f, bgAlpha.Evaluate(percent));
			logo.color = new Color(logo.color.r, logo.color.g, logo.color.b, logoAlpha.Evaluate(percent));
			logo.rectTransform.localScale = new Vector2(logoScale.Evaluate(percent), logoScale.Evaluate(percent));
			titleBg.color = new Color(1f, 1f, 1f, titleAlpha.Evaluate(percent));
			title.color = new Color(1f, 1f, 1f, titleAlpha.Evaluate(percent));
			
			// The start button samples the title curve 0.26 behind the title. With animationLength
			// 4 s, it follows the title's fade 1.04 s later.
			float p = titleAlpha.Evaluate(percent - 0.26f);
			
			startButton.color = new Color(1f, 1f, 1f, p);
			startText.color = new Color(1f, 1f, 1f, p);
			// The shadow stays at 23 % of the start button's alpha, while the grey outline fades
			// fully with it.
			startTextShadow.effectColor = new Color(0f, 0f, 0f, p * 0.23f);
			startTextOutline.effectColor = new Color(0.38f, 0.38f, 0.38f, p);
			
			version.color = new Color(version.color.r, version.color.g, version.color.b, titleAlpha.Evaluate(percent));
		}
	}
}
