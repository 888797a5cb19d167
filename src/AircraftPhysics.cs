/*
 * Simulates an aircraft on a Unity Rigidbody. Each call of Move takes pilot inputs and runs a
 * fixed chain of steps: derive speeds, angles and throttle; shape the inputs into control demands;
 * set drag; compute lift; bend the velocity toward the nose; apply thrust, lift and torque; then
 * update the wheels, control surface models, engine fans, g-load and cockpit warnings. Shared
 * fields such as AngleOfAttack, GearDown, FlapsIndex, reverserState and the malfunctions table
 * carry results between steps and between updates. The Toggle and Set methods change that state
 * from outside, and ApplyDamage marks failed systems and weakens handling. Speeds are entered in
 * km/h and many angles in degrees, and ExplicitInit converts them once before use.
 */
using System;
using UnityEngine;

public class AircraftPhysics : PhysSystem, IDamageReceiver
{
    [Serializable]
    public sealed class ControlSurface
    {
        public enum TypeSurf : int
        {
            Flaps = 0,
            Aileron = 1,
            Rudder = 2,
            Elevator = 3,
            Spoiler = 4,
            Reverser = 5
        }

        public enum TypeAxis : int
        {
            X = 0,
            Y = 1,
            Z = 2
        }

        public TypeSurf Surface;
        public Transform Trans;
        public TypeAxis Axis;
        public float Angle;

        [HideInInspector]
        public Quaternion DefaultLocalRotation;

        public float SlerpFactor = 5f;


        /// <summary>
        /// Builds the target as DefaultLocalRotation followed by Angle*input degrees about the
        /// chosen axis, then moves SlerpFactor*dt of the way there. With SlerpFactor 5 and dt 0.02,
        /// the surface closes 10% of the remaining gap per call. The input is not clamped here: the
        /// reverser passes 0 or 1, and flaps pass FlapsPosition.
        /// </summary>
        public void Rotate(float dt, float input)
        {
            float crtAngle = Angle * input;
            Quaternion quaternion;
            if (Axis == TypeAxis.X) {
                quaternion = Quaternion.Euler(crtAngle, 0f, 0f);
            } else if (Axis == TypeAxis.Y) {
                quaternion = Quaternion.Euler(0f, crtAngle, 0f);
            } else {
                quaternion = Quaternion.Euler(0f, 0f, crtAngle);
            }
            // Multiplying the offset after DefaultLocalRotation measures the axis in the surface's
            // rest pose rather than in its parent's frame.
            quaternion = DefaultLocalRotation * quaternion;
            Trans.localRotation = Quaternion.Slerp(Trans.localRotation, quaternion, SlerpFactor * dt);
        }
    }

    [Serializable]
    public sealed class GearWheelsModels
    {
        public enum Longitudinal : int
        {
            Steer = 0,
            Fore = 1,
            Aft = 2
        }

        public enum Transversal : int
        {
            Left = 0,
            Center = 1,
            Right = 2
        }

        public enum Suspension : int
        {
            Axial = 0,
            Swing = 1
        }

        public Transform[] Trans;
        public float Radius;
        public Longitudinal LongitudinalPos;
        public Transversal TransversalPos;
        public Suspension SuspensionType;
        public ParticleSystem TiresSmoke;

        [HideInInspector]
        public float CrtAngVelocity;

        [HideInInspector]
        public float InitialSuspensionPos;
    }

    [Serializable]
    public sealed class EnginePropFan
    {
        public enum Spin : int
        {
            CW = 0,
            CCW = 1
        }

        public enum Location : int
        {
            None = 0,
            LeftWing = 1,
            RightWing = 2,
            Tail = 3,
            Body = 4,
            All = 5,
            This = 6
        }

        /// <summary>
        /// Smallest magnitude that counts as a real start or shutdown. ToggleEngineState starts a
        /// stopped engine at this value.
        /// </summary>
        public const float CanStartRPM = 0.1f;
        /// <summary>
        /// Below this magnitude the fan counts as stopped, and UpdatePropFans no longer changes its
        /// blade pitch.
        /// </summary>
        public const float InertiaRPM = 5f;

        public Transform Trans;
        public Spin SpinDir;
        public Location Loc;
        public Transform[] Blades;

        [HideInInspector]
        public float RPM;

        [HideInInspector]
        public float BladesAngle;


        public bool IsStopped => Mathf.Abs(RPM) <= InertiaRPM;


        public bool IsShutDown => RPM <= 0f;


        /// <summary>
        /// A negative RPM between -0.1 and 0 does not count as shutting down, so ToggleEngineState
        /// may flip it back to a small positive value and restart the engine.
        /// </summary>
        public bool IsShuttingDown => RPM < 0f && -RPM > CanStartRPM;


        public bool IsStarting(float idleRPM) {
            return RPM > 0f && RPM < idleRPM;
        }


        public bool IsTransitioning(float idleRPM) {
            // True while starting (0 < RPM < idle), or while spinning down with a magnitude above
            // CanStartRPM.
            return RPM > 0f ? RPM < idleRPM : -RPM > CanStartRPM;
        }


        public float GetThrottle(float idleRPM, float fullRPM) {
            // Maps |RPM| to 0 at idle and 1 at full, clamped. For example, idle 600, full 1200 and
            // RPM -900 give 0.5.
            return Mathf.InverseLerp(idleRPM, fullRPM, Mathf.Abs(RPM));
        }


        /// <summary>
        /// Eases BladesAngle 6% of the way per call by default, taking the shortest way round the
        /// circle, and writes it to every blade as its local x rotation.
        /// </summary>
        public void ChangeBladesAngle(float newBladeAngle, float lerp = 0.06f) {
            BladesAngle = Mathf.LerpAngle(BladesAngle, newBladeAngle, lerp);
            foreach (Transform blade in Blades) {
                blade.localEulerAngles = new Vector3(BladesAngle, 0f, 0f);
            }
        }
    }

    [Serializable]
    public sealed class ParticlesGenerators
    {
        public enum Situation : int
        {
            Explosion = 0,
            WingFireL = 1,
            WingFireR = 2,
            WingCondensL = 3,
            WingCondensR = 4,
            Jet = 5,
            Afterburner = 6
        }

        public Situation EmitSituation;
        public ParticleSystem ParticleSys;
    }

    /// <summary>
    /// Display mode that AutoBrakesMode derives from AutoBrakes, GroundDist and GearDown.
    /// </summary>
    public enum ModeAutoBrakes : int
    {
        None = 0,
        TAXI = 1,
        LNDG = 2,
        APPR = 3,
        FLLW = 4
    }


    /// <summary>
    /// The speed settings below are in km/h until ExplicitInit converts them to m/s. MaxThrustAcc
    /// is an acceleration that ApplyForces multiplies by the body mass.
    /// </summary>
    [Space(5f)]
    public float MaxThrustAcc = 4.5f;

    /// <summary>
    /// Top level speed. The drag factors set in ExplicitInit make drag deceleration about equal to
    /// MaxThrustAcc at this speed when nothing extra is deployed.
    /// </summary>
    public float MaxSpeed = 780f;
    public float TakeOffSpeed = 240f;
    public float LandingSpeed = 240f;
    public float StallSpeed = 180f;
    public float StallRecoveryFallSpeed = 180f;
    public float FullLiftSpeed = 360f;
    public float ApproachSpeed = 370f;
    public float FlapsWarningSpeed = 450f;
    public float GearUpWarningSpeed = 420f;
    public float GearDownLimitSpeed = 580f;
    public float VibrationsSpeed = 820f;
    public float CriticalSpeed = 900f;
    public float GroundShakeSpeed = 700f;
    public float MinTurnAutoSpeed = 18f;
    public float LandingSpeedWindCoef = 1.2f;
    public float GroundShakeDist = 10f;
    public float MaxAltitude = 9000f;

    /// <summary>
    /// Flap detents used by the automatic schedule in CalculateLiftFactor. FlapsPosition is
    /// FlapsIndex divided by IdxFlapsFull, so IdxFlapsFull must be nonzero.
    /// </summary>
    public int IdxFlapsTakeOff;
    public int IdxFlapsLanding;
    public int IdxFlapsFull;

    [Space(8f)]
    public float RollInputEffect = 3f;

    public float PitchInputEffect = 1.5f;
    public float YawInputEffect = 1f;
    public float BankedTurnEffect = 0.2f;
    public float BankedTurnOwnUpAxisLerp = 0.2f;
    /// <summary>
    /// RollAngleForMaxTurn, the Absolute...Ang settings, AutoRollMaxAngle, AutoPitchMaxAngle and
    /// the two Warn angles are given in degrees and become radians in ExplicitInit. The level and
    /// effect values are plain factors.
    /// </summary>
    public float RollAngleForMaxTurn = 70f;
    public float AbsoluteRollSlowAng = 30f;
    public float AbsolutePitchSlowAng = 10f;
    public float AbsoluteElevationSlowAng = 8f;
    public float AbsoluteSmallDifAng = 2f;

    [Range(0f, 1f)]
    public float AdjustSlowPitchEffect = 0.4f;

    [Space(8f)]
    public float AutoRollLevel = 0.1f;

    public float AutoRollMaxAngle = 10f;
    public float AutoRollLevelSmall = 0.1f;
    public float AutoPitchLevel = 0.1f;
    public float AutoPitchMaxAngle = 5f;
    public float StallAutoRecover = 1.2f;

    [Space(8f)]
    public float AngleOfAttackInFlight = 3f;

    public float AngleOfAttackTakeOff = 8f;
    public float AngleOfAttackOptimal = 15f;
    public float AngleOfAttackMax = 25f;
    public float AngleDeflectionMax = 30f;
    public float FullFlapsDragFactor = 1.2f;

    public ControlSurface[] ControlSurfaces;

    [Space(8f)]
    public int DragVersion = 1;

    public float MinimumAngularDrag = 0.1f;
    public float AerodynamicEffect = 0.03f;

    [Range(0.01f, 0.8f)]
    public float MassFractionUsedForTorque = 0.4f;

    /// <summary>
    /// Multiplied by mass and aligned to the angle-of-attack axis in ResetRigidbodyParams.
    /// </summary>
    public Vector3 InertiaTensor = new Vector3(110f, 133f, 30f);
    public float ThrottleChangeRate = 0.5f;

    [Range(0f, 0.5f)]
    public float ReverserPercentage = 0.2f;

    public float ReverseMoveDragFactor = 0.1f;
    public float SpoilersEffect = 42f;

    [Space(8f)]
    public Vector2[] GearSpeedBrakesEffect;

    public float GearAddedDragFactor = 3f;
    public Useful.EventReceivers[] GearEventReceivers;
    public GameObject[] GearParentObjects;

    public string GearAnimClipName;

    /// <summary>
    /// This collider is moved to slot 0 in Awake. It is the only wheel that steers, and its z
    /// position sets WheelBase.
    /// </summary>
    public WheelCollider SteerableWheel;
    /// <summary>
    /// x and y are the steer wheel's sideways stiffness at standstill and at speed. z is entered as
    /// the km/h at which y is reached, and ExplicitInit inverts it to 3.6/z. For example, 36
    /// becomes 0.1, so y is reached at 10 m/s.
    /// </summary>
    public Vector3 SideStiffnessSteerWheel;
    public float WheelsDampRotation = 0.25f;

    public GearWheelsModels[] WheelsModels;

    public float MaxSteerAngle = 55f;
    public float ChangeSteerAngleRate = 75f;
    public float GroundClearance = 4.3f;
    /// <summary>
    /// Method names invoked with SendMessage on this object. The first runs when tire smoke starts
    /// and receives that gear's object. The second runs every gear update and receives the count of
    /// wheels touching ground.
    /// </summary>
    public string TireSkidCallbackFunction;
    public string GroundRollCallbackFunction;

    public MeshFilter[] MainFuselageMeshes;
    public Transform PersonExit;                // where a person leaves the aircraft on the ground

    [Space(8f)]
    public EnginePropFan[] Engines;

    public float EngineIdleRPM;
    public float EngineFullRPM;
    public float BladeAngleForward = 50f;
    public float BladeAngleReverse = 140f;
    /// <summary>
    /// When set, WantedSpeed holds the speed at beforeCriticalSpeed once VibrationFactor exceeds
    /// 0.2.
    /// </summary>
    public bool LimitVibrationSpeed;
    /// <summary>
    /// World wind vector. Only its component along the wings is used, and only while airborne at
    /// least 1 above ground.
    /// </summary>
    public Vector3 WindForce;

    [Space(8f)]
    public float GLimitPositive = 5.5f;

    public float GLimitNegative = -3f;
    public float GLimitDeltaFactor = 0.02f;

    [Space(5f)]
    public float FrequencyVibration = 62.831856f;

    public float AmplitudeVibration = 1000f;

    [Space(5f)]
    public float WarnBankAngle = 110f;

    public float WarnSinkRateAngle = 50f;
    public Useful.EventReceivers[] WarningEventReceivers;
    /// <summary>
    /// Each entry holds a local probe position (x, y, z) and a sphere radius (w).
    /// CheckForEmergencies casts from one entry per check and cycles through them, so the array
    /// must not be empty.
    /// </summary>
    public Vector4[] LocatorsCheckImpacts;
    /// <summary>
    /// Name of a Resources prefab that ExplicitInit spawns as this aircraft's ProxyColliders.
    /// </summary>
    public string ProxyCollidersName;

    [Space(5f)]
    public float InfoLength = 45.1f;

    public float InfoWidth = 42.4f;
    public float InfoHeight = 14.7f;
    public float InfoTakeoffDist = 580f;
    public float InfoLandingDist = 420f;

    [Space(5f)]
    public ParticlesGenerators[] FXParticles;

    [Space(10f)]
    public Vector3 DebugForces;

