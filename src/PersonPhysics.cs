/*
 * Moves a person as a Rigidbody by applying velocity changes each step. It has two modes: standing
 * on a ProxyColliders body, such as a moving aircraft, where position and heading are kept in that
 * body's local space and its point velocity is added; or free, with speed-dependent drag. PrepMove
 * and MaintainPos switch between dynamic and kinematic. While kinematic, camera moves pin the
 * person to the stored proxy point. Each Move ends with a downward ray that recaptures or drops
 * the proxy parent.
 */
using UnityEngine;

public class PersonPhysics : PhysSystem
{
  public const float MaxTurnAngle = 170f; //[deg]
  public const float HumanRadius = 0.2f;
  public const float HumanMinHeight = 1.3f;
  public static Vector3 HumanDimens = new Vector3(2f*HumanRadius, 1.8f, 2f*HumanRadius);

  public float MoveFwdSpeed = 20f; //[km/h] -> m/s
  public float MoveBackSpeed = 10f;//
  public float StrafeSpeed = 15f;  //
  public float TurnSpeed = 120f; //[deg/sec] -> rad/sec
  public float TerminalVelocity = 290f; //[km/h] - from paratrooper example
  public bool TurnByAngle = true;

  [Space(5)] public LayerMask CheckMask;
  [Space(5)] public float BringDownMaxAcc = 40f;
  public float BringDownMaxHeight = 0.5f;
  public float JumpHeight = 1.6f;
  private float turnSpeedRad; //[rad/s]
  private float prevTurnInput;
  private float originalDrag;
  private float jumpSpeedForce;//initial jump speed i.e. jumpForceInput
  private float jumpAirTime;//this is how much it takes the player to fall back to the ground after a jump
  private float jumpedInAirTimer;
  private int proxyCollidersMask;
  private ProxyColliders proxyParent;
  private Vector3 posOnProxyLocal; //is not necessarily up, but it's perpendicular to surface
  private Vector3 forwardProxyLocal;
  private Vector3 rightProxyLocal;
  private Vector3 addedVelocity;
  Useful.EventReceivers evReceiverCamMove;

    public override PhysTypeSystem TypeSystem { get { return PhysTypeSystem.Person; } }
    public override float ForwardSpeed { get { return Mathf.Max(0f, Vector3.Dot(transform.forward, ownRigid.velocity)); } }
    public override float Velo { get { return ownRigid.velocity.magnitude; } }
    public override Vector3 Acceleration { get { return Vector3.zero; } }
    public override Vector3 Dimensions { get { return HumanDimens; } }
    public bool IsOnProxyCollider { get { return proxyParent != null; } }
  #region Init

    public override void ExplicitInit()
    {
      if (!initialized) {
        ownRigid = GetComponent<Rigidbody>();

        // These conversions are guarded by initialized so speeds are converted from km/h only
        // once.
        MoveFwdSpeed *= Useful.KmhToMs; //[km/h] -> m/s
        MoveBackSpeed *= Useful.KmhToMs;
        StrafeSpeed *= Useful.KmhToMs;
        TerminalVelocity *= Useful.KmhToMs; //[km/h] -> m/s

        // In Move, drag is set to speed squared times this value, so the drag rises with the cube
        // of speed relative to TerminalVelocity.
        originalDrag = Useful.Gravity / Mathf.Pow(TerminalVelocity, 3f);
        // This is the launch speed that reaches JumpHeight, and jumpAirTime is the full
        // up-and-down time. For example, with a gravity of 9.81 m/s² and 1.6 m, the speed is about
        // 5.6 m/s and the air time about 1.14 s.
        jumpSpeedForce = Mathf.Sqrt(2f * Useful.Gravity * JumpHeight); //I[Kgm/s]=m[kg]*sqrt(h[m]*2*Gravitation_acc[m/s/s])
        jumpAirTime = 2f * jumpSpeedForce / Useful.Gravity;
        turnSpeedRad = TurnSpeed * Mathf.Deg2Rad;

        proxyCollidersMask = 1 << Useful.ProxyCollidersLayer;
        initialized = true;
      }
    }

    void Start()
    {
      if (ownRigid == null) ownRigid = GetComponent<Rigidbody>();
      evReceiverCamMove = Useful.UseFollowCams.AddEventReceiver(1, gameObject, "MaintainPosOnMainCamMoved");

      IntersectProxyColliders(transform.up);
    }

    void OnDestroy()
    {
      Useful.UseFollowCams.RemoveEventReceiver(1, evReceiverCamMove);
    }
  #endregion

