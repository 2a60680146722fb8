/*
 * Walks the start of the game: logo, title, profile screen, intro postcard and the first level. It
 * also covers the title's language cycle and its saving, saved volumes applied before a profile is
 * chosen, and the volume a new song starts at. Each test boots through the Game base, moves the
 * clock with EngineHost.Step and Run, and checks what is shown, saved or set on the audio.
 */
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DirtyRace.Tests
{
    public class StartupTests : Game
    {
        [Fact]
        public void ScreensFollowEachOtherUpToTheFirstLevel()
        {
            Boot();
            EngineHost.Step(0.1f);
            // The logo shows after one step of 0.1 s and is gone 1.2 s later, with the title in
            // its place.
            Assert.True(Shown("GameLogo"));
            Run(1.2f);
            Assert.False(Shown("GameLogo"));
            Assert.True(Shown("GameTitle"));

            UI("Next");
            Assert.True(Shown("GameProfile"));
            Assert.Equal("empty", TextAt("GameProfile/Slots/Profile1"));

            // Confirm stays off until a name is typed.
            Assert.False(GameObject.Find("GameProfile").GetComponent<GameProfile>().answerB.interactable);
            Input.TypeText("Ann");
            EngineHost.Step(0.1f);
            UI("Profile", "AnswerB");
            Assert.True(Shown("Intro"));

            // a key held down since the screen before does not turn the postcard over; a press does
            Input.HoldKey(KeyCode.Space);
            EngineHost.Step(0.1f);
            UI("Next");
            Run(0.5f);
            Assert.True(Shown("GameIntro"));
            // The postcard shows the name in upper case: Ann becomes ANN.
            Assert.Equal("ANN", TextAt("GameIntro/Postcard/PlayerName"));
            // Only a release followed by a fresh press counts; two steps later the Redland scene
            // is active.
            Input.ReleaseKey(KeyCode.Space);
            EngineHost.Step(0.1f);
            Input.PressKey(KeyCode.Space);
            EngineHost.Step(0.1f);
            EngineHost.Step(0.1f);
            Assert.Equal("Redland", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void LanguagesCycleBothWaysAndTheChoiceIsSaved()
        {
            Boot();
            Run(1.2f);
            Assert.Equal("Australian English", TextAt("GameTitle/Panel/Language/LangText"));
            Assert.Equal("Click here to get going", TextAt("GameTitle/Panel/Start"));

            // NextLang changes the start text along with the language name; PrevLang twice ends on
            // Language.ENG.
            UI("NextLang");
            Assert.Equal("English", TextAt("GameTitle/Panel/Language/LangText"));
            Assert.Equal("Click here to start", TextAt("GameTitle/Panel/Start"));
            UI("PrevLang");
            Assert.Equal("Australian English", TextAt("GameTitle/Panel/Language/LangText"));
            UI("PrevLang");
            Assert.Equal(Language.ENG, Profile.Instance.currentLang);

            // Creating a profile writes the language as ENG under the key language, outside any
            // slot prefix, and a new SaveManager reads it back.
            Profile.Instance.CreateProfile(1);
            Assert.Equal("ENG", new SaveManager().GetString("language", ""));
        }

        [Fact]
        public void SavedVolumesApplyAtTheLogoAndOnTheProfileScreen()
        {
            // Slot 2 is selected and given its volumes before Boot, so they must be applied as
            // early as the logo.
            SaveManager store = Profile.Instance.saveManager;
            store.SetInt("selectedIndex", 2);
            store.SetString("p2.name", "Bo");
            store.SetInt("p2.version", 15);
            store.SetFloat("p2.volume", 0.4f);
            store.SetFloat("p2.sfxvolume", 0.2f);

            Boot();
            EngineHost.Step(0.1f);
            Assert.Equal(0.4f, AudioListener.volume);
            Assert.Equal(0.2f, AudioManager.Instance.SFXVolume);

            // The volume is raised to 1 by hand, so the profile screen must set 0.4 again.
            AudioManager.Instance.Volume = 1f;
            Run(1.2f);
            UI("Next");
            EngineHost.Step(0.1f);
            Assert.Equal(0.4f, AudioListener.volume);
        }

        [Fact]
        public void ANewSongStartsAtTheVolumeTheFadeLeftAndNoLouderThanTheMusicVolume()
        {
            GarageTests.NewProfile(false);
            AudioManager audio = AudioManager.Instance;
            // the last song faded out, as the audio controller leaves it: the next starts silent for its fade in
            audio.audioMusic.volume = 0f;
            // With true the new song keeps the 0 that the fade left; with false it starts at 0.3
            // times MusicOwnVolume, even though the volume was 1 just before.
            audio.StartMusic("Redland", true);
            Assert.Equal(0f, audio.audioMusic.volume);
            audio.audioMusic.volume = 1f;
            audio.StartMusic("Redland", false);
            Assert.Equal(0.3f * audio.MusicOwnVolume, audio.audioMusic.volume);
        }
    }
}