    public Vector3 DebugTorque;
    public Vector3 DebugUpDir;
    /// <summary>
    /// Seconds between collision probe casts in CheckForEmergencies.
    /// </summary>
    private const float CheckForEmergencyRepeatTime = 0.8f;
    public const float CheckStandardDistance = 1600f;
    /// <summary>
    /// Sideways acceleration limit used when LimitSteerAngleWithSpeed caps the nose-wheel angle.
    /// The Inv constant is its reciprocal.
    /// </summary>
    public const float CentrifugalAccLimit = 3f;
    public const float CentrifugalAccLimitInv = 0.33333334f;
    private const float FlagWindDisabled = -10000f;
    /// <summary>
    /// Cooldown in seconds after a minimums callout.
    /// </summary>
    private const float TimeMinimumCalls = 0.2f;
    /// <summary>
    /// Callout heights in feet, ascending. CheckForEmergencies maps index i to WarnType.Minimums10
    /// + i.
    /// </summary>
    private static readonly float[] Minimums = new float[]
    {
        10f, 20f, 30f, 40f, 50f, 100f, 200f, 300f, 400f, 500f,
        550f
    };
    /// <summary>
    /// Constant drag part used when DragVersion is not 0; ExplicitInit caps it.
    /// </summary>
    private float staticDragFactor;
    /// <summary>
    /// Multiplier of squared speed in the drag formula. Each wing-tip hit doubles it.
    /// </summary>
    private double dynamicDragFactor;
    private float originalAngularDrag;
    private Vector3 prevVelocity;
    /// <summary>
    /// axisAoALocal is local forward tilted down by AngleOfAttackInFlight, and axisAoAWorld is its
    /// world direction, refreshed each update. axisMaxAoA is forward tilted by AngleOfAttackMax.
    /// Thrust, roll torque and the first flight-start velocity follow the AoA axis.
    /// </summary>
    private Vector3 axisAoALocal;
    private Vector3 axisAoAWorld;
    private Vector3 axisMaxAoA;
    /// <summary>
    /// 90% of the way from VibrationsSpeed to CriticalSpeed.
    /// </summary>
    private float beforeCriticalSpeed;
    private int layerMaskFull;
    private int layerMaskNoAircraft;
    /// <summary>
    /// Speed target from SetWantedSpeed in m/s; -1 means none. wantedSpeedRateSign is 0 when no
    /// target applies, 1 while speeding up toward the target and -1 while braking down to it.
    /// </summary>
    private float wantedSpeed = -1f;
    private float wantedSpeedThreshold;
    private float wantedSpeedRateSign;
    /// <summary>
    /// Speed set by SetInFlight. Start and the first Move consume it, and it is then reset to 0.
    /// </summary>
    private float setInFlightSpeed;
    /// <summary>
    /// Sine of the roll angle, applied as an extra turning torque. It is 0 when PitchInputRaw is
    /// positive, when rolled past about 126 degrees, or in pitchAbsolute mode 2.
    /// </summary>
    private float bankedTurnAmount;
    /// <summary>
    /// 0 for normal thrust, 1 with reversers engaged. ApplyForces uses it to flip the thrust sign.
    /// </summary>
    private int reverserState;
    private float gLimitPitchReduction;
    /// <summary>
    /// Reordered in Awake: slot 0 is the steerable wheel, slot 1 a left wheel, and the rest are
    /// read as right wheels. The same indices select the NoseGear malfunction slots.
    /// </summary>
    private WheelCollider[] wheelColliders;
    private float backWheelCollidersLocalZ;
    private float backWheelCollidersSuspDist;
    /// <summary>
    /// Counts down to the next wheel collision evaluation, run every 0.2 s.
    /// </summary>
    private float evaluateWheelsHitsTimer;
    private Animation gearAnimation;
    private float checkForEmergenciesTimer;
    /// <summary>
    /// Index of the last minimums callout and of the band seen on the previous check; both are -1
    /// before any.
    /// </summary>
    private int lastMinimumCall = -1;
    private int prevMinimum = -1;
    private int crtLocatorCheckImpact;
    private Damageable damageable;
    /// <summary>
    /// Failure table indexed by DamageType value plus a sub-index, with 100 slots. 0 means intact
    /// and a negative value means failed.
    /// </summary>
    private float[] malfunctions;
    /// <summary>
    /// 60% of the starting RollInputEffect, removed by each wing-tip hit.
    /// </summary>
    private float rollEffectDamageValue;
    /// <summary>
    /// Lift multiplier running from 1 down to 0. Each wing-tip hit takes 0.15, and losing a wing or
    /// full destruction sets it to 0.
    /// </summary>
    private float wingsHealth;
    /// <summary>
    /// Phase of the shake sinusoid, kept within one turn of 2π.
    /// </summary>
    private float vibration;
    private float engineReverserRPM;
    private float engineIdleRPMInv;
    private int flapsIndex;
    private float timerMinimumCalls;
    private ProxyColliders proxyColliders;


    public override PhysTypeSystem TypeSystem => PhysTypeSystem.Aircraft;
    public Vector3 ForwardAxisAoA => axisAoAWorld;
    public float Altitude { get; private set; }
    public override float GroundDist { get; protected set; }
    public float Throttle { get; private set; }
    public float ThrustAcc { get; private set; }
    public float ThrustNormalized => ThrustAcc / MaxThrustAcc;
    public bool Reversers => reverserState == 1;
    /// <summary>
    /// True while reversers push with effect: either no brake input, or still moving forward faster
    /// than 0.01.
    /// </summary>
    public bool ReversersNoBrakes => reverserState == 1 && (BrakesInput == 0f || FwdAndBackSpeed > 0.01f);
    /// <summary>
    /// Falls back to normalized when nearly still, which gives zero for a zero velocity.
    /// </summary>
    public Vector3 VeloNorm => Velo > 0.01f ? ownRigid.velocity / Velo : ownRigid.velocity.normalized;
    public Vector3 FlatForward { get; private set; }
    public Vector3 FlatRight { get; private set; }
    public Vector3 RealForceUp { get; private set; }
    /// <summary>
    /// The height is reported as twice GroundClearance.
    /// </summary>
    public override Vector3 Dimensions => new Vector3(WingSpan, GroundClearance + GroundClearance, Length);
    public float Length { get; private set; }
    public float WingSpan { get; private set; }
    public float WheelBase { get; private set; }
    public override float Heading { get; protected set; }
    public override ProxyColliders ProxyColl => proxyColliders;
    public float AngleOfAttack { get; private set; }
    public float AngleDeflection { get; private set; }
    public float LateralWind { get; set; }
    /// <summary>
    /// For example, LandingSpeed 240 km/h (66.7 m/s) with a lateral wind of 5 gives 66.7 + 5 * 1.2
    /// = 72.7 m/s.
    /// </summary>
    public float LandingSpeedOnWind => LandingSpeed + Mathf.Abs(LateralWind) * LandingSpeedWindCoef;
    public bool MightBeLanding => GearDown && ForwardSpeed < FullLiftSpeed && Velocity.y < 0f;
    public float MaxSpeedKmph => MaxSpeed * 3.6f;
    public bool AutoFlaps { get; private set; }
    public bool AutoLevel { get; set; }


    /// <summary>
    /// Setting the index also derives FlapsPosition. For example, index 2 with IdxFlapsFull 4 gives
    /// 0.5.
    /// </summary>
    public int FlapsIndex
    {
        get {
            return flapsIndex;
        }
        private set {
            flapsIndex = value;
            FlapsPosition = value / (float)IdxFlapsFull;
        }
    }

    public float FlapsPosition { get; private set; }
    public float FlapsMaxAngle { get; private set; }
    public bool GearDown { get; private set; }
    public bool GearAnimPlaying => gearAnimation != null && gearAnimation.IsPlaying(GearAnimClipName);
    /// <summary>
    /// Returns 1 (down) or 0 (up) while the gear clip is idle, -1 while it plays forward
    /// (retracting) and -2 while it plays backward (extending).
    /// </summary>
    public int GearStateByAnimation {
        get {
            if (gearAnimation == null || !gearAnimation.IsPlaying(GearAnimClipName)) {
                return GearDown ? 1 : 0;
            }
            return gearAnimation[GearAnimClipName].speed > 0f ? -1 : -2;
        }
    }

    public bool IsGrounded { get; private set; }
    /// <summary>
    /// Not grounded, and either higher than the wingspan or above 2 and faster than stall speed.
    /// </summary>
    public bool IsAirborne => !IsGrounded && (GroundDist > WingSpan || (GroundDist > 2f && ForwardSpeed > StallSpeed));
    public bool IsAboveGndOrFast => GroundDist > 2f || ForwardSpeed >= TakeOffSpeed;
    public bool IsStalling => ForwardSpeed < StallSpeed
        || AngleOfAttack >= AngleOfAttackMax || AngleDeflection >= AngleDeflectionMax;
    public bool IsStallingHighAbove => GroundDist > Dimensions.y && IsStalling;
    public float GFactor { get; private set; }
    public float WetFactor { get; set; }
    public float VibrationFactor => Mathf.InverseLerp(VibrationsSpeed, CriticalSpeed, ForwardSpeed);
    /// <summary>
    /// 1 on the ground. In the air it is 0.3 at MaxSpeed, rising linearly to 0.6 at TakeOffSpeed
    /// and below.
    /// </summary>
    public float SpoilerFactor => IsGrounded ? 1f : 0.3f + 0.3f * Mathf.InverseLerp(MaxSpeed, TakeOffSpeed, ForwardSpeed);


    /// <summary>
    /// Full braking while the auto-speed logic is slowing down; otherwise the pilot's brake input.
    /// </summary>
    public float BrakeIntensity {
        get {
            if (wantedSpeedRateSign < 0f) return 1f;
            return BrakesInput;
        }
    }

    public bool AutoBrakes { get; private set; }


    public ModeAutoBrakes AutoBrakesMode {
        get {
            if (AutoBrakes) {
                if (GroundDist > 2f) {
                    return GearDown ? ModeAutoBrakes.LNDG : ModeAutoBrakes.APPR;
                }
                return ModeAutoBrakes.TAXI;
            }
            return ModeAutoBrakes.None;
        }
    }


    /// <summary>
    /// 0 while any thrust is applied. Otherwise it is 2 when nearly stopped (below 0.2) and 1 while
    /// still rolling.
    /// </summary>
    public int ParkingBrakes => ThrustAcc >= 0.001f ? 0 : (Mathf.Abs(FwdAndBackSpeed) < 0.2f ? 2 : 1);


    /// <summary>
    /// Priority: the autobrake target, then the vibration limit, then the SetWantedSpeed target
    /// while it is active; -1 means no target. On the ground the autobrake target eases from 80
    /// km/h toward MinTurnAutoSpeed with yaw squared. For example, yaw 0.5 gives 0.75 * 22.2 + 0.25
    /// * 5 ≈ 17.9 m/s with the default 18 km/h.
    /// </summary>
    public float WantedSpeed {
        get {
            if (AutoBrakes) {
                if (GroundDist > 2f) {
                    return GearDown ? LandingSpeed : ApproachSpeed;
                }
                return Mathf.Lerp(80f * Useful.KmhToMs, MinTurnAutoSpeed, YawInput * YawInput);
            }
            if (LimitVibrationSpeed && VibrationFactor > 0.2f) {
                return beforeCriticalSpeed;
            }
            return wantedSpeedRateSign != 0f ? wantedSpeed : -1f;
        }
    }

    public bool ZeroAutoSpeed => wantedSpeed == 0f && wantedSpeedRateSign != 0f;
    public bool LimitSteerAngleWithSpeed { get; set; }
    public float EnginesInitialRPM { get; set; }
    public float EngineReverserRPM => engineReverserRPM;


    /// <summary>
    /// Reads true once mostly destroyed and roll authority is gone. With the default ratio, two
    /// wing-tip hits also zero roll authority (3 → 1.2 → 0). Any assignment marks the body
    /// destroyed, zeroes all control effects and sets drag to 0.05.
    /// </summary>
    public override bool IsFullyDestroyed {
        get {
            return IsMostlyDestroyed && RollInputEffect == 0f;
        }
        set {
            IsBodyDestroyed = true;
            IsMostlyDestroyed = true;
            PitchInputEffect = RollInputEffect = YawInputEffect = BankedTurnEffect = 0f;
            ownRigid.drag = 0.05f;
        }
    }

    public bool GearDamagedShortcut { get; private set; }
    public bool FlapsDamagedShortcut { get; private set; }
    public float LastCheckedDist { get; private set; }


    /// <summary>
    /// Offset that is -AngleOfAttackInFlight wings-level, 0 at 90 degrees of roll and
    /// +AngleOfAttackInFlight inverted, linear in between. For example, 45 degrees of roll gives
    /// -1.5 with the default 3.
    /// </summary>
    public float PitchAngleInFlightOffset {
        get {
            float absRollAngle = Mathf.Abs(RollAngle);
            float resultNormalized;
            if (absRollAngle < 1.5707964f) {
                resultNormalized = -Mathf.InverseLerp(1.5707964f, 0f, absRollAngle);
            } else {
                resultNormalized = Mathf.InverseLerp(1.5707964f, 3.1415927f, absRollAngle);
            }
            return AngleOfAttackInFlight * resultNormalized;
        }
    }

    public float RollAngle { get; private set; }
    public float PitchAngle { get; private set; }
    public float PitchElevation { get; private set; }
    public float RollInput { get; private set; }
    public float RollInputRaw { get; private set; }
    public float PitchInput { get; private set; }
    public float PitchInputRaw { get; private set; }
    public float YawInput { get; private set; }
    public float YawInputRaw { get; private set; }
    public float ThrottleInput { get; private set; }
    public float BrakesInput { get; private set; }


