/*
 * Buoyancy for a Rigidbody using box-shaped Floaters. On each physics step it samples the water
 * height and does nothing more while the body's bounding radius is entirely above the water.
 * Otherwise it damps vertical and horizontal motion if the body was already in water, then applies
 * a buoyant force for each submerged Floater, sized from its underwater section. A Floater's
 * sinking status grows while it is submerged and reduces its buoyancy. Entering water faster than
 * the speed limits damages and disables floaters and may spawn a wreck hit collider through the
 * damaged parts manager.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Floatable : ExplicitInitBehaviour {

  public Floater[] Floaters;
  protected float maxRadius;
  [Space(5f)]
  public float MaxVSpeed = 50f;
  public float MaxVDeceleration = 120f;
  [Space(5f)]
  public float MaxHSpeed = 250f;
  public float MaxHDeceleration = 40f;
  protected float timeAddedWreckHitCollider;
  [Space(5f)]
  public float DepthOffsetHitCollider = 2f;
  protected Rigidbody ownRigid;
  protected Damageable damageable;
  protected float crtWaterY;
  protected float timeLastAddedSFX;
  public string WaterSFXParams = "WaterImpact";
  public bool InWater { get; protected set; }


  /// <summary>
  /// The initialized guard keeps repeated calls from rescaling the speeds from km/h more than once.
  /// </summary>
  public override void ExplicitInit() {
    if(initialized)
      return;
    
    maxRadius = 0f;
    Vector3 position = transform.position;
    foreach(Floater floater in Floaters) {
      floater.Init();

      // Init has already halved Extents, so this is the pivot offset plus the box's half-diagonal.
      float radius = (floater.Trans.position - position).magnitude + floater.Extents.magnitude;
      if(maxRadius < radius)
        maxRadius = radius;
    }

    MaxVSpeed *= Useful.KmhToMs;
    MaxHSpeed *= Useful.KmhToMs;
    initialized = true;
  }


  protected virtual void Awake() {
    ExplicitInit();
    ownRigid = GetComponent<Rigidbody>();
    damageable = GetComponent<Damageable>();
  }


  protected virtual void FixedUpdate() {
    Vector3 position = transform.position;
    crtWaterY = Useful.UseWorldContainer.GetWaterY(position);
    // The lowest possible point is above the water. On leaving the water, the floaters' sinking is
    // reset.
    if(position.y - maxRadius > crtWaterY) {
      if(InWater) {
        foreach(Floater floater in Floaters)
          if(!floater.Disabled)
            floater.RefreshSinking(-1f);
        InWater = false;
      }
      return;
    }


    float dt = Time.fixedDeltaTime;
    bool damaged = false;

    // apply global vertical and horizontal opposite forces
    float vSpeed = 0f;
    float hSpeed = 0f;
    // Starts true if the pivot is under water; any submerged floater also sets it.
    bool inW = position.y <= crtWaterY;
    if(InWater) {
      float signV, vForceIncr, limHForce;
      Vector3 vel = ownRigid.velocity;

      // Normalized vertical speed. If MaxVSpeed is 50 km/h (about 13.9 m/s), vel.y of -20 gives
      // 1.44, which means full deceleration and damage.
      signV = Mathf.Sign(vel.y);
      vSpeed = signV * vel.y;
      float nSpeed = vSpeed / MaxVSpeed;
      if(nSpeed > 1f) {
        vForceIncr = MaxVDeceleration;
        damaged = true;
      } else {
        vForceIncr = MaxVDeceleration * nSpeed;
      }

      vel.y = 0f;
      hSpeed = vel.magnitude;
      // The ratio is squared, so at half of MaxHSpeed the braking is 0.25·MaxHDeceleration.
      float nHorSpd = hSpeed * hSpeed / (MaxHSpeed * MaxHSpeed);
      if(nHorSpd > 1f) {
        limHForce = MaxHDeceleration;
        damaged = true;
      } else {
        limHForce = MaxHDeceleration * nHorSpd;
      }

      vel = hSpeed > 0.000001f ? vel / hSpeed : Vector3.zero;
      // Acceleration that opposes the vertical motion and the horizontal direction of travel. It
      // is applied only if the body was already InWater on the previous step.
      ownRigid.AddForce(
          -signV * vForceIncr * Vector3.up - limHForce * vel,
          ForceMode.Acceleration
      );
    }

    // apply water pressure forces
    float maxDepthToApplyDamage = 0f;
    foreach(Floater floater in Floaters) {
      if(floater.Disabled)
        continue;

      Transform trans = floater.Trans;
      Vector3 tPos = trans.position;
      Vector3 right = trans.right;
      float sign = Mathf.Sign(right.y);
      float rYAbs = sign * right.y;
      // Each half extent counts only as far as its axis tilts vertically, reaching the full value
      // when the |y| of the axis reaches InclinesCos. The axis is flipped to point up so that
      // subtracting it moves downward.
      float xAdjust = floater.Extents.x * Mathf.InverseLerp(0f, floater.InclinesCos.x, rYAbs);
      right *= sign * xAdjust;

      Vector3 up = trans.up;
      sign = Mathf.Sign(up.y);
      float uYAbs = sign * up.y;
      float yAdjust = floater.Extents.y * Mathf.InverseLerp(0f, floater.InclinesCos.y, uYAbs);
      up *= sign * yAdjust;

      Vector3 forward = trans.forward;
      sign = Mathf.Sign(forward.y);
      float fYAbs = sign * forward.y;
      float zAdjust = floater.Extents.z * Mathf.InverseLerp(0f, floater.InclinesCos.z, fYAbs);
      forward *= sign * zAdjust;

      Vector3 bottomCPos = tPos - right - up - forward;

      // instead of applying forces at the bottom center the forces are applied at the travel center
      float depth = bottomCPos.y - crtWaterY;
      if(depth < 0f) {
        inW = true;

        floater.RefreshSinking(dt);
        float yRDEAbs;

        Vector3 yMaxPos;
        // Picks the corner opposite the lowest one along the two most-downward axes, together with
        // the diagonal of that face.
        if(-right.y < -up.y) {
          yMaxPos = tPos + up
              + (-right.y < -forward.y ? forward - right : right - forward);

          yRDEAbs = -right.y < -forward.y ? floater.DiagonalsLen.x : floater.DiagonalsLen.z;
        } else {
          yMaxPos = tPos + right
              + (-up.y < -forward.y ? forward - up : up - forward);

          yRDEAbs = -up.y < -forward.y ? floater.DiagonalsLen.y : floater.DiagonalsLen.z;
        }

        float yMaxDepth = yMaxPos.y - crtWaterY;
        float below;
        if(yMaxDepth > 0.000001f) {
          // similar triangles to obtain the section with water
          float aDepth = -depth / yMaxDepth;
          float relativeH = aDepth * yRDEAbs / (1f + aDepth);
          below = -depth * relativeH * 0.5f;
        } else {
          // The top is also submerged, so the section is the average depth times the diagonal.
          below = -(depth + yMaxDepth) * yRDEAbs * 0.5f;
        }

        float underwaterVolume = floater.GetUnderwaterVolume(below);

        float vUpSpeed = ownRigid.GetPointVelocity(bottomCPos).y;
        // While the point moves down, the force acts at the bottom. While it rises, the force
        // moves toward yMaxPos by Attenuation; 0.4 puts it 60% of the way from yMaxPos to the
        // bottom.
        float distAttScale = vUpSpeed < 0f ? 1f : 1f - floater.Attenuation;
        Vector3 forcePos = Vector3.Lerp(yMaxPos, bottomCPos, distAttScale);
        ownRigid.AddForceAtPosition(
            new Vector3(0f, Useful.Gravity * underwaterVolume, 0f),
            forcePos
        );

        // flooding from physical contact with the water
        if(TryApplyDamage(floater, damaged, vSpeed, hSpeed)
            && maxDepthToApplyDamage > depth) {
          maxDepthToApplyDamage = depth;
        }
      } else {
        floater.RefreshSinking(-1f);
      }
    }

    // detect if is 'In water'
    if(InWater != inW) {
      // The entry sound plays at most once per second.
      if(inW && Time.time - timeLastAddedSFX > 1f) {
        Useful.UseSFXManager.PlaySoundEffect(WaterSFXParams, gameObject,
            new Vector3(0f, -1f, 0f));
        timeLastAddedSFX = Time.time;
      }
      InWater = inW;
    }

    // eventually, add a wreck hit collider
    if(maxDepthToApplyDamage < 0f && Time.time - timeAddedWreckHitCollider > 1f) {
      Vector3 posHitCollider = position;
      posHitCollider.y = crtWaterY + maxDepthToApplyDamage - DepthOffsetHitCollider;
      Useful.UseDamagedPartsMng.CreateWreckHitCollider(posHitCollider, transform.forward);
      timeAddedWreckHitCollider = Time.time;
    }
  }


  /// <summary>
  /// Damage needs the speed-limit flag and a damaging type. The floater is then disabled, so later
  /// steps skip it.
  /// </summary>
  protected virtual bool TryApplyDamage(Floater floater, bool damaged, float vSpeed, float hSpeed) {
    if(damaged && floater.DamageType != Damageable.DamageType.NoDamage) {
      floater.Disabled = true;
      damageable.ApplyDamage(floater.DamageType, Damageable.DamageMsgParam.the_water, false);
      return true;
    }
    return false;
  }




  [Serializable]
  public sealed class Floater {
    public Transform Trans;
    public Vector3 InclinesCos = new Vector3(0.18f, 0.18f, 0.18f);
    [Range(0f, 0.5f)]
    public float Attenuation = 0.4f; // from force-up to force-pos-center, [0 = min, 1 = max]
    public float SinkRate;
    public Damageable.DamageType DamageType;
    [HideInInspector]
    public Vector3 Extents;
    [HideInInspector]
    public Vector3 DiagonalsLen;
    private float volume;
    private float sectionToVolume;
    private float sinkedStatus;


    /// <summary>
    /// Disabled is stored as a negative sectionToVolume, which takes the place of the
    /// section-to-volume ratio.
    /// </summary>
    public bool Disabled {
      get { return sectionToVolume < 0f; }
      set { sectionToVolume = -1f; }
    }


    /// <summary>
    /// With a scale of (2,1,2): volume is 4, DiagonalsLen.y is about 2.83 and sectionToVolume is
    /// about 1.41. Extents then become half sizes.
    /// </summary>
    public void Init() {
      Extents = Trans.localScale;
      volume = Extents.x * Extents.y * Extents.z;
      DiagonalsLen = new Vector3(
          Mathf.Sqrt(Extents.y * Extents.y + Extents.z * Extents.z),
          Mathf.Sqrt(Extents.x * Extents.x + Extents.z * Extents.z),
          Mathf.Sqrt(Extents.x * Extents.x + Extents.y * Extents.y)
      );

      float zOrthSection = Extents.y * DiagonalsLen.y;
      sectionToVolume = volume / zOrthSection;
      Extents *= 0.5f;
    }


    /// <summary>
    /// A non-negative dt accumulates sinking at SinkRate per second, clamped to [0,1]. A negative
    /// dt resets it to 0.
    /// </summary>
    public void RefreshSinking(float dt) {
      sinkedStatus = dt >= 0f ? Mathf.Clamp01(sinkedStatus + dt * SinkRate) : 0f;
    }


    public float GetUnderwaterVolume(float underwaterSection) {
      // A fully sunk floater gives zero volume; otherwise the result is capped at the box volume.
      return Mathf.Min((1f - sinkedStatus) * underwaterSection * sectionToVolume, volume);
    }
  }




  /// <summary>
  /// BowFlap is given an explicit value of 10; the others take 0 to 2.
  /// </summary>
  public enum WaterDeviceType : byte { 
    Rudder,
    Thruster,
    Propeller,
    BowFlap = 10
  }


  [Serializable]
  public sealed class WaterDevice {
    public WaterDeviceType DeviceType;
    public Transform Trans;
    public float Fraction; // [0f, 1f]
    public float Param; // 'MaxPitchAngle', 'MaxThrust', or 'MaxPropellerTorque'
  }
}