  /// <summary>
  /// Re-enables physics after MaintainPos and restores the person's layer. On a proxy body, it
  /// snaps the pose to the stored local point and heading and starts with that point's velocity, so
  /// the person does not lag behind the moving body.
  /// </summary>
  public void PrepMove()
  {
    gameObject.layer = Useful.PersonsLayer;
    ownRigid.isKinematic = false;
    if (proxyParent != null) {
      Transform proxParTrans = proxyParent.transform;
      Vector3 wPos = proxParTrans.TransformPoint(posOnProxyLocal);
      Vector3 wForward = proxParTrans.TransformDirection(forwardProxyLocal);
      transform.position = wPos;
      transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(wForward));
      ownRigid.velocity = proxyParent.LinkedRigid.GetPointVelocity(wPos);
      ownRigid.angularVelocity = Vector3.zero;
    } else {
      addedVelocity = Vector3.zero;
    }
  }


  /// <summary>
  /// Inputs are about -1 to 1 and are turned into a velocity change per fixed step.
  /// </summary>
  public void Move(float dt, float moveInput, float strafeInput, float turnInput, bool jumpInput)
  {
    Vector3 curVelocity = ownRigid.velocity;
    Vector3 forward, right;
    Vector3 surfaceNormal;
    Vector3 surfacePos;
    if (proxyParent != null) {
      ownRigid.drag = 0f;
      Transform proxParTrans = proxyParent.transform;
      surfacePos = proxParTrans.TransformPoint(posOnProxyLocal);
      forward = proxParTrans.TransformDirection(forwardProxyLocal);
      right = proxParTrans.TransformDirection(rightProxyLocal);

      // The surface normal is taken across the platform's motion and its right axis only above
      // about 0.32 m/s, since at lower speeds that direction is not reliable. It is then flipped
      // to point the same way as the person's up.
      addedVelocity = proxyParent.LinkedRigid.GetPointVelocity(surfacePos);
      if (addedVelocity.sqrMagnitude > 0.1f)
            surfaceNormal = Vector3.Cross(addedVelocity, proxParTrans.right).normalized;
            else  surfaceNormal = transform.up;
      if (Vector3.Dot(surfaceNormal, transform.up) < 0f) surfaceNormal = -surfaceNormal;
    } else {
      float dragForceAtCurSpeed = curVelocity.sqrMagnitude * originalDrag;
      ownRigid.drag = dragForceAtCurSpeed;
      forward = transform.forward;
      right = transform.right;
      surfaceNormal = transform.up;
      surfacePos = Vector3.zero;

      // Inherited platform velocity is kept only while it is faster than walking speed. Each
      // horizontal component is capped by the current speed on that axis, so it decays as the body
      // slows. Otherwise it is cleared.
      if (addedVelocity.sqrMagnitude > MoveFwdSpeed*MoveFwdSpeed) {
        float sign = Mathf.Sign(addedVelocity.x);
        addedVelocity.x = sign * Mathf.Min(sign * addedVelocity.x, Mathf.Abs(curVelocity.x));
        addedVelocity.y = 0f;
        sign = Mathf.Sign(addedVelocity.z);
        addedVelocity.z = sign * Mathf.Min(sign * addedVelocity.z, Mathf.Abs(curVelocity.z));
      } else {
        addedVelocity = Vector3.zero;
      }
    }

    //MOVE
    Vector3 force = (Mathf.Abs(moveInput) < 0.01f && Mathf.Abs(strafeInput) < 0.01f) ? Vector3.zero :
        forward*moveInput*(moveInput > 0f ? MoveFwdSpeed : MoveBackSpeed) + right*strafeInput*StrafeSpeed;
    if (proxyParent != null) {
      // Target velocity minus current velocity makes the person move at input speed plus platform
      // speed. The part along the surface normal is removed so vertical motion comes only from
      // jumping and the pull-down.
      force += (addedVelocity - curVelocity);
      force -= Vector3.Dot(force, surfaceNormal) * surfaceNormal;
      surfaceNormal = Vector3.up;

      bool fallDown = true;
      float distFromSurface = Vector3.Dot(transform.position - surfacePos, surfaceNormal);
      // surfacePos lies HumanRadius above the hit point, so a jump is allowed only within
      // HumanRadius of that raised point. The timer covers only the rising half of the jump.
      if (jumpInput && distFromSurface < HumanRadius) {
        force += surfaceNormal*jumpSpeedForce;
        jumpedInAirTimer = jumpAirTime * 0.5f;
        fallDown = false;
      } else if (jumpedInAirTimer > 0f) {
        jumpedInAirTimer -= dt;
        if (jumpedInAirTimer <= 0f) {
          // If the timer expires while the person is still more than 0.1 m up, a tiny positive
          // timer is kept so the next step checks again without pulling down.
          if (distFromSurface > 0.1f) {
            jumpedInAirTimer = 0.0001f;
            fallDown = false;
          }
        } else {
          fallDown = false;
        }
      }
      if (fallDown) {
        // The pull-down grows with the square of height. With BringDownMaxHeight 0.5 and
        // BringDownMaxAcc 40, a height of 0.25 m gives percent 0.5 and 10 m/s². At 0.5 m or more
        // it is 40 m/s², and at or below the surface it is 0.
        float percent = Mathf.InverseLerp(0f, BringDownMaxHeight, distFromSurface);
        ownRigid.AddForce(-surfaceNormal*Mathf.Lerp(0f, BringDownMaxAcc, percent*percent), ForceMode.Acceleration);
      }
    } else {
      // Only horizontal velocity is replaced, which leaves gravity and drag free to act
      // vertically.
      curVelocity -= Vector3.Dot(curVelocity, surfaceNormal) * surfaceNormal;
      force += (addedVelocity - curVelocity);
      if (jumpedInAirTimer <= 0f) {
        if (jumpInput) {
          force += surfaceNormal*jumpSpeedForce;
          jumpedInAirTimer = jumpAirTime;
        }
      } else {
        jumpedInAirTimer -= dt;
      }
    }
    ownRigid.AddForce(force, ForceMode.VelocityChange);

    //TURN
    if (TurnByAngle) {
      ownRigid.angularVelocity = Vector3.zero;
      if (turnInput != 0f) {
        // turnInput is an absolute heading offset, so only its change since the last step rotates
        // the body. Going from 0.2 to 0.5 turns 51°. A return to exactly zero resets the reference
        // without rotating.
        float deltaAngle = (turnInput - prevTurnInput) * MaxTurnAngle;
        ownRigid.MoveRotation(Quaternion.Euler(0f, Useful.ClampAngle(transform.eulerAngles.y + deltaAngle, -360f), 0f));
      }
      prevTurnInput = turnInput;
    } else {
      force = Mathf.Abs(turnInput) < 0.01f ? Vector3.zero : new Vector3(0f, turnInput*turnSpeedRad, 0f);
      // This applies the angular velocity change needed to reach the target yaw rate.
      ownRigid.AddTorque(force - ownRigid.angularVelocity, ForceMode.VelocityChange);
    }

    IntersectProxyColliders(surfaceNormal); //find if there is a proxy col
  }

  public void MaintainPos()
  {
    if (!ownRigid.isKinematic) {
      ownRigid.isKinematic = true;
      // Layer 2 is paired with PrepMove, which restores PersonsLayer.
      gameObject.layer = 2; //Ignore Raycast
    }
  }

  void MaintainPosOnMainCamMoved(Camera mainCamera)
  {
    if (ownRigid.isKinematic && proxyParent != null)
                transform.position = proxyParent.transform.TransformPoint(posOnProxyLocal);
  }

  public void ResetPos(Transform location)
  {
    // Dropping the proxy parent makes the next Move run the free branch until
    // IntersectProxyColliders recaptures a body.
    proxyParent = null;
    transform.position = location.position;
    transform.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(location.forward));
  }


  //Utilities
  void IntersectProxyColliders(Vector3 up)
  {
    RaycastHit hitInfo;
    // The ray starts 0.5 m above the person and reaches 10 m down, hitting only proxy colliders. A
    // hit counts only if its Rigidbody carries ProxyColliders.
    if (Physics.Raycast(transform.position + 0.5f*up, -up, out hitInfo, 10f, proxyCollidersMask)) {
      Rigidbody earthRigid = hitInfo.rigidbody;
      if (earthRigid != null) {
        proxyParent = earthRigid.GetComponent<ProxyColliders>();
        if (proxyParent != null) {
          // The local point is stored HumanRadius above the hit in world up, and it is what
          // PrepMove, Move and MaintainPosOnMainCamMoved convert back to world space.
          posOnProxyLocal = proxyParent.transform.InverseTransformPoint(hitInfo.point + Vector3.up*HumanRadius);
          forwardProxyLocal = proxyParent.transform.InverseTransformDirection(transform.forward);
          rightProxyLocal = proxyParent.transform.InverseTransformDirection(transform.right);
          return;
        }
      }
    }

    if (proxyParent != null) proxyParent = null;
  }
}