    /// <summary>
    /// Runs once, guarded by initialized, because it rescales serialized fields in place and a
    /// second pass would convert them again. It precomputes the AoA axes, drag factors, layer masks
    /// and reverser RPM, and reads the Rigidbody. Awake calls it, and other callers may run it
    /// earlier.
    /// </summary>
    public override void ExplicitInit() {
        if (initialized) {
            return;
        }
        axisAoALocal = Quaternion.Euler(AngleOfAttackInFlight, 0f, 0f) * Vector3.forward;
        axisMaxAoA = Quaternion.Euler(AngleOfAttackMax, 0f, 0f) * Vector3.forward;
        MaxSpeed *= Useful.KmhToMs;
        TakeOffSpeed *= Useful.KmhToMs;
        LandingSpeed *= Useful.KmhToMs;
        StallSpeed *= Useful.KmhToMs;
        StallRecoveryFallSpeed *= Useful.KmhToMs;
        FullLiftSpeed *= Useful.KmhToMs;
        ApproachSpeed *= Useful.KmhToMs;
        FlapsWarningSpeed *= Useful.KmhToMs;
        GearUpWarningSpeed *= Useful.KmhToMs;
        GearDownLimitSpeed *= Useful.KmhToMs;
        // A zero or negative VibrationsSpeed means MaxSpeed, which is already in m/s at this
        // point.
        VibrationsSpeed = (VibrationsSpeed <= 0f) ? MaxSpeed : VibrationsSpeed * Useful.KmhToMs;
        CriticalSpeed *= Useful.KmhToMs;
        GroundShakeSpeed *= Useful.KmhToMs;
        MinTurnAutoSpeed *= Useful.KmhToMs;
        for (int i = 0; i < GearSpeedBrakesEffect.Length; i++) {
            Vector2 gearSpeedEff = GearSpeedBrakesEffect[i];
            GearSpeedBrakesEffect[i] = Useful.ChangeVector2(gearSpeedEff,
                Useful.ElemName.X, gearSpeedEff.x * Useful.KmhToMs);
        }
        // Turns the km/h-to-full-stiffness setting into a multiplier of m/s. For example, 36
        // becomes 0.1, so Lerp reaches y at 10 m/s.
        SideStiffnessSteerWheel.z = 3.6f / SideStiffnessSteerWheel.z;
        beforeCriticalSpeed = Mathf.Lerp(VibrationsSpeed, CriticalSpeed, 0.9f);
        RollAngleForMaxTurn *= Mathf.Deg2Rad;
        AbsoluteRollSlowAng *= Mathf.Deg2Rad;
        AbsolutePitchSlowAng *= Mathf.Deg2Rad;
        AbsoluteElevationSlowAng *= Mathf.Deg2Rad;
        AbsoluteSmallDifAng *= Mathf.Deg2Rad;
        AutoRollMaxAngle *= Mathf.Deg2Rad;
        AutoPitchMaxAngle *= Mathf.Deg2Rad;
        WarnBankAngle *= Mathf.Deg2Rad;
        WarnSinkRateAngle *= Mathf.Deg2Rad;
        EnginesInitialRPM = EngineIdleRPM;
        engineIdleRPMInv = 1f / EngineIdleRPM;
        // With ReverserPercentage 0.2, the reverser RPM sits 40% of the way from idle to full.
        engineReverserRPM = Mathf.Lerp(EngineIdleRPM, EngineFullRPM, ReverserPercentage * 2f);
        layerMaskNoAircraft = LayerMask.GetMask(Useful.DefaultLayerName, Useful.TerrainsLayerName,
            Useful.WaterLayerName, Useful.RunwayLayerName, Useful.StructuresLayerName);
        // The full mask adds aircraft and wrecks, so the collision probes see other planes. The
        // ground raycast uses the narrower mask.
        layerMaskFull = (layerMaskNoAircraft | (1 << Useful.AircraftLayer)) | (1 << Useful.WrecksLayer);
        ownRigid = GetComponent<Rigidbody>();
        staticDragFactor = ownRigid.drag;
        // Version 0: drag = v² * MaxThrustAcc / MaxSpeed³, so the deceleration v * drag equals
        // MaxThrustAcc at MaxSpeed. With 4.5 and 216.7 m/s (780 km/h), dynamicDragFactor ≈ 4.5 /
        // 1.017e7.
        if (DragVersion == 0) {
            dynamicDragFactor = MaxThrustAcc / Mathf.Pow(MaxSpeed, 3f);
        } else {
            float crtCoef = MaxThrustAcc / MaxSpeed;
            // The static drag is capped at 0.8 times MaxThrustAcc / MaxSpeed, so the dynamic part
            // computed next stays positive.
            if (staticDragFactor > 0.8f * crtCoef) {
                staticDragFactor = 0.8f * crtCoef;
                Debug.Log("Static Drag Factor Too High!!");
            }
            // Version 1 splits MaxThrustAcc / MaxSpeed into a static part and a speed² part. With
            // a rigidbody drag of 0.01: crtCoef ≈ 0.0208 and dynamicDragFactor ≈ 0.0108 / 46944 ≈
            // 2.29e-7, so the total drag at 216.7 m/s is again 0.0208 and v * drag ≈ 4.5.
            dynamicDragFactor = (crtCoef - staticDragFactor) / Mathf.Pow(MaxSpeed, 2f);
        }
        originalAngularDrag = ownRigid.angularDrag;
        FlapsIndex = 0;
        AutoFlaps = true;
        AdditionalDragFactor = 1f;
        // Every slot starts at 0, meaning intact.
        malfunctions = new float[100];
        if (!string.IsNullOrEmpty(ProxyCollidersName)) {
            GameObject proxyObject = Instantiate(Resources.Load(ProxyCollidersName)) as GameObject;
            proxyColliders = proxyObject.GetComponent<ProxyColliders>();
        }
        // Up is the value CalculateRollAndPitchAngles stores when the nose points straight up or
        // down.
        FlatForward = Vector3.up;
        FlatRight = transform.right;
        initialized = true;
    }
 

    /// <summary>
    /// Calls ExplicitInit first so converted settings exist. It then measures the fuselage meshes,
    /// orders the wheel colliders, records rest poses of wheels and control surfaces, and reads
    /// Damageable.
    /// </summary>
    private void Awake() {
        ExplicitInit();
        // The Bounds starts at the origin, so the measured size also spans the mesh-space origin.
        Bounds bounds = new Bounds();
        foreach (MeshFilter meshFilter in MainFuselageMeshes) {
            bounds.Encapsulate(meshFilter.sharedMesh.bounds);
        }
        Length = bounds.size.z;
        WingSpan = bounds.size.x;
        wheelColliders = GetComponentsInChildren<WheelCollider>();
        // Walks from the end and swaps each collider toward slot 0 (SteerableWheel), slot 1
        // (negative local x) or slot 2 (the rest). UpdateLandingGear then reads slot 0 as the
        // steer wheel, slot 1 as left and higher slots as right.
        for (int i = wheelColliders.Length - 1; i >= 0; i--) {
            WheelCollider wheelCollider = wheelColliders[i];
            int swapToIdx;
            if (wheelCollider == SteerableWheel) {
                swapToIdx = 0;
            } else if (wheelCollider.transform.localPosition.x < 0f) {
                swapToIdx = 1;
                backWheelCollidersLocalZ = wheelCollider.transform.localPosition.z;
                backWheelCollidersSuspDist = wheelCollider.suspensionDistance;
                // WheelBase is the z distance between the steer wheel and the left-side wheel
                // handled last in this loop.
                WheelBase = Mathf.Abs(SteerableWheel.transform.localPosition.z - backWheelCollidersLocalZ);
            } else {
                swapToIdx = 2;
            }
            if (i != swapToIdx) {
                wheelColliders[i] = wheelColliders[swapToIdx];
                wheelColliders[swapToIdx] = wheelCollider;
            }
        }
        for (int j = WheelsModels.Length - 1; j >= 0; j--) {
            GearWheelsModels gwModels = WheelsModels[j];
            Transform gwTrans = gwModels.Trans[0].parent;
            if (gwModels.SuspensionType == GearWheelsModels.Suspension.Axial) {
                gwModels.InitialSuspensionPos = gwTrans.localPosition.y;
            } else {
                gwModels.InitialSuspensionPos = Useful.ClampAngle180(gwTrans.localEulerAngles.x);
            }
        }
        // FlapsMaxAngle ends as the |Angle| of the last Flaps surface in the array.
        foreach (ControlSurface controlSurface in ControlSurfaces) {
            controlSurface.DefaultLocalRotation = controlSurface.Trans.localRotation;
            if (controlSurface.Surface == ControlSurface.TypeSurf.Flaps) {
                FlapsMaxAngle = Mathf.Abs(controlSurface.Angle);
            }
        }
        damageable = GetComponent<Damageable>();
        rollEffectDamageValue = RollInputEffect * 0.6f;
        wingsHealth = 1f;
    }


    /// <summary>
    /// Plays the gear clip backward from 10% of its length, so the gear settles in the down pose.
    /// It then either primes a flight start requested by SetInFlight, or sets the gear down and
    /// engines to EnginesInitialRPM. An empty GearAnimClipName defaults to the Animation's own
    /// clip.
    /// </summary>
    private void Start() {
        ResetRigidbodyParams();
        gearAnimation = GetComponent<Animation>();
        if (string.IsNullOrEmpty(GearAnimClipName) && gearAnimation != null) {
            GearAnimClipName = gearAnimation.clip.name;
        }
        AnimationState gearAniState = gearAnimation[GearAnimClipName];
        gearAniState.layer = 0;
        gearAniState.speed = -1f;
        gearAniState.time = gearAniState.length * 0.1f;
        gearAnimation.Play(GearAnimClipName);
        float enginesRPM;
        // In a flight start, the velocity is aimed along the AoA axis. prevVelocity is set to
        // match, so the first Acceleration is not a jump from zero.
        if (setInFlightSpeed > 0f) {
            IsGrounded = false;
            enginesRPM = Mathf.Lerp(EngineIdleRPM, EngineFullRPM, Throttle);
            axisAoAWorld = transform.TransformDirection(axisAoALocal);
            prevVelocity = axisAoAWorld * setInFlightSpeed;
            ownRigid.velocity = prevVelocity;
            CalculateAltitudeAndGroundDist();
        } else {
            GearDown = true;
            enginesRPM = EnginesInitialRPM;
        }
        foreach (GearWheelsModels gwModels in WheelsModels) {
            Useful.UseFollowCams.AddReposParticles(gwModels.TiresSmoke);
        }
        foreach (EnginePropFan engineFan in Engines) {
            engineFan.BladesAngle = 0f;
            engineFan.RPM = enginesRPM;
        }
        if (proxyColliders) {
            proxyColliders.Init(transform, ProxyCollidersName);
        }
    }


    /// <summary>
    /// Undoes the particle registrations made in Start and destroys the spawned proxy object.
    /// </summary>
    private void OnDestroy() {
        foreach (GearWheelsModels modelsWheels in WheelsModels) {
            Useful.UseFollowCams.RemoveReposParticles(modelsWheels.TiresSmoke);
        }
        if (proxyColliders != null) {
            Destroy(proxyColliders.gameObject);
            proxyColliders = null;
        }
    }


    /// <summary>
    /// Per-update entry point. When rollAbsolute is set, rollInput is a target roll angle in
    /// radians and is left unclamped. A pitchAbsolute of 1 or 2 makes pitchInput a target pitch
    /// angle, and 2 also turns roll into a coordinated turn. throttleAbsolute makes ThrottleInput a
    /// target setting in 0..1; otherwise it is a rate in -1..1.
    /// </summary>
    public void Move(float dt, float rollInput, float pitchInput, float yawInput, float throttleInput,
        float brakesInput, bool rollAbsolute, int pitchAbsolute, bool throttleAbsolute) {
        if (!IsMostlyDestroyed) {
            RollInput = rollAbsolute ? rollInput : Mathf.Clamp(rollInput, -1f, 1f);
            PitchInput = (pitchAbsolute > 0) ? pitchInput : Mathf.Clamp(pitchInput, -1f, 1f);
            YawInput = Mathf.Clamp(yawInput, -1f, 1f);
            ThrottleInput = Mathf.Clamp(throttleInput, (throttleAbsolute ? 0f : -1f), 1f);
            BrakesInput = brakesInput;
            // With no engine at or above idle, the throttle is driven to 0 as an absolute target.
            if (GetEnginesActiveRatio(false) == 0f) {
                ThrottleInput = 0f;
                throttleAbsolute = true;
            }
            // Any positive throttle request cancels the reversers.
            if (throttleInput > 0f && reverserState != 0) {
                reverserState = 0;
            }
        } else {
            // Once mostly destroyed, roll, pitch and yaw inputs keep their last values, absolute
            // modes are dropped, and throttle and brakes are cut.
            rollAbsolute = false;
            pitchAbsolute = 0;
            ThrottleInput = throttleAbsolute ? 0 : -1;
            BrakesInput = 0f;
        }
        // Order matters. Velo and axisAoAWorld are refreshed first. The angles come before the
        // input shaping that reads them, and AutoSpeedBrakes comes before CalculateDrag, which
        // reads BrakeIntensity. Lift comes before the velocity bend and the forces, and ground
        // distance after the forces, for the gear step. CalculateForwardSpeedAndThrust reads
        // AngleOfAttack from the previous update, because lift computes it later.
        CalculateGeneralValues(dt);
        CalculateForwardSpeedAndThrust(dt, throttleAbsolute);
        CalculateRollAndPitchAngles(dt);
        AdjustPitchRollYawInputs(rollAbsolute, pitchAbsolute);
        AutoSpeedBrakes();
        CalculateDrag();
        float liftFactor = CalculateLiftFactor();
        float aerodynamicFactor = CalculateAerodynamicEffect(dt, liftFactor);
        CalculateLateralWind(dt);
        ApplyForces(liftFactor);
        ApplyTorque(aerodynamicFactor);
        Vector3 gndProjPoint = CalculateAltitudeAndGroundDist();
        UpdateLandingGear(dt, gndProjPoint);
        UpdateControlSurfaces(dt);
        UpdatePropFans(dt);
        CalculateGFactor(dt);
        CheckForEmergencies(dt);
        // The flight-start speed applies to this one update only.
        if (setInFlightSpeed != 0f) {
            setInFlightSpeed = 0f;
        }
        if (proxyColliders) {
            proxyColliders.Refresh(dt);
        }
    }


    private void CalculateGeneralValues(float dt) {
        Velo = ownRigid.velocity.magnitude;
        // Finite difference of velocity over dt; zero when dt is 0, to avoid a division by zero.
        Acceleration = dt > 0f ? (ownRigid.velocity - prevVelocity) / dt : Vector3.zero;
        prevVelocity = ownRigid.velocity;
        vibration = (vibration + dt * FrequencyVibration) % 6.2831855f;
        axisAoAWorld = transform.TransformDirection(axisAoALocal);
    }


