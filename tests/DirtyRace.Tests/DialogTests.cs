/*
 * Drives the level's dialog UI end to end. Level builds the scene state each test starts from. The
 * tests then ask for dialogs and speech bubbles, advance the engine with EngineHost.Step or Run,
 * click the buttons shown and read the texts back by scene path. The first test checks that an
 * answer box raises its UI event with the chosen action's number and shows a follow-up, and that
 * an identical second request made in the same frame never appears. The others check that a
 * mission answered after a tutorial follow-up brings no follow-up, that bubbles queue one after
 * another with a comma in a speaker's name kept, and that DialogClear empties the queue.
 */
using JALVIVIK;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    public class DialogTests : Game
    {
        /// <summary>
        /// The level's UI as the level scene holds it, with a new profile playing.
        /// </summary>
        internal static void Level()
        {
            // A new component on its own object is made before the profile and the UI, and the
            // tests reach it afterwards through GM.Instance.
            new GameObject("GM").AddComponent<GM>();
            Profile.Instance.CreateProfile(1);
            Profile.Instance.Name = "Ann";
            // The clone is renamed because Instantiate appends "(Clone)" to the name, while every
            // path the tests look up, such as Box and Bubble, starts at "Game/".
            Object.Instantiate(Resources.Load<GameObject>("UI/Game")).name = "Game";
            // One step gives the newly instantiated UI a frame before any test reads or clicks it.
            EngineHost.Step(0.1f);
        }

        /// <summary>
        /// These are path prefixes under the renamed Game object, and children are reached by
        /// appending a name, for example Box + "Speaker".
        /// </summary>
        private const string Box = "Game/Canvas/Dialogs/DialogBox/";
        private const string Bubble = "Game/Canvas/Dialogs/SpeechBubble/";

        [Fact]
        public void AnswerBoxRaisesItsEventAndFollowUpAndRepeatsAreDropped()
        {
            Level();
            // This stays null unless a tutorial_start event arrives, so the later Equal also
            // proves that the event was raised.
            string answered = null;
            GM.OnUIEvent += (name, data) => { if (name == "tutorial_start") answered = data; };

            // The same request is made twice in one frame, and the end of the test shows that the
            // second one never surfaces.
            GM.Instance.Dialog("Charlie", "tutorial");
            GM.Instance.Dialog("Charlie", "tutorial");
            EngineHost.Step(0.1f);
            Assert.True(Shown("DialogBox"));
            Assert.Equal("Charlie", TextAt(Box + "Speaker"));
            Assert.Equal("Welcome to the garage! Shall I show you around?", TextAt(Box + "Message"));
            Assert.Equal("I know my way", TextAt(Box + "Action1/Text"));
            Assert.Equal("Show me around", TextAt(Box + "Action2/Text"));
            // Only two answers are offered, so the third action button stays hidden.
            Assert.False(Shown("Action3"));

            EngineHost.Click(GameObject.Find(Box + "Action2"));
            EngineHost.Step(0.1f);
            // The event's data is the clicked action's number as a string, "2" for Action2.
            Assert.Equal("2", answered);
            // StartsWith is used because the follow-up message goes on past this sentence.
            Assert.StartsWith("Have a look around first.", TextAt(Box + "Message"));
            Assert.Equal("OK", TextAt(Box + "Action1/Text"));
            EngineHost.Click(GameObject.Find(Box + "Action1"));

            // The repeated request was dropped: once the follow-up is answered, nothing follows.
            Run(8f);
            Assert.False(Shown("SpeechBubble"));
            Assert.False(Shown("DialogBox"));
        }

        [Fact]
        public void AMissionsAnswerAfterAnAnswerWithAFollowUpBringsNoFollowUp()
        {
            // The tutorial box is left open by this set-up, so the next clicks answer it with the
            // look-around and then close that.
            PlayerCarTests.NewProfile();
            // the tutorial's offer, answered with its look-around to follow
            EngineHost.Click(GameObject.Find(Box + "Action2"));
            EngineHost.Step(0.1f);
            EngineHost.Click(GameObject.Find(Box + "Action1"));
            // Eight seconds let the follow-up and anything queued behind it finish before the
            // mission's dialog is requested.
            Run(8f);
            string answered = null;
            GM.OnUIEvent += (name, data) => { if (name == "mission_start") answered = data; };
            MissionControl.Instance.Mission.Dialog("Take the job?", "mission.intro.accept", "mission_start", "mission.intro.skip", "mission_cancel", 0, "charlie");
            EngineHost.Step(0.1f);
            Assert.Equal("Take the job?", TextAt(Box + "Message"));
            EngineHost.Click(GameObject.Find(Box + "Action2"));
            Run(8f);
            // The answer arrives through mission_start with the clicked action's number, and since
            // no box is left showing, no follow-up came.
            Assert.Equal("2", answered);
            Assert.False(Shown("DialogBox"));
        }

        [Fact]
        public void BubblesQueueAndKeepEscapedCommasAndClearEmptiesTheQueue()
        {
            Level();
            // The amount is formatted before it is passed: I18n.Currency turns 1234.5 into
            // "$1,234.50", which the bubble then shows unchanged.
            GM.Instance.DialogWithParam("petrolman", "petrol_bought", I18n.Currency(1234.5));
            GM.Instance.Dialog("Bo, the welder", "Hi, Ann", false);
            EngineHost.Step(0.1f);
            Assert.Equal("Petrol station attendant", TextAt(Bubble + "Speaker"));
            Assert.Equal("That comes to $1,234.50. Drive safe!", TextAt(Bubble + "Message"));
            // More is shown while another bubble is still waiting in the queue.
            Assert.True(Shown("More"));

            // Clicking the bubble itself moves to the next one, and TrimEnd removes the prefix's
            // trailing slash so Find gets the object's own path.
            EngineHost.Click(GameObject.Find(Bubble.TrimEnd('/')));
            EngineHost.Step(0.1f);
            Assert.Equal("Bo, the welder", TextAt(Bubble + "Speaker"));
            Assert.Equal("Hi, Ann", TextAt(Bubble + "Message"));
            // Nothing is queued after the second bubble, so More is hidden.
            Assert.False(Shown("More"));

            // A new request is queued and DialogClear is sent in the same frame, and no bubble is
            // left afterwards, neither the one on screen nor the queued one.
            GM.Instance.Dialog("Charlie", "petrol_full");
            UI("DialogClear");
            EngineHost.Step(0.1f);
            Assert.False(Shown("SpeechBubble"));
        }
    }
}
