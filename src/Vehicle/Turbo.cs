/*
 * Simulates a turbocharger on each physics step and feeds the result into the car's shared
 * per-frame data. Init finds the motor, oil and exhaust manifold and binds the car's current and
 * previous frames, and Reset derives curve maxima, inertia and performance. Each FixedUpdate wears
 * the part, averages the engine's out-flow, spins the shaft, routes flow through an internal air
 * chamber, and adds load, flow and air temperature to the frame through UpdateFrame. Update turns
 * that state into spool and blow-off sounds. A secondary turbo in a staged setup runs only while
 * the previous frame's boost is above the manifold's bypass limit.
 */
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    public class Turbo : VComp
    {
        /// <summary>
        /// 涡轮是主涡轮还是副涡轮。
        /// </summary>
        private bool primary = true;

        /// <summary>
        /// 涡轮是否为主涡轮。
        /// </summary>
        public bool Primary { get => primary; set => primary = value; }

        #region 变量
        /// <summary>
        /// 受损程度到涡轮常规性能的映射。
        /// </summary>
        public AnimationCurve damageCurve;

        /// <summary>
        /// 进气量到驱动扭矩的映射。
        /// </summary>
        public AnimationCurve spinTorqueAtCfm;

        /// <summary>
        /// 涡轮RPM到进气量的映射。
        /// </summary>
        public AnimationCurve cfmAtRpm;

        /// <summary>
        /// 转速比到摩擦力的映射。
        /// </summary>
        public AnimationCurve frictionCurve;

        /// <summary>
        /// 转速比到负荷的映射。
        /// </summary>
        public AnimationCurve loadCurve;

        /// <summary>
        /// 涡轮叶轮的质量。
        /// </summary>
        public float billetMass;

        /// <summary>
        /// 摩擦阻力倍率。
        /// </summary>
        public float brakeForce;

        /// <summary>
        /// 涡轮旋转方向。是否为左边的涡轮。
        /// </summary>
        private bool isLeft;

        /// <summary>
        /// 涡轮叶轮半径。
        /// </summary>
        public float radius;

        /// <summary>
        /// 涡轮叶轮轴的变换。
        /// </summary>
        public Transform billetShaft;

        /// <summary>
        /// 涡轮正常运行时的声音源。
        /// </summary>
        public AudioSource turboSFX;

        /// <summary>
        /// 松开节气门泄压时的声音源。
        /// </summary>
        public AudioSource blowSFX;


        /// <summary>
        /// 涡轮所产生的最大驱动扭矩。
        /// </summary>
        private float maxSpinTorque;

        /// <summary>
        /// 涡轮最高温度。
        /// </summary>
        private const float MAX_TEMP = 1000;

        #region 引擎流量变量

        /// <summary>
        /// 涡轮当前输出的流量。
        /// </summary>
        private float cfm = 0;

        /// <summary>
        /// 最大废气流量。
        /// </summary>
        private float maxSpinCfm;

        /// <summary>
        /// 涡轮最大流量。
        /// </summary>
        private float maxCfm = 100;

        /// <summary>
        /// 涡轮最高转速。
        /// </summary>
        private float maxRpm = 120000;

        #endregion
        /// <summary>
        /// 涡轮放气门开启时，释放到涡轮放气管的废气量。
        /// </summary>
        private float wasteValve;
        /// <summary>
        /// 受损和废气门限制后的实际性能。
        /// </summary>
        private float actualPerformance = 1;

        /// <summary>
        /// 涡轮当前转速。
        /// </summary>
        private float rpm;

        /// <summary>
        /// Flow as a fraction of maxCfm, set on each physics step. Update reads it for the spool
        /// sound's pitch and volume.
        /// </summary>
        private float cfmVolume;
        /// <summary>
        /// Set when the chamber is dumped while flow remains. Update plays the blow-off sound once
        /// at this level and then clears it.
        /// </summary>
        private float blowCfmVolume;

        /// <summary>
        /// 涡轮叶轮转动惯量。
        /// </summary>
        private float inertia;

        /// <summary>
        /// 运行时涡轮作用在引擎曲轴上的负荷。
        /// </summary>
        private float load;
        /// <summary>
        /// 废气温度的热值。废气越热，说明废气携带的动能越多。作用到活塞上的力越大。
        /// </summary>
        private float temperature;

        /// <summary>
        /// 涡轮排出的废气进入空气滤芯后的空气的温度。
        /// </summary>
        private float airTemp;

        /// <summary>
        /// 本帧的车体参数。
        /// </summary>
        private VFrame frame;

        /// <summary>
        /// 上一帧车体参数。
        /// </summary>
        private VFrame oldFrame;

        /// <summary>
        /// 声音大小比例。
        /// </summary>
        private float soundRatio;
        /// <summary>
        /// 超压程度。
        /// </summary>
        private float overboost;

        /// <summary>
        /// 内置气室的充气量。
        /// </summary>
        private float airChamber;

        /// <summary>
        /// 前帧涡轮进气量。
        /// </summary>
        private float prevOutFlow;
        /// <summary>
        /// 涡轮本帧实际进气量。
        /// </summary>
        private float intakeFlow;
        /// <summary>
        /// Created in Reset with 100. Wear is applied only on steps where Tick returns true.
        /// </summary>
        private VTimer wearTimer;
        #endregion

        private Motor motor;
        private ExhaustManifold manifold;
        private Oil oil;
        /// <summary>
        /// rpm divided by maxRpm. It is the input to the friction and load curves and to heating in
        /// SetTemperature.
        /// </summary>
        private float rpmRatio;
        private TurboType type;

        /// <summary>
        /// Scales both the performance factor and the outgoing flow limit, maxCfm × wasteGateLimit.
        /// </summary>
        public float wasteGateLimit = 1;
        /// <summary>
        /// Local scale given to the "3D" child of a left-side turbo on V6 or V8 engines.
        /// </summary>
        public Vector3 mirroringScale = Vector3.one;
        public float turboSFXOwnVolume = 0.9f;
        public float blowSFXOwnVolume = 1;


        private void Awake()
        {
        }
        public override void Init()
        {
            base.Init();

            // The lookups run only if base.Init succeeded. A missing motor, manifold or frame sets
            // inited back to false, but Reset still runs.
            if (inited)
            {
                motor = (Motor)car.Get("Motor", "Root");
                oil = (Oil)car.Get("Oil", "Root");
                manifold = (ExhaustManifold)car.Get("ExhaustManifold", "Root");

                frame = car.newFrame;
                oldFrame = car.oldFrame;

                // The side is taken from whether the parent's name ends in "L".
                isLeft = transform.parent.name.EndsWith("L");
                Transform child = VFactory.FindChild(transform, "3D");

                if (child != null && motor != null)
                {
                    if (motor.distribution == Motor.Distributions.V6 || motor.distribution == Motor.Distributions.V8)
                    {
                        child.localScale = isLeft ? mirroringScale : Vector3.one;
                    }
                }

                // The layout defaults to SINGLE and is replaced by the manifold's turbo type when
                // a manifold exists.
                type = TurboType.SINGLE;
                if (manifold != null)
                {
                    type = manifold.turboType;
                }


                if (motor == null || manifold == null || frame == null || oldFrame == null)
                {
                    inited = false;
                }
            }
            Reset();
        }
        /// <summary>
        /// Samples each curve every 10 units from 0 up to the time of its last key. That last key
        /// sets maxSpinCfm or maxRpm, and any larger sample raises maxSpinTorque or maxCfm. For
        /// example, a cfmAtRpm curve ending at 120000 is sampled 12001 times. The maxima are only
        /// raised here, so a curve whose peak is below the field's current value leaves the field
        /// unchanged.
        /// </summary>
        private void FindMaxValues()
        {
            if (spinTorqueAtCfm != null && spinTorqueAtCfm.length > 0)
            {
                Keyframe lastKeyframe = spinTorqueAtCfm[spinTorqueAtCfm.length - 1];
                maxSpinCfm = lastKeyframe.time;

                for (float i = 0; i <= maxSpinCfm; i += 10)
                {
                    float torque = spinTorqueAtCfm.Evaluate(i);
                    if (torque > maxSpinTorque)
                    {
                        maxSpinTorque = torque;
                    }
                }
            }
            if (cfmAtRpm != null && cfmAtRpm.length > 0)
            {
                Keyframe lastKeyframe = cfmAtRpm[cfmAtRpm.length - 1];
                maxRpm = lastKeyframe.time;

                for (float i = 0; i <= maxRpm; i += 10)
                {
                    float cfm = cfmAtRpm.Evaluate(i);
                    if (cfm > maxCfm)
                    {
                        maxCfm = cfm;
                    }
                }
            }
        }
        public override void Reset(VProp newProp = null)
        {
            FindMaxValues();
            // Moment of inertia of a solid disc, m·r²/2. A billet mass of 2 and a radius of 0.05
            // give 0.0025.
            inertia = billetMass / 2 * (radius * radius);
            wearTimer = new VTimer(100);
            Stop();
            wasteValve = 1;
            // damageCurve maps the part's condition to a performance factor, which wasteGateLimit
            // then scales.
            actualPerformance = damageCurve.Evaluate(modifier) * wasteGateLimit;
            // Lerp clamps its fraction, so soundRatio runs from 0.65 up to 1 once maxCfm reaches
            // 1000. A maxCfm of 100 gives 0.685.
            soundRatio = Mathf.Lerp(0.65f, 1, maxCfm / MAX_TEMP);
            temperature = VFactory.envAirTemperature;
            airTemp = temperature;
            base.Reset(newProp);
        }
        /// <summary>
        /// 将涡轮停止。
        /// </summary>
        private void Stop()
        {
            rpm = 0;
            rpmRatio = 0;
            cfm = 0;
            cfmVolume = 0;
            blowCfmVolume = 0;
            overboost = 0;
            airChamber = 0;
            prevOutFlow = 0;
        }
        /// <summary>
        /// Sound priority works as follows. A zero fixed step or any motor state other than Idle
        /// silences both sources. Otherwise a pending blow-off comes first and stops the spool
        /// sound. Next, the spool sound plays while cfmVolume is above 0.01. Finally, the spool
        /// sound stops once cfm drops below a tenth of maxCfm.
        /// </summary>
        private void Update()
        {
            if (!inited || frame == null) { return; }
            if (Time.fixedDeltaTime == 0 || frame.stateMotor != MotorState.Idle)
            {
                if (turboSFX.isPlaying)
                {
                    PlaySound(turboSFX, false);
                }
                if (blowSFX.isPlaying)
                {
                    PlaySound(blowSFX, false);
                }
            }
            else if (blowCfmVolume != 0)
            {
                PlaySound(turboSFX, false);
                if (!blowSFX.isPlaying)
                {
                    // Volume and pitch are set from the pending level before it is cleared. Pitch
                    // runs from 0.5 at no flow to 1 at full flow.
                    blowSFX.volume = VComp.sfxVolume * blowSFXOwnVolume * blowCfmVolume * soundRatio;
                    blowSFX.pitch = 0.5f + blowCfmVolume * 0.5f;

                    blowCfmVolume = 0;
                    PlaySound(blowSFX, true);
                }
            }
            else if (cfmVolume > 0.01f)
            {
                if (!turboSFX.isPlaying)
                {
                    PlaySound(turboSFX, true);
                }
                turboSFX.pitch = 1.25f + cfmVolume;
                // Example: cfmVolume 0.5, overboost 0.2, soundRatio 1 and sfxVolume 1 give a pitch
                // of 1.75 and a volume of 0.8 × 0.3 = 0.24.
                turboSFX.volume = VComp.sfxVolume * Mathf.Clamp01(0.3f + cfmVolume) * soundRatio * Mathf.Clamp01((0.4f + overboost) * 0.5f);
            }
            else if (cfm < maxCfm / 10f)
            {
                if (turboSFX.isPlaying)
                {
                    PlaySound(turboSFX, false);
                }
            }
        }

        private void FixedUpdate()
        {
            if (!inited)
            {
                return;
            }
            // Wear per tick is rpm × oilFactor × 1e-10. oilFactor falls from 40 at oil quality 0
            // to 1 at quality 1, and is 100 when there is no oil part. At 100000 rpm with quality
            // 0.5 (factor 20.5), one tick removes 0.000205.
            if (wearTimer.Tick())
            {
                if (rpm > 0 && modifier > maxDamage)
                {
                    float oilFactor = (oil != null) ? 40f - 39f * oil.Quality : 100f;
                    float wear = rpm * oilFactor * 0.0000000001f;
                    modifier -= wear;
                }
            }

            // The frame references are bound again on each step, so writes go to whatever the car
            // currently holds.
            frame = car.newFrame;
            oldFrame = car.oldFrame;

            // Stop zeroes the shaft and flow state, so a broken part, or a motor in any state
            // other than Idle, adds nothing to the frame.
            if (motor.state != MotorState.Idle || modifier < maxDamage)
            {
                Stop();
                return;
            }
            if (!primary)
            {
                // The secondary turbo of a staged pair sets the manifold's bypass valve from last
                // frame's boost. It carries on only while that boost is above StageBypassLimit.
                manifold.StageByPassValve = oldFrame.airBoost > manifold.StageBypassLimit;
                if (!manifold.StageByPassValve)
                {
                    Stop();
                    return;
                }
            }

            float throttle = oldFrame.throttleCarb;
            actualPerformance = damageCurve.Evaluate(modifier) * wasteGateLimit;

            overboost = 0f;

            // Engine out-flow from the previous frame is the exhaust that drives the shaft.
            // prevOutFlow holds last step's already scaled value.
            intakeFlow = oldFrame.airOutFlowMotor;
            // 发动机进气流量是一个连续的变化的过程，所以最后的进气流量会采用上一帧进气流量和本帧进气流量的平均值。
            intakeFlow = (intakeFlow + prevOutFlow) / 2f;
            // 无论什么情况下，都根据转速计算进气流量。
            cfm = cfmAtRpm.Evaluate(rpm);
            // 对计算得到的 进气流量 截止到实际进气流量。
            if (frame.airIntakeFlow < cfm)
            {
                // frame.airIntakeFlow is lowered in UpdateFrame by each turbo that runs, so a
                // turbo processed later on the same frame is capped against less.
                cfm = frame.airIntakeFlow;
            }
            // 废气门限制下的最大流量。
            float outFlow = maxCfm * wasteGateLimit;
            // 计算最终废弃进气流量 和 基于转速计算的总进气流量的比值。
            wasteValve = cfm > 0f ? Mathf.Clamp01(outFlow / cfm) : 1f;
            // Example: an outFlow of 80 against a cfm of 100 at half throttle gives 0.8 × 0.5 =
            // 0.4.
            wasteValve *= throttle;

            // Only this scaled out-flow drives RotateShaft and is stored as prevOutFlow.
            intakeFlow *= wasteValve;
            // 计算涡轮充气能力。
            // 充气能力和最大进气流量、发动机内空气流量有关。
            float air = oldFrame.airFlowMotor + maxCfm;
            // 旋转涡轮传递工作流量。
            RotateShaft();

            // 节气门开启时先为内置气室充气。
            if (throttle > 0f && airChamber < air)
            {
                // Spooled flow fills the chamber first, and only the overflow beyond air passes
                // on. With air at 150, a chamber at 140 and a cfm of 30, the chamber reaches 170
                // and cfm becomes 20.
                airChamber += cfm;
                // 检测补气状态是满，更新工作流量。
                if (airChamber > air)
                {
                    cfm = airChamber - air;
                }
                else
                {
                    cfm = 0;
                }
            }
            // rpmRatio is refreshed after RotateShaft, so the friction inside RotateShaft used
            // last step's ratio.
            rpmRatio = rpm / maxRpm;
            load = loadCurve.Evaluate(rpmRatio) * wasteValve;
            // cfmVolume is taken before the dump and wastegate scaling below, so the sound follows
            // the flow before those reductions.
            cfmVolume = cfm / maxCfm;

            // 节气门关闭且内置气室接近充满时泄压。
            if (throttle < 0.1f && airChamber > air * 0.8f)
            {
                // A blow-off level is recorded only if flow remains. The chamber is emptied either
                // way.
                if (cfm > 0)
                {
                    blowCfmVolume = cfmVolume;
                }
                cfm = 0;
                airChamber = 0;
            }
            else
            {
                cfm *= wasteValve;
            }

            // 如果内置气室已满。
            if (airChamber > air)
            {
                // A full chamber is capped at air and adds a tenth of the load curve, evaluated at
                // the ratio of cfm to intake flow.
                airChamber = air;

                if (intakeFlow > 0)
                {
                    load += loadCurve.Evaluate(Mathf.Clamp01(cfm / intakeFlow)) * 0.1f;
                }
            }
            // 计算涡轮导入超压
            if (frame.airFlow > 0)
            {
                // Flow added over the base air flow, as a fraction. With airFlow 100, 20 cfm
                // already added to the frame by other turbos and this turbo's 30, overboost is
                // 0.5.
                overboost = ((frame.airFlow + frame.cfmTurbo + cfm) / frame.airFlow) - 1f;
            }
            // 更新前帧进气量
            prevOutFlow = intakeFlow;
            // 温度和空气温度常规反应。
            SetTemperature();

            UpdateFrame();
        }


        /// <summary>
        /// 将内部计算得到的进气量 负荷率 等变量更新到车体上。
        /// </summary>
        private void UpdateFrame()
        {
            // Values are added rather than assigned, so several turbos add into one frame. Intake
            // air temperature is averaged with this turbo's air temperature.
            frame.loadTurbo += load;
            frame.cfmTurbo += cfm;
            frame.airFlow += cfm;
            frame.airIntakeFlow -= cfm;
            frame.tempAirMotorIntake = (frame.tempAirMotorIntake + airTemp) / 2f;
        }

        private void RotateShaft()
        {
            // Below 100 rpm, a motor that was in Stop or Start last frame brings the shaft to
            // rest.
            if (rpm < 100)
            {
                if (oldFrame.stateMotor == MotorState.Stop || oldFrame.stateMotor == MotorState.Start)
                {
                    rpm = 0;
                }
            }
            float intakeToSpin = intakeFlow;
            // A twin layout halves the driving flow. A staged layout halves it while the bypass is
            // open; otherwise the secondary gets none and the primary gets all of it.
            if (type == TurboType.TWIN)
            {
                intakeToSpin = intakeFlow / 2f;
            }
            else if (type == TurboType.STAGED)
            {
                if (manifold.StageByPassValve)
                {
                    intakeToSpin = intakeFlow / 2f;
                }
                else if (!primary)
                {
                    intakeToSpin = 0;
                }
            }


            // Flow is scaled by performance and clamped to the range from 0 to maxSpinCfm before
            // torque is read from the curve.
            float spinTorque = spinTorqueAtCfm.Evaluate(Mathf.Clamp(intakeToSpin * actualPerformance, 0, maxSpinCfm));

            // Damage raises friction by a factor of 1 + (1 − performance), so a performance of 0.6
            // gives 1.4 times the friction. The result is then scaled by maxSpinTorque ×
            // brakeForce.
            float friction = frictionCurve.Evaluate(rpmRatio) * (1 + (1f - actualPerformance));

            friction *= maxSpinTorque * brakeForce;
            // Net torque over inertia gives the angular acceleration in rad/s². Multiplying by the
            // step gives the change in rad/s, and 30/π turns that into rpm. A net 0.01 on 0.0025
            // inertia over 0.02 s adds about 0.76 rpm.
            float angularAcceleration = (spinTorque - friction) / inertia * Time.fixedDeltaTime * 30f / Mathf.PI;

            rpm += angularAcceleration;

            // Shaft speed is kept between 0 and maxRpm.
            if (rpm > maxRpm)
            {
                rpm = maxRpm;
            }
            else if (rpm < 0)
            {
                rpm = 0f;
            }
        }
        private void SetTemperature()
        {
            float deltaTime = Time.fixedDeltaTime;
            // Each second the turbo heats by 2 × rpmRatio and eases 3% toward the motor's exhaust
            // temperature, capped at MAX_TEMP.
            float it = 0.03f * deltaTime;

            temperature += rpmRatio * deltaTime * 2f;
            temperature = Mathf.Lerp(temperature, motor.exhaustTemperature, it);

            if (temperature > MAX_TEMP)
            {
                temperature = MAX_TEMP;
            }
            // One part turbo temperature is mixed with eight parts frame air, then scaled by
            // (airFlow + cfm) / airFlow, and falls back to ambient with no air flow. The result
            // stays between ambient and 300. Example: turbo 500 and air 20 give 73.3; with airFlow
            // 100 and cfm 50 this becomes 110.
            airTemp = (temperature + frame.tempAir * 8f) / 9f;
            airTemp = frame.airFlow > 0f ? (frame.airFlow + cfm) * airTemp / frame.airFlow : VFactory.envAirTemperature;

            if (airTemp > 300f)
            {
                airTemp = 300f;
            }
            else if (airTemp < VFactory.envAirTemperature)
            {
                airTemp = VFactory.envAirTemperature;
            }
        }
        /// <summary>
        /// Null-tolerant helper, so a missing audio source is skipped.
        /// </summary>
        private void PlaySound(AudioSource source, bool play)
        {
            if (source != null)
            {
                if (play)
                {
                    source.Play();
                }
                else
                {
                    source.Stop();
                }
            }
        }
        /// <summary>
        /// Sets the base volume of each source from the global level times that source's own share.
        /// </summary>
        public override void OnSFXVolumeChanged(float volume)
        {
            if (turboSFX != null)
            {
                turboSFX.volume = volume * turboSFXOwnVolume;
            }
            if (blowSFX != null)
            {
                blowSFX.volume = volume * blowSFXOwnVolume;
            }
        }

        public override string GetDetailedInfo(string str)
        {
            // [cfm] gets the maximum flow to one decimal. [stage] is filled only for a staged
            // turbo on an initialised car, and is empty otherwise.
            str = str.Replace("[cfm]", string.Format("{0:F1}", GetMaxCfm()));
            string stage = "";
            if (car != null && inited)
            {
                if (type == TurboType.STAGED)
                {
                    if (primary)
                    {
                        stage = GetLabelForDetailedInfo("turbo.stage1");
                    }
                    else
                    {
                        stage = string.Format("{0} {1} {2}", GetLabelForDetailedInfo("turbo.stage2"), manifold.StageBypassLimit, GetLabelForDetailedInfo("unit.bar"));
                    }
                }
            }
            return str.Replace("[stage]", stage);
        }

        /// <summary>
        /// Before init the maxima are computed from the curves on demand, so part info can show
        /// them.
        /// </summary>
        public float GetMaxCfm()
        {
            if (!inited)
            {
                FindMaxValues();
            }
            return maxCfm;
        }
        public float GetMaxRpm()
        {
            if (!inited)
            {
                FindMaxValues();
            }
            return maxRpm;
        }
    }
}