    private void CalculateForwardSpeedAndThrust(float dt, bool throttleAbsolute) {
        // Forward speed is measured along an axis that swings from the nose toward axisMaxAoA as
        // AngleOfAttack grows. For example, an AoA of 12.5 with AngleOfAttackMax 25 uses the
        // halfway direction.
        float lerpFactor = Mathf.InverseLerp(0f, AngleOfAttackMax, AngleOfAttack);
        Vector3 projFrwrd = Vector3.Slerp(Vector3.forward, axisMaxAoA, lerpFactor);
        Vector3 locVel = transform.InverseTransformDirection(ownRigid.velocity);
        FwdAndBackSpeed = Vector3.Dot(projFrwrd, locVel);
        ForwardSpeed = Mathf.Max(0f, FwdAndBackSpeed);
        float wantedThrust = 0f;
        float activeEngines = GetEnginesActiveRatio();
        // Reversers replace normal thrust with a fixed fraction, and only while ReversersNoBrakes
        // holds. The throttle is forced toward 0 meanwhile.
        if (reverserState == 1) {
            if (ReversersNoBrakes) {
                wantedThrust = activeEngines * ReverserPercentage * MaxThrustAcc;
            }
            ThrottleInput = 0f;
            throttleAbsolute = true;
        }
        // Absolute mode moves Throttle toward ThrottleInput at ThrottleChangeRate per second; the
        // default 0.5 takes 2 s from 0 to full. Relative mode integrates ThrottleInput as a rate,
        // clamped to 0..1.
        if (throttleAbsolute) {
            if (ThrottleInput > Throttle) {
                Throttle = Mathf.Min(Throttle + ThrottleChangeRate * dt, ThrottleInput);
            } else if (ThrottleInput < Throttle) {
                Throttle = Mathf.Max(ThrottleInput, Throttle - ThrottleChangeRate * dt);
            }
        } else {
            Throttle = Mathf.Clamp01(Throttle + ThrottleInput * ThrottleChangeRate * dt);
        }
        if (reverserState == 0) {
            wantedThrust = activeEngines * Throttle * MaxThrustAcc;
        }
        // ThrustAcc closes 30% of the gap each update, so thrust lags the throttle.
        ThrustAcc = Mathf.Lerp(ThrustAcc, wantedThrust, 0.3f);
    }


    /// <summary>
    /// PitchAngle is negative with the nose above the horizon. RollAngle is the angle of the
    /// horizontal right vector within the aircraft's own x-y plane, in radians. Heading is 0..360
    /// degrees, clockwise from world +z seen from above.
    /// </summary>
    private void CalculateRollAndPitchAngles(float dt) {
        Vector3 flatForward = Useful.ChangeVector3(transform.forward, Useful.ElemName.Y, 0f);
        if (flatForward.sqrMagnitude > 1E-06f) {
            flatForward.Normalize();
            PitchAngle = -Mathf.Atan2(transform.forward.y, Vector3.Dot(flatForward, transform.forward));
            FlatRight = Vector3.Cross(Vector3.up, flatForward);
            Vector3 localFlatRight = transform.InverseTransformDirection(FlatRight);
            RollAngle = Mathf.Atan2(localFlatRight.y, localFlatRight.x);
            float newHeading = Vector3.Angle(Vector3.forward, flatForward);
            Heading = flatForward.x >= 0f ? newHeading : 360f - newHeading;
        } else {
            // Pointing straight up or down leaves the angles unchanged and stores FlatForward with
            // y = 1. ApplyTorque checks that value to skip the banked turn.
            flatForward.y = 1f;
            FlatRight = transform.right;
        }
        FlatForward = flatForward;
        // RealForceUp is perpendicular to both the AoA axis and the wings, and serves as the lift
        // and yaw axis.
        RealForceUp = Vector3.Cross(axisAoAWorld, transform.right);
    }


    /// <summary>
    /// Turns raw inputs into the roll, pitch and yaw demands used by ApplyTorque. It converts
    /// absolute angle targets into inputs, adds auto-leveling and pitch hold, sets
    /// bankedTurnAmount, and limits pitch by g-load.
    /// </summary>
    private void AdjustPitchRollYawInputs(bool rollAbsolute, int pitchAbsolute) {
        if (rollAbsolute) {
            // use rollInput as elevation too ("world absolute")
            float oldInputVal = RollInput;
            // The input eases off near the target. Example: target 0.3 rad, roll 0.1 gives a
            // difference of 0.2, rangeFactor 0.2 / 0.524 = 0.38 and exponent 2 (difference ≥ 2°),
            // so RollInput = 0.146. At a 1° difference the exponent is 1.5.
            float signDif = Mathf.Sign(oldInputVal - RollAngle);
            float rollAngleDif = signDif * (oldInputVal - RollAngle);
            float rangeFactor = Mathf.InverseLerp(0f, AbsoluteRollSlowAng, rollAngleDif);
            RollInput = signDif * Mathf.Pow(rangeFactor,
                1f + Mathf.InverseLerp(0f, AbsoluteSmallDifAng, rollAngleDif));
        }
        RollInputRaw = RollInput;
        if (pitchAbsolute >= 1) {
            float oldInputVal = PitchInput;
            float signDif = Mathf.Sign(oldInputVal - PitchAngle);
            float pitchAngleDif = signDif * (oldInputVal - PitchAngle);
            float rangeLim = (pitchAbsolute == 1) ? AbsolutePitchSlowAng : AbsoluteElevationSlowAng;
            float rangeFactor = Mathf.InverseLerp(0f, rangeLim, pitchAngleDif);
            PitchInput = signDif * Mathf.Pow(rangeFactor,
                1f + Mathf.InverseLerp(0f, AbsoluteSmallDifAng, pitchAngleDif));
            // PitchElevation keeps the requested pitch angle after PitchInput is replaced.
            PitchElevation = oldInputVal;
        }
        float rollSign = Mathf.Sign(RollAngle);
        float absRollAngle = RollAngle * rollSign;
        // With no roll input, a small bank is leveled in proportion: roll 0.1 rad gives -0.01.
        // Beyond AutoRollMaxAngle the push is fixed at 0.1745 * AutoRollLevel, or *
        // AutoRollLevelSmall while pitching.
        if (RollInput == 0f) {
            if (absRollAngle < AutoRollMaxAngle) {
                RollInput = -RollAngle * AutoRollLevel;
            } else {
                RollInput = -rollSign * AutoRollMaxAngle
                    * ((PitchInput == 0f) ? AutoRollLevel : AutoRollLevelSmall);
            }
        }
        YawInputRaw = YawInput;
        // Modes 0 and 1 keep direct yaw, and get pitch hold, banked turns and g-limiting.
        if (pitchAbsolute < 2) {
            PitchInputRaw = PitchInput;
            if (PitchInputRaw == 0f) {
                // Pitch hold acts only in fast, high-thrust, gear-up flight, and only within
                // AutoPitchMaxAngle of the attitude that makes PitchAngle =
                // -AngleOfAttackInFlight. Example: PitchAngle 0 gives a difference of 0.052 rad,
                // weight (0.087 - 0.052) / 0.087 = 0.4, so PitchInput = -0.4 * 0.1 = -0.04.
                if (!GearDown && ForwardSpeed > TakeOffSpeed
                    && ThrustAcc > 0.6f * MaxThrustAcc) {
                    float adjustAngleDif = PitchAngle + AngleOfAttackInFlight * Mathf.Deg2Rad;
                    float signDif = Mathf.Sign(adjustAngleDif);
                    float absAdjAngleDif = Mathf.Max(0f, (AutoPitchMaxAngle - signDif * adjustAngleDif) / AutoPitchMaxAngle);
                    PitchInput = -signDif * absAdjAngleDif * AutoPitchLevel
                        * Mathf.Clamp01(signDif * adjustAngleDif * Mathf.Rad2Deg);
                }
            }
            // 2.1991148 rad is 126 degrees. Past that roll, or with positive pitch input, there is
            // no banked-turn torque.
            if (PitchInputRaw <= 0f && absRollAngle < 2.1991148f) {
                bankedTurnAmount = Mathf.Sin(RollAngle);
            } else {
                bankedTurnAmount = 0f;
            }
            ApplyGLimit();
        } else {
            float resultToMaxTurn = Mathf.InverseLerp(0f, RollAngleForMaxTurn, absRollAngle);
            Vector3 desiredForward = FlatRight * resultToMaxTurn * rollSign;
            desiredForward -= Vector3.Cross(axisAoAWorld, FlatRight) * PitchInput;
            float elevDir, yawDir;
            float upResult = Vector3.Dot(desiredForward, RealForceUp);
            float rightResult = Vector3.Dot(desiredForward, transform.right);
            float upSign = Mathf.Sign(upResult);
            float rightSign = Mathf.Sign(rightResult);
            upResult *= upSign;
            if (upResult > 1E-06f) {
                rightResult *= rightSign;
                if (rightResult > 1E-06f) {
                    // Rescaling keeps the ratio of the two parts. For example, up 0.4 and right
                    // 0.2 with keepVal 0.8 become 0.8 and 0.4.
                    float keepVal = Mathf.Max(resultToMaxTurn, Mathf.Abs(PitchInput));
                    if (upResult > rightResult) {
                        rightResult *= keepVal / upResult;
                        upResult = keepVal;
                    } else {
                        upResult *= keepVal / rightResult;
                        rightResult = keepVal;
                    }
                    float yawEffForce = YawInputEffect * upResult;
                    float pitchEffForce = PitchInputEffect * rightResult;
                    // The part with the stronger effect carries the demand, and the other is
                    // scaled down by the effect ratio.
                    if (yawEffForce < pitchEffForce
                        && pitchEffForce > 1E-06f) {
                        elevDir = -upSign * (yawEffForce / pitchEffForce) * rightResult;
                        yawDir = rightSign * rightResult;
                    } else if (yawEffForce > 1E-06f) {
                        elevDir = -upSign * upResult;
                        yawDir = rightSign * (pitchEffForce / yawEffForce) * upResult;
                    } else {
                        elevDir = yawDir = 0f;
                    }
                } else {
                    elevDir = -upSign * upResult;
                    yawDir = 0f;
                }
            } else {
                elevDir = 0f;
                yawDir = rightSign * rightResult;
            }
            PitchInput = PitchInputRaw = Mathf.Clamp(elevDir, -1f, 1f);
            if (!IsGrounded) {
                // ApplyGLimit returns true only when |PitchInput| exceeds 1e-6, so elevDir is
                // nonzero there. Yaw is then scaled by the same ratio the g-limit cut from pitch.
                // On the ground yaw stays as given.
                YawInput = Mathf.Clamp(YawInput + (ApplyGLimit() ?
                    yawDir * (PitchInput / elevDir) : yawDir), -1f, 1f);
            }
            bankedTurnAmount = 0f;
        }
    }


    /// <summary>
    /// Builds a pitch reduction while the load factor is past a limit and bleeds it while inside
    /// the limit, clamped to 0.9. Positive input is checked against GLimitNegative: at G 1 the step
    /// is 0.02 * (-4 / 3) &lt; 0, so the reduction stays 0; at G -4.5 it grows by 0.01 per update.
    /// Negative input is checked against GLimitPositive: at G 7 it moves by -0.0055 per update. It
    /// returns whether pitch input was active.
    /// </summary>
    private bool ApplyGLimit() {
        if (PitchInput > 1E-06f) {
            float delta = GLimitDeltaFactor * (GLimitNegative - GFactor) / -GLimitNegative;
            gLimitPitchReduction = Mathf.Clamp(gLimitPitchReduction + delta, 0f, 0.9f);
            PitchInput -= gLimitPitchReduction;
            return true;
        }
        if (PitchInput < -1E-06f) {
            float delta = GLimitDeltaFactor * (GLimitPositive - GFactor) / GLimitPositive;
            gLimitPitchReduction = Mathf.Clamp(gLimitPitchReduction + delta, -0.9f, 0f);
            PitchInput -= gLimitPitchReduction;
            return true;
        }
        gLimitPitchReduction = 0f;
        return false;
    }


    /// <summary>
    /// Hysteresis around the target speed, driving wantedSpeedRateSign, which BrakeIntensity reads.
    /// While speeding up, braking starts once speed reaches the target plus the threshold (at most
    /// +20%). While braking, it stops once speed drops below the target minus the threshold (at
    /// most -20%). Example: SetWantedSpeed(100) gives 27.778 m/s with a 0.0056 threshold, so the
    /// band runs 27.772..27.783.
    /// </summary>
    private void AutoSpeedBrakes() {
        float speedWanted = WantedSpeed;
        if (speedWanted < 0f) {
            wantedSpeedRateSign = 0f;
            return;
        }
        float forwSpeed = Mathf.Abs(FwdAndBackSpeed);
        if (wantedSpeedRateSign >= 0f) {
            if (speedWanted == wantedSpeed) {
                speedWanted = Mathf.Min(speedWanted + wantedSpeedThreshold, speedWanted * 1.2f);
            }
            if (forwSpeed >= speedWanted) {
                wantedSpeedRateSign = -1f;
            }
        } else {
            float speedThreshold = (speedWanted != wantedSpeed) ? 0.02f : wantedSpeedThreshold;
            speedWanted = Mathf.Max(speedWanted - speedThreshold, speedWanted * 0.8f);
            if (forwSpeed < speedWanted) {
                wantedSpeedRateSign = 1f;
            }
        }
        // High throttle disengages autobrakes and resumes any SetWantedSpeed target.
        if (AutoBrakes && Throttle > 0.9f) {
            AutoBrakes = false;
            wantedSpeedRateSign = (wantedSpeed < 0f) ? 0f : 1f;
            SendWarningEventMessage(WarningsDisplay.WarnType.AutoBrakesOff);
        }
    }


    /// <summary>
    /// Sums drag multipliers (base, spoilers or brakes, gear, flaps, backward motion) and sets
    /// Rigidbody.drag from the squared speed each update. A fully destroyed aircraft keeps the drag
    /// set by IsFullyDestroyed. Example: with the gear down and no flaps or brakes, the multiplier
    /// is 1 + 3 = 4.
    /// </summary>
    private void CalculateDrag() {
        if (IsFullyDestroyed) {
            return;
        }
        float dragFactor = AdditionalDragFactor;
        if (BrakeIntensity > 0f) {
            dragFactor += BrakeIntensity * SpoilersEffect * SpoilerFactor;
        }
        if (GearDown) {
            dragFactor += (!GearDamagedShortcut ? GearAddedDragFactor : GearAddedDragFactor * 0.75f);
        }
        if (FlapsIndex > 0) {
            dragFactor += FlapsPosition * FullFlapsDragFactor;
        }
        if (FwdAndBackSpeed < 0f) {
            dragFactor += FwdAndBackSpeed * FwdAndBackSpeed * ReverseMoveDragFactor;
        }
        if (DragVersion == 0) {
            ownRigid.drag = (float)(ownRigid.velocity.sqrMagnitude * dynamicDragFactor * dragFactor);
        } else {
            ownRigid.drag = (float)(staticDragFactor + ownRigid.velocity.sqrMagnitude * dynamicDragFactor * dragFactor);
        }
        // Angular drag grows with forward speed but never drops below MinimumAngularDrag.
        ownRigid.angularDrag = Mathf.Max(MinimumAngularDrag, originalAngularDrag * ForwardSpeed);
    }


