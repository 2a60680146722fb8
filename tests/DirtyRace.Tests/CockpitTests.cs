using JALVIVIK.AvatarExtensions.Driving.IKAnimation;
using JALVIVIK.AvatarExtensions.Driving.IKAnimation.GoalManagement;
using JALVIVIK.DirtyRace;
using UnityEngine;
using Xunit;

namespace DirtyRace.Tests
{
    /// <summary>
    /// The driver in the cockpit: the feet on the pedals.
    /// </summary>
    public class CockpitTests : Game
    {
        private static PedalAnimationData Pedal(Transform pedals, string name, Vector3 footPosition)
        {
            var pedal = new GameObject(name).transform;
            pedal.SetParent(pedals, false);
            var foot = new GameObject("Foot").transform;
            foot.SetParent(pedal, false);
            foot.position = footPosition;
            return new PedalAnimationData { PedalTransform = pedal, IKGoal = new IKGoal { Goal = foot, OrientationGoal = foot } };
        }

        [Fact]
        public void TheFeetFollowThePedalsAndAPedalCountsAsPressedWithHysteresis()
        {
            var pedals = new GameObject("PeadalsCenter").transform;
            PedalAnimationData clutch = Pedal(pedals, "Clutch", new Vector3(-0.2f, 0f, 0f));
            PedalAnimationData brake = Pedal(pedals, "Brake", Vector3.zero);
            PedalAnimationData throttle = Pedal(pedals, "Throttle", new Vector3(0.2f, 0.2f, 0f));
            var rest = new IKGoal { Goal = new GameObject("LeftLegRest").transform };
            var legs = new DriverLegAnimator { LeftLegRestGoal = rest };
            legs.Init(clutch, brake, throttle);
            var left = new IKAnimator();
            var right = new IKAnimator();
            legs.InitDriver(left, right);
            Assert.Same(clutch.IKGoal, left.IKGoal);

            throttle.PressValue = 1f;
            legs.Update();
            Assert.Same(rest, left.IKGoal);
            Assert.Same(throttle.IKGoal, right.IKGoal);

            clutch.PressValue = 0.3f;
            brake.PressValue = 0.6f;
            throttle.PressValue = 0.4f;
            legs.Update();
            Assert.Same(clutch.IKGoal, left.IKGoal);
            Assert.Equal("HeelAndToeOrientation_Target", right.OrientationGoal.name);
            Assert.Equal(0.08f, right.OrientationGoal.position.x, 4);
            Assert.Equal(45f, right.RotationOffset.eulerAngles.z, 2);

            brake.PressValue = 0.2f;
            brake.PressValue = 0.05f;
            Assert.True(brake.Pressed);
            brake.PressValue = 0.01f;
            brake.PressValue = 0.1f;
            Assert.False(brake.Pressed);
        }
    }
}