    /// <summary>
    /// Computes AngleOfAttack and AngleDeflection in degrees from the velocity, runs the automatic
    /// flap schedule, and returns a lift multiplier in 0..1. The multiplier combines speed,
    /// altitude and angle of attack, and is cut for flaps that lag the schedule and for wing
    /// health.
    /// </summary>
    private float CalculateLiftFactor() {
        float forwSpeed = ForwardSpeed;
        float angleOfAttack;
        if (forwSpeed > 0.1f) {
            Vector3 veloNormalized = VeloNorm;
            angleOfAttack = Vector3.Angle(transform.up, veloNormalized) - 90f;
            AngleDeflection = 90f - Vector3.Angle(transform.right, veloNormalized);
        } else {
            // When nearly stationary, an AoA of 180 forces zero lift below and, on the next
            // update, the most tilted forward-speed axis.
            angleOfAttack = 180f;
            AngleDeflection = 0f;
        }
        AngleOfAttack = angleOfAttack;
        // flaps position
        float result;
        // "0" = flaps off, IdxFlapsFull value = full flaps, rest = TakeOff and Landing
        int newIdx;
        if (IsGrounded) {
            // flight start
            newIdx = (forwSpeed < FullLiftSpeed
                && (forwSpeed > StallSpeed || (Throttle > 0.75f && forwSpeed > StallSpeed * 0.5f)))
                ? IdxFlapsTakeOff : 0;
        } else if (forwSpeed >= FullLiftSpeed) {
            // at full speed, always flaps off
            newIdx = 0;
        } else {
            // The halfway point between landing and stall speed separates the takeoff and landing
            // flap range from the full-flap range. With the defaults it is (66.7 + 50) / 2 = 58.3
            // m/s.
            float thrsldForTakeoffFlaps = (LandingSpeed + StallSpeed) * 0.5f;
            if (forwSpeed > thrsldForTakeoffFlaps) {
                if (ThrustNormalized < 0.5f && GearDown) {
                    newIdx = IdxFlapsLanding;
                } else if (forwSpeed >= TakeOffSpeed) {
                    float speedLerp = Mathf.InverseLerp(FullLiftSpeed, TakeOffSpeed, forwSpeed);
                    newIdx = Mathf.RoundToInt(Mathf.Lerp(1f, IdxFlapsTakeOff, speedLerp));
                } else {
                    float speedLerp = Mathf.InverseLerp(TakeOffSpeed, thrsldForTakeoffFlaps, forwSpeed);
                    newIdx = Mathf.RoundToInt(Mathf.Lerp(IdxFlapsTakeOff, IdxFlapsLanding, speedLerp));
                }
            } else {
                float speedLerp = Mathf.InverseLerp(thrsldForTakeoffFlaps, StallSpeed, forwSpeed);
                newIdx = Mathf.RoundToInt(Mathf.Lerp(IdxFlapsLanding + 1, IdxFlapsFull, speedLerp));
            }
        }
        if (AutoFlaps) {
            FlapsIndex = newIdx;
            result = 1f;
        } else {
            // Manual flaps below the scheduled index cut lift: 1 step short gives 0.5, and 2 steps
            // short give 1 - 0.5 * 2^0.4 ≈ 0.34.
            int idxDif = newIdx - flapsIndex;
            result = (idxDif <= 0) ? 1f : 1f - 0.5f * Mathf.Pow(idxDif, 0.4f);
        }
        if (angleOfAttack >= AngleOfAttackMax || wingsHealth == 0f) {
            return 0f;
        }
        // lift based on angle of attack
        float liftFactorByAngle;
        // The lift curve by angle: 0 at AngleOfAttackInFlight, 0.65 at takeoff AoA, 1 at the
        // optimum, and falling to 0.7 at the maximum, where lift is cut to 0 above.
        if (angleOfAttack < AngleOfAttackTakeOff) {
            liftFactorByAngle = Mathf.InverseLerp(AngleOfAttackInFlight, AngleOfAttackTakeOff, angleOfAttack) * 0.65f;
        } else if (angleOfAttack < AngleOfAttackOptimal) {
            liftFactorByAngle = Mathf.Lerp(0.65f, 1f, Mathf.InverseLerp(AngleOfAttackTakeOff, AngleOfAttackOptimal, angleOfAttack));
        } else {
            liftFactorByAngle = Mathf.Lerp(1f, 0.7f, Mathf.InverseLerp(AngleOfAttackOptimal, AngleOfAttackMax, angleOfAttack));
        }
        // based on air speed
        float liftFactorFwrdSpd = Mathf.InverseLerp(StallSpeed, TakeOffSpeed, forwSpeed)
            * Mathf.InverseLerp(StallSpeed, FullLiftSpeed, forwSpeed);
        // The speed part multiplies two ramps: with the defaults at 80 m/s it is 1 * 0.6 = 0.6.
        // The altitude part fades lift from 1 at MaxAltitude - 1000 to 0 at MaxAltitude.
        float globalLiftFactor = liftFactorFwrdSpd * Mathf.InverseLerp(MaxAltitude, MaxAltitude - 1000f, Altitude);
        // Below full lift the shortfall is shaped by the angle: 0.6 with liftFactorByAngle 0.65
        // gives an exponent of 2.02 and 1 - 0.4^2.02 ≈ 0.84. At full speed lift stays 1, unless
        // the AoA is past the optimum.
        if (globalLiftFactor < 1f) {
            float exp = Mathf.Lerp(0.2f, 3f, liftFactorByAngle);
            globalLiftFactor = (1f - Mathf.Pow(1f - globalLiftFactor, exp)) * result;
        } else if (angleOfAttack > AngleOfAttackOptimal) {
            globalLiftFactor = liftFactorByAngle * result;
        }
        return globalLiftFactor * wingsHealth;
    }


    /// <summary>
    /// Turns the velocity toward the nose in normal flight, or the nose toward the velocity in a
    /// stall high above ground. It returns the squared alignment factor that ApplyTorque uses to
    /// scale control authority.
    /// </summary>
    private float CalculateAerodynamicEffect(float dt, float liftFactor) {
        if (Velo > 0.1f) {
            Vector3 veloNormalized = VeloNorm;
            // The factor is 1 when flying straight along the AoA axis at or above TakeOffSpeed,
            // and falls with sideslip and low speed.
            float aerodynamicFactor = Vector3.Dot(veloNormalized, axisAoAWorld)
                * Mathf.InverseLerp(0f, TakeOffSpeed, ForwardSpeed);
            aerodynamicFactor *= aerodynamicFactor;
            float adjustSpd = AerodynamicEffect * liftFactor * dt;
            // In a high stall the aircraft noses into its velocity, faster as the fall speed nears
            // StallRecoveryFallSpeed.
            if (IsStallingHighAbove) {
                adjustSpd = Mathf.Lerp(adjustSpd, AerodynamicEffect * StallAutoRecover * dt,
                    Mathf.InverseLerp(0f, StallRecoveryFallSpeed, -ownRigid.velocity.y));
                ownRigid.rotation = Quaternion.Slerp(ownRigid.rotation,
                    Quaternion.LookRotation(ownRigid.velocity, transform.up), adjustSpd);
            } else {
                Vector3 axisDir = axisAoAWorld;
                // Upright, the velocity is pulled toward the nose's climb angle. At 90 degrees of
                // bank, up.y is 0 and the velocity keeps its own vertical part.
                axisDir.y = Mathf.Lerp(veloNormalized.y, axisDir.y, Mathf.Abs(transform.up.y));
                if (axisDir.sqrMagnitude < 0.0001f) {
                    axisDir.y = 0.02f;
                }
                // Speed magnitude is taken from Velo. Example: alignment 1, lift 1 and dt 0.02
                // give 0.0006; times 100 m/s, the velocity turns 6% toward the nose this update.
                ownRigid.velocity = Velo * Vector3.Lerp(veloNormalized,
                    axisDir.normalized, aerodynamicFactor * adjustSpd * ForwardSpeed);
            }
            return aerodynamicFactor;
        }
        return 0f;
    }


    private void CalculateLateralWind(float dt) {
        if (IsGrounded || GroundDist < 1f || WindForce == Vector3.zero) {
            LateralWind = 0f;
        } else {
            LateralWind = Vector3.Dot(WindForce, transform.right);
        }
    }


    /// <summary>
    /// Applies thrust at a point on the aircraft's lateral axis and lift through the center. With
    /// the lift step skipped, a fully destroyed aircraft gets twice gravity instead.
    /// </summary>
    private void ApplyForces(float liftFactor) {
        DebugForces = Vector3.zero;
        // thrust
        float runningEngines = 0f;
        Vector3 enginesMidPoint = Vector3.zero;
        foreach (EnginePropFan enginePropFan in Engines) {
            if (enginePropFan.RPM >= EngineIdleRPM) {
                enginesMidPoint += enginePropFan.Trans.position;
                runningEngines++;
            }
        }
        if (runningEngines > 0f) {
            // Only engines at idle or above count. Their mean sideways offset sets the thrust
            // point, so losing an engine on one wing shifts thrust sideways and yaws the aircraft.
            float midPntDist = Vector3.Dot(enginesMidPoint / runningEngines - transform.position, transform.right);
            enginesMidPoint = transform.position + midPntDist * transform.right;
            // reverserState 1 flips thrust to point backward.
            Vector3 thrustForce = ThrustAcc * axisAoAWorld * (1 - 2 * reverserState);
            ownRigid.AddForceAtPosition(thrustForce * ownRigid.mass, enginesMidPoint, ForceMode.Force);
            DebugForces += thrustForce;
        }
        // lift
        if (!IsMostlyDestroyed) {
            // Lift acceleration is Useful.Gravity times liftFactor along RealForceUp, so a factor
            // of 1 balances gravity when level. The lateral wind is added along the wings.
            Vector3 liftForce = RealForceUp * Useful.Gravity * liftFactor;
            liftForce += transform.right * LateralWind;
            ownRigid.AddForce(liftForce * ownRigid.mass, ForceMode.Force);
            DebugForces += liftForce;
            DebugUpDir = RealForceUp;
        }
        else if (IsFullyDestroyed) {
            // gravity
            ownRigid.AddForce(Physics.gravity * 2f, ForceMode.Acceleration);
        }
    }


    /// <summary>
    /// Sums pitch, roll and yaw torques from the shaped inputs plus the banked-turn torque. Alive,
    /// this is scaled by forward speed and the alignment factor, and shake is added; destroyed, it
    /// is scaled by speed alone. The result is applied as mass * MassFractionUsedForTorque.
    /// </summary>
    private void ApplyTorque(float aeroFactor) {
        float forwSpeed = ForwardSpeed;
        float maxSpeedPart = (forwSpeed < FullLiftSpeed) ? TakeOffSpeed : MaxSpeed;
        // The pitch boost peaks at FullLiftSpeed and fades to 0 at TakeOffSpeed and at MaxSpeed.
        // The multiplier reaches 1 + 0.4 = 1.4 with the defaults.
        float pitchBoostLerp = Mathf.InverseLerp(maxSpeedPart, FullLiftSpeed, forwSpeed);
        Vector3 torque = Vector3.zero;
        torque += PitchInput * PitchInputEffect * (1f + AdjustSlowPitchEffect * pitchBoostLerp
            * pitchBoostLerp) * transform.right;
        torque += -RollInput * RollInputEffect * axisAoAWorld;
        torque += YawInput * YawInputEffect * RealForceUp;
        if (bankedTurnAmount != 0f) {
            if (FlatForward.y < 1f) {
                Vector3 turnAxis = Vector3.Lerp(Vector3.Cross(axisAoAWorld, FlatRight),
                    transform.up, BankedTurnOwnUpAxisLerp);
                torque += bankedTurnAmount * BankedTurnEffect * turnAxis.normalized;
            }
        }
        if (!IsMostlyDestroyed) {
            Vector3 shakeTorque = Vector3.zero;
            // Shake comes from overspeed (VibrationFactor), or takes 0.5 when fast and low over
            // the ground.
            float shakeIntenseness = Mathf.Max(VibrationFactor,
                (forwSpeed > GroundShakeSpeed && GroundDist < GroundShakeDist) ? 0.5f : 0f);
            if (shakeIntenseness > 0f) {
                shakeTorque = shakeIntenseness * transform.forward * Mathf.Sin(vibration) * AmplitudeVibration;
                // At or past CriticalSpeed, VibrationFactor is 1. Each update then also adds a
                // fixed pitching torque and reports Tail damage to Damageable.
                if (shakeIntenseness >= 1f) {
                    float upSign = Mathf.Sign(transform.up.y);
                    shakeTorque += upSign * AmplitudeVibration * transform.right;
                    if (damageable != null) {
                        damageable.ApplyDamage(Damageable.DamageType.Tail,
                            Damageable.DamageMsgParam.______, false);
                    }
                }
            }
            // With no forward speed or alignment the controls have no effect, but shake still
            // applies.
            torque = torque * forwSpeed * aeroFactor + shakeTorque;
        } else {
            torque *= Velo;
        }
        ownRigid.AddTorque(torque * ownRigid.mass * MassFractionUsedForTorque);
        DebugTorque = torque;
    }



    /// <summary>
    /// Altitude is the height above Useful.UseOriginY minus GroundClearance. The downward ray
    /// reaches 10 beyond that, against terrain, water, runway and structures only. On a miss,
    /// GroundDist equals Altitude, and the returned point lies on the origin plane below the
    /// aircraft.
    /// </summary>
    public Vector3 CalculateAltitudeAndGroundDist() {
        Altitude = transform.position.y - Useful.UseOriginY - GroundClearance;
        Ray ray = new Ray(transform.position, -Vector3.up);
        if (Physics.Raycast(ray, out var hitInfo, Altitude + 10f, layerMaskNoAircraft)) {
            GroundDist = hitInfo.distance - GroundClearance;
            return hitInfo.point;
        }
        GroundDist = Altitude;
        return transform.position - Vector3.up * (Altitude + GroundClearance);
    }


    /// <summary>
    /// Enables or disables each wheel collider whose NoseGear slot is still 0, so failed wheels
    /// keep their state. It then restores the body's velocities, reapplies the rigidbody settings,
    /// and holds minimums callouts for 0.6 s.
    /// </summary>
    private void Gear(float down) {
        GearDown = down > 0f;
        if (wheelColliders != null) {
            Vector3 velocity = ownRigid.velocity;
            Vector3 angularVelocity = ownRigid.angularVelocity;
            for (int i = wheelColliders.Length - 1; i >= 0; i--) {
                if (GetMalfunction(Damageable.DamageType.NoseGear, i) == 0f) {
                    wheelColliders[i].enabled = GearDown;
                }
            }
            ownRigid.velocity = velocity;
            ownRigid.angularVelocity = angularVelocity;
            ResetRigidbodyParams();
        }
        timerMinimumCalls = 0.6f;
    }


    /// <summary>
    /// Hides the gear objects after a retraction (positive clip speed), and only if the first is
    /// still active. ToggleLandingGear reactivates them before extending.
    /// </summary>
    private void GearRetractionComplete() {
        AnimationState aniState = gearAnimation[GearAnimClipName];
        if (aniState.speed > 0f && GearParentObjects.Length > 0
            && GearParentObjects[0].activeSelf) {
            foreach (GameObject gearObject in GearParentObjects) {
                gearObject.SetActive(false);
            }
        }
    }


    /// <summary>
    /// Drives the wheel colliders (brakes, motor torque, steering, friction) and the visual wheel
    /// models (spin, suspension, steering, smoke), and sets IsGrounded from the wheels touching
    /// ground. With the gear up, no wheel is counted, so IsGrounded is false.
    /// </summary>
    private void UpdateLandingGear(float dt, Vector3 gndProjPoint) {
        // During a flight start, the gear clip jumps forward to 80% of its length and the gear is
        // raised, every update until setInFlightSpeed is cleared.
        if (setInFlightSpeed > 0f && gearAnimation != null) {
            AnimationState aniState = gearAnimation[GearAnimClipName];
            aniState.speed = 1f;
            aniState.time = aniState.length * 0.8f;
            gearAnimation.Play(GearAnimClipName);
            Gear(0f);
        }
        int wheelsHittingCount = 0;
        if (GearDown) {
            float steerAngle = 0f;
            float wheelCenterTurnSpeed = 0f;
            float wheelLeftTurnSpeed = 0f;
            float wheelRightTurnSpeed = 0f;
            float wheelCenterSuspCompression = 0f;
            float wheelLeftSuspCompression = 0f;
            float wheelRightSuspCompression = 0f;
            float wheelsSuspCompHandlingL = 0f;
            float wheelsSuspCompHandlingR = 0f;
            Vector3 position = transform.position;
            Vector3 forward = transform.forward;
            float forwardSpeed = Mathf.Abs(FwdAndBackSpeed);
            float distToHit = Vector3.Dot(gndProjPoint - position, forward);
            float intensityBrake = BrakeIntensity;
            float wheelSideTraction;
            // Braking adds grip near standstill: the forward stiffness is 1 + clamp01(3 - speed) *
            // 3, e.g. 4 at 1 m/s and 2.5 at 2.5 m/s. The product with the brake curve sets
            // intensityBrake, whose sign picks motor or brake torque below.
            if (intensityBrake > 0f || ParkingBrakes > 0) {
                wheelSideTraction = 1f + Mathf.Clamp01(3f - forwardSpeed) * 3f;
                // Below 0.2 m/s the brakes hold at full strength; with no brake, 0.2 is a small
                // rolling motor torque.
                if (forwardSpeed < 0.2f) {
                    intensityBrake = 1f;
                }
                intensityBrake *= -Useful.GetOutputFromGraph(forwardSpeed,
                    GearSpeedBrakesEffect) * wheelSideTraction;
            } else {
                // With no brakes, a small motor torque of 0.2 and a forward stiffness of 0.01 let
                // the wheels roll freely.
                intensityBrake = 0.2f;
                wheelSideTraction = 0.01f;
            }
            bool evaluateHit = false;
            if (damageable != null) {
                evaluateWheelsHitsTimer -= dt;
                if (evaluateWheelsHitsTimer <= 0f) {
                    evaluateHit = true;
                    evaluateWheelsHitsTimer = 0.2f;
                }
            }
            for (int i = wheelColliders.Length - 1; i >= 0; i--) {
                WheelCollider wheelCollider = wheelColliders[i];
                // Failed wheels are skipped entirely.
                if (GetMalfunction(Damageable.DamageType.NoseGear, i) < 0f) {
                    continue;
                }
                float suspComp = 0f;
                WheelFrictionCurve frictionCurve = wheelCollider.forwardFriction;
                if (wheelCollider.GetGroundHit(out var wheelHit)) {
                    wheelsHittingCount++;
                    if (intensityBrake > 0f) {
                        wheelCollider.motorTorque = intensityBrake;
                        wheelCollider.brakeTorque = 0f;
                        frictionCurve.stiffness = wheelSideTraction;
                    } else {
                        wheelCollider.motorTorque = 0f;
                        wheelCollider.brakeTorque = -intensityBrake;
                        frictionCurve.stiffness = 1f;
                    }
                    suspComp = ComputeSuspensionCompression(wheelHit.point, wheelCollider);
                } else {
                    wheelCollider.motorTorque = 0f;
                    wheelCollider.brakeTorque = 0f;
                    frictionCurve.stiffness = 1f;
                }
                wheelCollider.forwardFriction = frictionCurve;
                float wheelTurnSpeed;
                // A loaded wheel spins at ground speed in degrees per radian, divided by the model
                // radius later. An unloaded wheel eases toward that value as its collider spins
                // down.
                if (suspComp > 0f) {
                    wheelTurnSpeed = FwdAndBackSpeed * Mathf.Rad2Deg;
                } else {
                    wheelTurnSpeed = wheelCollider.radius * wheelCollider.rpm * 6f;
                    if (wheelTurnSpeed > 0f) {
                        wheelTurnSpeed = Mathf.Lerp(0f, FwdAndBackSpeed * Mathf.Rad2Deg, wheelTurnSpeed);
                    }
                }
                // Slot 0 steers. With LimitSteerAngleWithSpeed, the cap is 90 - atan2(v² / 3,
                // WheelBase) degrees: at 10 m/s with WheelBase 15 that is about 24 degrees; at
                // rest it is MaxSteerAngle. The angle then moves at ChangeSteerAngleRate degrees
                // per second.
                if (i == 0) {
                    steerAngle = wheelCollider.steerAngle;
                    float wheelSteerAngle;
                    if (LimitSteerAngleWithSpeed) {
                        wheelSteerAngle = YawInput * Mathf.Min(MaxSteerAngle,
                            90f - Mathf.Rad2Deg * Mathf.Atan2(forwardSpeed * forwardSpeed
                                * CentrifugalAccLimitInv, WheelBase));
                    } else {
                        wheelSteerAngle = YawInput * MaxSteerAngle;
                    }
                    if (wheelSteerAngle > steerAngle) {
                        steerAngle = Mathf.Min(steerAngle + ChangeSteerAngleRate * dt, wheelSteerAngle);
                    } else if (wheelSteerAngle < steerAngle) {
                        steerAngle = Mathf.Max(wheelSteerAngle, steerAngle - ChangeSteerAngleRate * dt);
                    }
                    wheelCollider.steerAngle = steerAngle;
                    wheelCenterTurnSpeed = wheelTurnSpeed;
                    wheelCenterSuspCompression = suspComp;
                    frictionCurve = wheelCollider.sidewaysFriction;
                    // Example: SideStiffnessSteerWheel.z 0.1 at 5 m/s gives stiffness halfway
                    // between x and y.
                    frictionCurve.stiffness = Mathf.Lerp(SideStiffnessSteerWheel.x, SideStiffnessSteerWheel.y,
                        forwardSpeed * SideStiffnessSteerWheel.z);
                    wheelCollider.sidewaysFriction = frictionCurve;
                } else if (i == 1) {
                    wheelLeftTurnSpeed = wheelTurnSpeed;
                    wheelLeftSuspCompression = suspComp;
                } else {
                    wheelRightTurnSpeed = wheelTurnSpeed;
                    wheelRightSuspCompression = suspComp;
                }
                // Wheel contacts are reported to Damageable at most every 0.2 s, and only for
                // compressed wheels.
                if (evaluateHit && suspComp != 0f) {
                    damageable.EvaluateCollision(wheelCollider, wheelHit.collider);
                }
            }
            // When within about 45 degrees of upright, the handling compression is the neutral
            // compression at the ground point plus the left-right difference, floored at 0, which
            // tilts the visual gear with the roll.
            if (transform.up.y > 0.707f) {
                float neutralComp = ComputeSuspensionCompression(gndProjPoint, wheelColliders[1]);
                wheelsSuspCompHandlingL = Mathf.Max(0f, neutralComp + (wheelLeftSuspCompression - wheelRightSuspCompression));
                wheelsSuspCompHandlingR = Mathf.Max(0f, neutralComp + (wheelRightSuspCompression - wheelLeftSuspCompression));
            } else {
                wheelsSuspCompHandlingL = wheelLeftSuspCompression;
                wheelsSuspCompHandlingR = wheelRightSuspCompression;
            }
            // Each model follows its collider slot: Steer follows slot 0 and also turns to the
            // steer angle. Left and Right follow slots 1 and 2, and Center averages them. The
            // wheel spin is divided by the model's Radius.
            foreach (GearWheelsModels gwModels in WheelsModels) {
                Transform gwTrans = gwModels.Trans[0].parent;
                float wheelTurnSpeed = 1f / gwModels.Radius;
                float suspComp;
                float combinedSuspComp;
                if (gwModels.LongitudinalPos == GearWheelsModels.Longitudinal.Steer) {
                    wheelTurnSpeed *= wheelCenterTurnSpeed;
                    suspComp = wheelCenterSuspCompression;
                    combinedSuspComp = 0f;
                    Useful.ChangeTransformLocalEulers(gwTrans, Useful.ElemName.Y, steerAngle);
                } else if (gwModels.TransversalPos == GearWheelsModels.Transversal.Left) {
                    wheelTurnSpeed *= wheelLeftTurnSpeed;
                    suspComp = wheelLeftSuspCompression;
                    combinedSuspComp = wheelsSuspCompHandlingL;
                } else if (gwModels.TransversalPos == GearWheelsModels.Transversal.Right) {
                    wheelTurnSpeed *= wheelRightTurnSpeed;
                    suspComp = wheelRightSuspCompression;
                    combinedSuspComp = wheelsSuspCompHandlingR;
                } else {
                    wheelTurnSpeed *= .5f * (wheelLeftTurnSpeed + wheelRightTurnSpeed);
                    suspComp = .5f * (wheelLeftSuspCompression + wheelRightSuspCompression);
                    combinedSuspComp = .5f * (wheelsSuspCompHandlingL + wheelsSuspCompHandlingR);
                }
                if (gwModels.SuspensionType == GearWheelsModels.Suspension.Axial) {
                    Useful.ChangeTransformLocalPos(gwTrans, Useful.ElemName.Y,
                        gwModels.InitialSuspensionPos + suspComp);
                } else {
                    float diameter = Mathf.Abs(gwModels.Trans[0].localPosition.y);
                    // For swing bogies, compression is interpolated along the length: it is
                    // combinedSuspComp at the ground point and reaches the slot's compression at
                    // backWheelCollidersLocalZ. Each distinct parent is tilted once by its own
                    // compression, capped at the suspension distance. Unloaded parents ease 10%
                    // per update back to rest.
                    float suspCoef = (suspComp - combinedSuspComp) / (backWheelCollidersLocalZ - distToHit);
                    float radToDeg = Mathf.Rad2Deg / diameter;
                    gwTrans = null;
                    for (int j = 0; j < gwModels.Trans.Length; j++) {
                        Transform modelTrans = gwModels.Trans[j].parent;
                        if (modelTrans == gwTrans) {
                            continue;
                        }
                        gwTrans = modelTrans;
                        float distHit = Vector3.Dot(gwTrans.position - position, forward) - diameter * .5f;
                        suspComp = combinedSuspComp + (distHit - distToHit) * suspCoef;
                        if (suspComp > 0f) {
                            gwTrans.localEulerAngles = new Vector3(gwModels.InitialSuspensionPos
                                + Mathf.Min(suspComp, backWheelCollidersSuspDist) * radToDeg, 0f, 0f);
                        } else {
                            gwTrans.localEulerAngles = new Vector3(Mathf.Lerp(Useful.ClampAngle180(
                            gwTrans.localEulerAngles.x), gwModels.InitialSuspensionPos, .1f), 0f, 0f);
                        }
                    }
                }
                foreach (Transform wheelTrans in gwModels.Trans) {
                    wheelTrans.Rotate(wheelTurnSpeed * dt, 0f, 0f);
                }
                // Smoke starts on touchdown, when the spin jumps from at most 1 to above 90
                // degrees per second.
                if (gwModels.CrtAngVelocity <= 1f && wheelTurnSpeed > 90f && gwModels.TiresSmoke != null
                    && !gwModels.TiresSmoke.isPlaying) {
                    gwModels.TiresSmoke.Play();
                    if (!string.IsNullOrEmpty(TireSkidCallbackFunction)) {
                        base.SendMessage(TireSkidCallbackFunction, gwTrans.gameObject,
                            SendMessageOptions.DontRequireReceiver);
                    }
                }
                gwModels.CrtAngVelocity = wheelTurnSpeed;
            }
        }
        IsGrounded = (wheelsHittingCount > 0);
        if (!string.IsNullOrEmpty(GroundRollCallbackFunction)) {
            base.SendMessage(GroundRollCallbackFunction, wheelsHittingCount,
                SendMessageOptions.DontRequireReceiver);
        }
    }


    /// <summary>
    /// Compression is the suspension distance minus the gap from the wheel center to the hit point
    /// along the wheel's down axis, less the radius. Example: distance 0.5, radius 0.6 and a hit
    /// 0.9 below give 0.5 - 0.3 = 0.2.
    /// </summary>
    private float ComputeSuspensionCompression(Vector3 pointHit, WheelCollider wheelCollider) {
        return wheelCollider.suspensionDistance - (Vector3.Dot(pointHit - wheelCollider.transform.position,
            -wheelCollider.transform.up) - wheelCollider.radius);
    }


    private void UpdateControlSurfaces(float dt) {
        float brakes = BrakeIntensity * SpoilerFactor;
        // Rudder deflection is half the yaw input at MaxSpeed, growing to the full input at
        // TakeOffSpeed and below.
        float yawOffsetApplied = YawInput * 0.5f * (1f + Mathf.InverseLerp(MaxSpeed, TakeOffSpeed, ForwardSpeed));
        foreach (ControlSurface controlSurface in ControlSurfaces) {
            switch (controlSurface.Surface) {
                case ControlSurface.TypeSurf.Aileron:
                    controlSurface.Rotate(dt, RollInput);
                    break;
                case ControlSurface.TypeSurf.Flaps:
                    controlSurface.Rotate(dt, FlapsPosition);
                    break;
                case ControlSurface.TypeSurf.Rudder:
                    controlSurface.Rotate(dt, yawOffsetApplied);
                    break;
                case ControlSurface.TypeSurf.Elevator:
                    controlSurface.Rotate(dt, PitchInput);
                    break;
                case ControlSurface.TypeSurf.Spoiler:
                    controlSurface.Rotate(dt, brakes);
                    break;
                case ControlSurface.TypeSurf.Reverser:
                    controlSurface.Rotate(dt * 0.5f, reverserState);
                    break;
            }
        }
    }


    private void UpdatePropFans(float dt) {
        // find RPM and blades angle
        float maxRevsPerSec = Reversers ? engineReverserRPM :
            Mathf.Lerp(EngineIdleRPM, EngineFullRPM, Throttle);
        // Blades take forward or reverse pitch only while thrust is above 0.05, and only on
        // engines above idle.
        float thrustOn = ThrustAcc > 0.05f ? 1f : 0f;
        float bladeAngle = Mathf.Lerp(0f, Reversers ? BladeAngleReverse : BladeAngleForward, thrustOn);
        // iterate them all
        foreach (EnginePropFan engineProp in Engines) {
            // A negative RPM targets 0, so a shutdown coasts to a stop; a positive RPM targets the
            // throttle or reverser RPM. The step grows with |RPM| / idle plus a small floor. With
            // idle 600, full 1200 and rate 0.5, an engine at 0.1 gains about 0.7 RPM per second,
            // and near idle about 600. The fan turns RPM * 6 degrees per second.
            Vector3 turningDir = (engineProp.SpinDir == EnginePropFan.Spin.CCW) ? Vector3.forward : Vector3.back;
            float bladeAng, finalMaxRevsPerSec, absRevsPerSec, revsPerSec = engineProp.RPM;
            if (revsPerSec > 0f) {
                finalMaxRevsPerSec = maxRevsPerSec;
                bladeAng = (revsPerSec > EngineIdleRPM) ? bladeAngle : 0f;
                absRevsPerSec = revsPerSec;
            } else {
                finalMaxRevsPerSec = 0f;
                bladeAng = 0f;
                absRevsPerSec = -revsPerSec;
            }
            revsPerSec = Mathf.MoveTowards(revsPerSec, finalMaxRevsPerSec, (Mathf.InverseLerp(0f, EngineIdleRPM, absRevsPerSec) + 0.001f)
                * ThrottleChangeRate * EngineFullRPM * dt);
            engineProp.Trans.Rotate(turningDir, Mathf.Abs(revsPerSec * 6f * dt));
            engineProp.RPM = revsPerSec;
            if (absRevsPerSec > EnginePropFan.InertiaRPM) {
                engineProp.ChangeBladesAngle(bladeAng);
            }
        }
    }


    /// <summary>
    /// Load factor along the aircraft's up axis: 1 when level and unaccelerated, -1 inverted. Each
    /// Useful.Gravity of upward acceleration adds 1.
    /// </summary>
    private void CalculateGFactor(float dt) {
        Vector3 upVec = transform.up;
        GFactor = Vector3.Dot(Acceleration, upVec) / Useful.Gravity - Vector3.Dot(Vector3.down, upVec);
    }


    /// <summary>
    /// Raises cockpit warnings, and only when this instance is
    /// Useful.UseCrtControllable.PhysSystem. Stall, sink-rate and bank warnings are checked every
    /// update. Collision probes and gear and flaps overspeed are checked every 0.8 s, and altitude
    /// callouts while descending with the gear down.
    /// </summary>
    private void CheckForEmergencies(float dt) {
        if (!IsMostlyDestroyed) {
            if (Useful.UseCrtControllable.PhysSystem != this) {
                return;
            }
            if (IsStallingHighAbove) {
                SendWarningEventMessage(WarningsDisplay.WarnType.Stall);
            } else if (PitchAngle >= WarnSinkRateAngle) {
                SendWarningEventMessage(WarningsDisplay.WarnType.SinkRate);
            } else if (Mathf.Abs(RollAngle) >= WarnBankAngle) {
                SendWarningEventMessage(WarningsDisplay.WarnType.BankAngle);
            }
            checkForEmergenciesTimer -= dt;
            if (checkForEmergenciesTimer <= 0f) {
                checkForEmergenciesTimer = CheckForEmergencyRepeatTime;
                if (Velo > 0.1f) {
                    float warnTime = Useful.CollisionWarnTime;
                    // The probe reaches at least 1600 but warns only within 1.2 * warnTime * Velo.
                    // For example, with a 10 s warn time at 100 m/s it warns within 1200.
                    float warnDist = 1.2f * warnTime * Velo;
                    float dist = Mathf.Max(warnDist, CheckStandardDistance);
                    Vector4 crtLocatorSurf = LocatorsCheckImpacts[crtLocatorCheckImpact];
                    Vector3 locatorPos = transform.TransformPoint(
                        new Vector3(crtLocatorSurf.x, crtLocatorSurf.y, crtLocatorSurf.z));
                    Ray ray = new Ray(locatorPos, ownRigid.velocity);
                    if (Physics.SphereCast(ray, crtLocatorSurf.w, out var hitInfo, dist, layerMaskFull)) {
                        dist = hitInfo.distance;
                        if (dist <= warnDist && GroundDist > 3f) {
                            float remainedTime = dist / Velo;
                            // The warning depends on the layer hit: terrain gives
                            // pull-up-and-aside when under 40% of the warn time, water gives
                            // pull-up, and other aircraft are skipped when moving the same way.
                            // Gear-down approaches silence the terrain and structure warnings
                            // unless high and fast.
                            if (remainedTime <= warnTime) {
                                int hitLayer = hitInfo.transform.gameObject.layer;
                                if (hitLayer == Useful.TerrainsLayer) {
                                    if (!GearDown || (GroundDist > 10f && Velo > FullLiftSpeed)) {
                                        SendWarningEventMessage((remainedTime < 0.4f * warnTime)
                                            ? WarningsDisplay.WarnType.PullUpAndAside : WarningsDisplay.WarnType.AvoidTerrain);
                                    }
                                } else if (hitLayer == Useful.StructuresLayer) {
                                    if (!GearDown || (GroundDist > 20f && Velo > GearUpWarningSpeed)) {
                                        SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
                                    }
                                } else if (hitLayer == Useful.AircraftLayer) {
                                    bool warnNotConnected = true;
                                    if (hitInfo.rigidbody != null) {
                                        float dotVal = Vector3.Dot(VeloNorm, hitInfo.rigidbody.velocity);
                                        if (dotVal > 1E-06f) {
                                            warnNotConnected = false;
                                        }
                                    }
                                    if (warnNotConnected) {
                                        SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
                                    }
                                } else if (hitLayer == Useful.WaterLayer) {
                                    SendWarningEventMessage(WarningsDisplay.WarnType.PullUp);
                                } else {
                                    SendWarningEventMessage(WarningsDisplay.WarnType.Warning);
                                }
                                // After a warning, the next probe comes sooner: 0.8 * 0.3 = 0.24
                                // s.
                                checkForEmergenciesTimer *= 0.3f;
                            }
                        }
                    }
                    // One locator is probed per check, in turn, wrapping at the end of the array.
                    crtLocatorCheckImpact = (crtLocatorCheckImpact + 1) % LocatorsCheckImpacts.Length;
                    LastCheckedDist = dist;
                    if (GroundDist > 3f) {
                        if (GearDown && ForwardSpeed > GearUpWarningSpeed
                            && !GearDamagedShortcut) {
                            SendWarningEventMessage(WarningsDisplay.WarnType.GearSpeedExceeded);
                        }
                        if (flapsIndex > 0 && ForwardSpeed > FlapsWarningSpeed
                            && !FlapsDamagedShortcut) {
                            SendWarningEventMessage(WarningsDisplay.WarnType.FlapsSpeedExceeded);
                        }
                    }
                }
                if (VibrationFactor > 0f) {
                    SendWarningEventMessage(WarningsDisplay.WarnType.SpeedCritical);
                }
            }
            // Callouts need the gear down, a descent, less than 30 degrees of bank and working
            // gear. Example: at 95 ft the scan covers indices 5..10 and stops at 100 ft (index 5).
            // The first time that band is seen only prevMinimum is set; the call of Minimums10 + 5
            // comes on a later update, once the cooldown has run out.
            if (GearDown && GroundDist > 1f) {
                if (ownRigid.velocity.y < 0f && Mathf.Abs(RollAngle * Mathf.Rad2Deg) < 30f
                    && !GearDamagedShortcut) {
                    float height = GroundDist * 3.28084f; // convert from meters to feet
                    if (height <= Minimums[10]) {
                        int idxStart = (height <= Minimums[4]) ? 5 : 10;
                        for (int i = idxStart - 5; i <= idxStart; i++) {
                            if (height <= Minimums[i]) {
                                if (lastMinimumCall != i && prevMinimum >= i
                                    && timerMinimumCalls <= 0f) {
                                    SendWarningEventMessage(WarningsDisplay.WarnType.Minimums10 + i);
                                    timerMinimumCalls = TimeMinimumCalls;
                                    lastMinimumCall = i;
                                }
                                prevMinimum = i;
                                break;
                            }
                        }
                    }
                }
                if (timerMinimumCalls > 0f) {
                    timerMinimumCalls -= dt;
                }
            }
        }
    }


    /// <summary>
    /// Pins the center of mass to the origin and sets a mass-scaled inertia aligned with the AoA
    /// axis. Gear and wing-tip damage reapply it.
    /// </summary>
    public override void ResetRigidbodyParams() {
        ownRigid.centerOfMass = Vector3.zero;
        ownRigid.inertiaTensorRotation = Quaternion.LookRotation(axisAoALocal);
        ownRigid.inertiaTensor = InertiaTensor * ownRigid.mass;
        for (int i = wheelColliders.Length - 1; i >= 0; i--) {
            wheelColliders[i].wheelDampingRate = WheelsDampRotation;
        }
    }


    public void SetZeroThrottleInput(bool setThrottleAlso = false) {
        ThrottleInput = 0f;
        if (setThrottleAlso) {
            Throttle = 0f;
        }
    }


    /// <summary>
    /// Requests a flight start: Start or the next Move uses setInFlightSpeed to set the velocity
    /// and retract the gear. A negative throttle is derived from the speed. The rotation is pitched
    /// by AngleOfAttackInFlight so the AoA axis points where the nose pointed.
    /// </summary>
    public float SetInFlight(float speedKmph, float throttle = -1) {
        IsGrounded = false;
        setInFlightSpeed = speedKmph * Useful.KmhToMs;
        if (throttle < 0f) {
            throttle = ComputeThrottleForSpeed(setInFlightSpeed);
        }
        Throttle = ThrottleInput = throttle;
        transform.rotation = Quaternion.LookRotation(transform.TransformDirection(
            Vector3.Reflect(axisAoALocal, Vector3.up)), transform.up);
        return throttle;
    }


    public float SetInFlight(Vector3 pos, Vector3 euler, float speedKmph) {
        transform.position = pos;
        transform.eulerAngles = euler;
        return SetInFlight(speedKmph);
    }


    /// <summary>
    /// Unlike SetInFlight, sets the velocity at once, along forward rather than the AoA axis, and
    /// may run before Awake has set ownRigid.
    /// </summary>
    public float SetInFlightNow(Vector3 pos, Vector3 forward, float speedKmph) {
        float ret = SetInFlight(speedKmph);
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        if (ownRigid == null) {
            ownRigid = GetComponent<Rigidbody>();
        }
        ownRigid.velocity = forward * setInFlightSpeed;
        return ret;
    }


    /// <summary>
    /// Throttle that balances drag at a speed in m/s. Before ExplicitInit, MaxSpeed is still in
    /// km/h, so coef 3.6 compensates. Version 0 gives (v / MaxSpeed)³, e.g. 0.125 at half speed.
    /// Version 1 at half speed with a static drag of 0.01 gives (4.5 * 0.125 + 0.01 * 108.3 * 0.75)
    /// / 4.5 ≈ 0.31.
    /// </summary>
    public float ComputeThrottleForSpeed(float speedMps) {
        float coef = initialized ? 1f : 3.6f;
        if (DragVersion == 0) {
            return Mathf.Clamp01(Mathf.Pow(coef * speedMps / MaxSpeed, 3f));
        }
        double lerpSpd = Math.Min(1, coef * speedMps / MaxSpeed);
        if (!initialized) {
            staticDragFactor = GetComponent<Rigidbody>().drag;
        }
        float dragFactor = (float)(MaxThrustAcc * Math.Pow(lerpSpd, 3)
            + staticDragFactor * speedMps * (1 - Math.Pow(lerpSpd, 2)));
        return Mathf.Clamp01(dragFactor / MaxThrustAcc);
    }


    /// <summary>
    /// A negative speed disables the target. The threshold is converted with the same unit flag,
    /// and a new target starts in the speeding-up phase.
    /// </summary>
    public void SetWantedSpeed(float wantedSpeed, float speedThreshold = 0.02f, bool kmph = true) {
        this.wantedSpeed = kmph ? wantedSpeed * Useful.KmhToMs : wantedSpeed;
        wantedSpeedThreshold = kmph ? speedThreshold * Useful.KmhToMs : speedThreshold;
        wantedSpeedRateSign = (wantedSpeed < 0f) ? 0f : 1f;
    }


    /// <summary>
    /// Fraction of engines at or above idle, e.g. 3 of 4 gives 0.75. With indicateShutdown, it
    /// returns -1 when no engine is running and none is starting.
    /// </summary>
    public float GetEnginesActiveRatio(bool indicateShutdown = false) {
        float result = 0f;
        bool allShutDown = true;
        foreach (EnginePropFan enginePropFan in Engines) {
            if (enginePropFan.RPM >= EngineIdleRPM) {
                result += 1f;
            } else if (enginePropFan.RPM > 0f) {
                allShutDown = false;
            }
        }
        if (indicateShutdown && result == 0f && allShutDown) return -1f;
        return result / Engines.Length;
    }


    /// <summary>
    /// Highest RPM as a multiple of idle, at least 0, so an engine at half idle gives 0.5.
    /// </summary>
    public float GetEnginesIdleRPMFraction() {
        float result = 0;
        foreach (EnginePropFan enginePropFan in Engines) {
            float rpmFraction = enginePropFan.RPM * engineIdleRPMInv;
            if (result < rpmFraction) result = rpmFraction;
        }
        return result;
    }
    

    /// <summary>
    /// Refused while the engine's slot is failed, or while it is starting or shutting down.
    /// Otherwise a stopped engine starts at 0.1, and any other RPM is negated, so a running engine
    /// spins down and a small negative one restarts. Returns whether the state changed.
    /// </summary>
    public bool ToggleEngineState(int idxEngine) {
        EnginePropFan engPropFan = Engines[idxEngine];
        if (GetMalfunction(Damageable.DamageType.Engine1, idxEngine) < 0f) {
            SendWarningEventMessage(WarningsDisplay.WarnType.EngineDefective);
        } else if (engPropFan.IsStarting(EngineIdleRPM)) {
            SendWarningEventMessage(WarningsDisplay.WarnType.EngineStarting);
        } else if (engPropFan.IsShuttingDown) {
            SendWarningEventMessage(WarningsDisplay.WarnType.EngineShuttingDown);
        } else {
            engPropFan.RPM = (engPropFan.RPM == 0f) ? 0.1f : -engPropFan.RPM;
            return true;
        }
        return false;
    }


    /// <summary>
    /// Blocked if either wing has failed. Engaging is refused above 0.9 throttle, and starts in the
    /// speeding-up phase, so braking begins once speed exceeds the target.
    /// </summary>
    public bool ToggleAutoBrakes() {
        if (GetMalfunction(Damageable.DamageType.LeftWing, 0) < 0f
            || GetMalfunction(Damageable.DamageType.RightWing, 0) < 0f) {
            SendWarningEventMessage(WarningsDisplay.WarnType.SpoilersInoperable);
            return false;
        }
        bool autoBrakes = !AutoBrakes;
        if (autoBrakes) {
            if (Throttle > 0.9f) {
                SendWarningEventMessage(WarningsDisplay.WarnType.AutoBrakesThrottleDown);
                return false;
            }
            wantedSpeedRateSign = 1f;
        } else {
            wantedSpeedRateSign = (wantedSpeed < 0f) ? 0 : 1f;
        }
        AutoBrakes = autoBrakes;
        return true;
    }


    /// <summary>
    /// Refused without an animation, with damaged gear, on the ground (GroundDist ≤ 1 and not in
    /// water), or while the clip plays. Raising plays the clip forward from 0. Lowering is allowed
    /// only below GearDownLimitSpeed; it reactivates the gear objects and plays backward from the
    /// end. GearEventReceivers are then notified with a null payload.
    /// </summary>
    public bool ToggleLandingGear() {
        if (gearAnimation == null) {
            return false;
        }
        if (GearDamagedShortcut) {
            SendWarningEventMessage(WarningsDisplay.WarnType.GearInoperable);
            return false;
        }
        if (GroundDist <= 1f && !InWater) {
            SendWarningEventMessage(WarningsDisplay.WarnType.GearOnGround);
            return false;
        }
        AnimationState gearAnimState = gearAnimation[GearAnimClipName];
        if (gearAnimation.IsPlaying(GearAnimClipName)) {
            SendWarningEventMessage(gearAnimState.speed > 0f
                ? WarningsDisplay.WarnType.GearRetracting : WarningsDisplay.WarnType.GearIsMoving);
            return false;
        }
        if (GearDown) {
            gearAnimState.speed = 1f;
            gearAnimState.time = 0f;
        } else if (ForwardSpeed < GearDownLimitSpeed) {
            foreach (GameObject gearObject in GearParentObjects) {
                gearObject.SetActive(true);
            }
            gearAnimState.speed = -1f;
            gearAnimState.time = gearAnimState.length;
        } else {
            SendWarningEventMessage(WarningsDisplay.WarnType.GearSlowDown);
            return false;
        }
        gearAnimation.Play(GearAnimClipName);
        foreach (Useful.EventReceivers eventReceiver in GearEventReceivers) {
            eventReceiver.SendMessage(null, base.gameObject);
        }
        return true;
    }


    /// <summary>
    /// Engaging needs the aircraft grounded, or gear down below 2, or a negative GroundDist.
    /// Disengaging is always allowed, but both are blocked once AllEngines has failed.
    /// </summary>
    public bool ToggleReverserState() {
        if (GetMalfunction(Damageable.DamageType.AllEngines, 0) < 0f) {
            SendWarningEventMessage(WarningsDisplay.WarnType.ReverserInoperable);
            return false;
        }
        if (reverserState == 0) {
            if (IsGrounded || (GearDown && GroundDist < 2f || GroundDist < 0f)) {
                reverserState = 1;
            } else {
                SendWarningEventMessage(WarningsDisplay.WarnType.NoReverser);
                return false;
            }
        } else {
            reverserState = 0;
        }
        return true;
    }


    /// <summary>
    /// Raising first switches auto flaps to manual at the current index. Later presses add a step
    /// below FlapsWarningSpeed, up to IdxFlapsFull. Lowering removes a step, and at 0 it returns to
    /// auto flaps.
    /// </summary>
    public bool ChangeFlapsState(bool increase) {
        if (FlapsDamagedShortcut) {
            SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
            return false;
        }
        if (increase) {
            if (AutoFlaps) {
                AutoFlaps = false;
            } else if (ForwardSpeed < FlapsWarningSpeed) {
                if (flapsIndex < IdxFlapsFull) {
                    FlapsIndex = flapsIndex + 1;
                } else {
                    return false;
                }
            } else {
                SendWarningEventMessage(WarningsDisplay.WarnType.FlapsSlowDown);
                return false;
            }
        } else if (flapsIndex == 0) {
            AutoFlaps = true;
        } else {
            FlapsIndex = flapsIndex - 1;
        }
        return true;
    }


    /// <summary>
    /// Sets manual flaps by fraction, truncated: with IdxFlapsFull 4, a fraction of 0.74 gives
    /// index 2.
    /// </summary>
    public bool ChangeFlapsState(float lerp) {
        if (FlapsDamagedShortcut) {
            SendWarningEventMessage(WarningsDisplay.WarnType.FlapsInoperable);
            return false;
        }
        AutoFlaps = false;
        FlapsIndex = (int)Mathf.Lerp(0f, IdxFlapsFull, lerp);
        return true;
    }


    /// <summary>
    /// Returns 0 for intact and a negative value for failed. The index picks a sub-slot, such as a
    /// wheel or engine number.
    /// </summary>
    public float GetMalfunction(Damageable.DamageType dmgType, int index = 0) {
        return malfunctions[(int)dmgType + index];
    }


    /// <summary>
    /// Marks one slot as failed (val defaults to -1), or all intact slots for Full.
    /// </summary>
    private void SetMalfunction(Damageable.DamageType dmgType, int index = 0, float val = -1f) {
        if (dmgType != Damageable.DamageType.Full) {
            // Wing and back failures also mark the wing-tip and tail slots. A DamageType of Full
            // fails every slot that is still intact.
            malfunctions[(int)dmgType + index] = val;
            if (val < 0f) {
                if (dmgType == Damageable.DamageType.LeftWing) {
                    malfunctions[(int)Damageable.DamageType.LeftWingTip] = val;
                } else if (dmgType == Damageable.DamageType.RightWing) {
                    malfunctions[(int)Damageable.DamageType.RightWingTip] = val;
                } else if (dmgType == Damageable.DamageType.Back) {
                    malfunctions[(int)Damageable.DamageType.Tail] = val;
                }
            }
        } else {
            for (int i = malfunctions.Length - 1; i >= 0; i--) {
                if (malfunctions[i] >= 0f) {
                    malfunctions[i] = val;
                }
            }
        }
    }


    /// <summary>
    /// Applies the handling effect of a damage type, marks its malfunction slot, and shuts down the
    /// engines located at the damaged part. It warns only if the aircraft was not already mostly
    /// destroyed and warnType is not NoWarn. The inputs set here are replaced by the next Move
    /// unless IsMostlyDestroyed is set, while the effect multipliers persist.
    /// </summary>
    public void ApplyDamage(Damageable.DamageType dmgType, float hpRemaining = 99f,
        WarningsDisplay.WarnType warnType = WarningsDisplay.WarnType.SystemsDamaged) {
        bool wasMostlyDestroyed = IsMostlyDestroyed;
        // None: 0; LeftWing: 1; RightWing: 2; Tail: 3; Body: 4; All: 5; This: 6
        EnginePropFan.Location locEngine = EnginePropFan.Location.None;
        // Full destruction fails everything, zeroes lift, grounds the proxy colliders and stops
        // all engines.
        if (dmgType == Damageable.DamageType.Full) {
            IsFullyDestroyed = true;
            GearDamagedShortcut = true;
            FlapsDamagedShortcut = true;
            wingsHealth = 0f;
            locEngine = EnginePropFan.Location.All;
            DisableProxyColliders();
            if (!wasMostlyDestroyed && warnType != WarningsDisplay.WarnType.NoWarn) {
                SendWarningEventMessage(warnType);
            }
        } else if (dmgType != Damageable.DamageType.None && dmgType != Damageable.DamageType.OutRunway) {
            if (hpRemaining <= 0f) {
                IsMostlyDestroyed = true;
            }
            // Losing a wing zeroes lift, boosts roll authority fivefold toward that side and locks
            // the flaps.
            if (dmgType == Damageable.DamageType.LeftWing) {
                RollInput = Mathf.Clamp(RollInput - 1f, -1f, 1f);
                RollInputEffect *= 5f;
                PitchInput = -0.5f;
                FlapsDamagedShortcut = true;
                wingsHealth = 0f;
                locEngine = EnginePropFan.Location.LeftWing;
            } else if (dmgType == Damageable.DamageType.RightWing) {
                RollInput = Mathf.Clamp(RollInput + 1f, -1f, 1f);
                RollInputEffect *= 5f;
                PitchInput = -0.5f;
                FlapsDamagedShortcut = true;
                wingsHealth = 0f;
                locEngine = EnginePropFan.Location.RightWing;
            } else if (dmgType == Damageable.DamageType.LeftWingTip) {
                // Each wing-tip hit removes 60% of the starting roll authority and 0.15 of wing
                // health, doubles the speed² drag, and flips auto-leveling into a roll away from
                // level.
                ResetRigidbodyParams();
                AutoRollLevel = -0.2f;
                RollInputEffect = Mathf.Max(0f, RollInputEffect - rollEffectDamageValue);
                wingsHealth = Mathf.Max(0f, wingsHealth - 0.15f);
                dynamicDragFactor *= 2.0;
            } else if (dmgType == Damageable.DamageType.RightWingTip) {
                ResetRigidbodyParams();
                AutoRollLevel = -0.2f;
                RollInputEffect = Mathf.Max(0f, RollInputEffect - rollEffectDamageValue);
                wingsHealth = Mathf.Max(0f, wingsHealth - 0.15f);
                dynamicDragFactor *= 2.0;
            } else if (dmgType == Damageable.DamageType.Back) {
                IsBodyDestroyed = true;
                PitchInput = 1f;
                PitchInputEffect *= 2f;
                YawInput = Mathf.Sign(bankedTurnAmount);
                YawInputEffect *= 2f;
                locEngine = EnginePropFan.Location.Tail;
            } else if (dmgType == Damageable.DamageType.Tail) {
                YawInput = Mathf.Sign(bankedTurnAmount);
                YawInputEffect *= 2f;
                PitchInput = -0.5f;
                locEngine = EnginePropFan.Location.Tail;
            } else if (dmgType >= Damageable.DamageType.WheelsFrontLeftLarge
                && dmgType <= Damageable.DamageType.WheelsRearMidTire) {
                // Any wheel damage marks the gear inoperable. AllLandingGear also fails 8 NoseGear
                // slots, so Gear and UpdateLandingGear skip every wheel collider in them.
                GearDamagedShortcut = true;
                if (dmgType == Damageable.DamageType.AllLandingGear) {
                    for (int j = 0; j < 8; j++) {
                        SetMalfunction(Damageable.DamageType.NoseGear, j);
                    }
                }
            } else if (dmgType >= Damageable.DamageType.Engine1 && dmgType <= Damageable.DamageType.Engine4) {
                locEngine = EnginePropFan.Location.This;
            } else if (dmgType == Damageable.DamageType.AllEngines) {
                locEngine = EnginePropFan.Location.All;
            }
            if (!wasMostlyDestroyed && warnType != WarningsDisplay.WarnType.NoWarn) {
                SendWarningEventMessage(warnType);
            }
        }
        SetMalfunction(dmgType);
        if (locEngine != EnginePropFan.Location.None) {
            bool someStillWhole = false;
            for (int j = Engines.Length - 1; j >= 0; j--) {
                EnginePropFan engPropFan = Engines[j];
                // Matched engines get a negative RPM, so they spin down, and a failed slot. When
                // none stays intact, AllEngines is failed, which also disables the reversers.
                if (locEngine == EnginePropFan.Location.All || engPropFan.Loc == locEngine
                    || (locEngine == EnginePropFan.Location.This && dmgType == Damageable.DamageType.Engine1 + j)) {
                    engPropFan.RPM = -Mathf.Abs(engPropFan.RPM);
                    SetMalfunction(Damageable.DamageType.Engine1, j);
                } else if (GetMalfunction(Damageable.DamageType.Engine1, j) >= 0f) {
                    someStillWhole = true;
                }
            }
            if (!someStillWhole) {
                SetMalfunction(Damageable.DamageType.AllEngines);
            }
        }
    }


    /// <summary>
    /// Forwards a Damageable.DamageData to ApplyDamage.
    /// </summary>
    public void OnApplyDamageEffect(Damageable.DamageData dmgData) {
        ApplyDamage(dmgData.DamageType, dmgData.HPRemaining, dmgData.WarnType);
    }

    
    public void DisableProxyColliders() {
        if (proxyColliders != null) {
            proxyColliders.DisableWhenDamaged();
        }
    }


    /// <summary>
    /// Broadcasts a warning to every WarningEventReceivers entry, with this object as the sender.
    /// </summary>
    public override void SendWarningEventMessage(WarningsDisplay.WarnType warnType) {
        foreach (Useful.EventReceivers warnEventReceiver in WarningEventReceivers) {
            warnEventReceiver.SendMessage(warnType, base.gameObject);
        }
    }
}
