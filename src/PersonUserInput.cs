/*
 * Turns raw input messages into person control through a small state machine. Move walks via
 * PersonPhysics. PrepMove runs PersonPhysics.PrepMove for one fixed step before returning to Move.
 * Parachute hands input to the Parachute. SpecialView re-parents the camera pivot elsewhere while
 * the body stays kinematic. Update drives camera tilt and look direction each frame, and
 * FixedUpdate smooths the inputs and drives the physics.
 */
using UnityEngine;

[RequireComponent(typeof(PersonPhysics))]
public class PersonUserInput : Controllable
{
  public enum SubState { Move = 0, PrepMove, Parachute, SpecialView }

  [Space(5)] public Parachute Parachute;
  private PersonPhysics personPhys;
  private SubState subState = SubState.Move;
  private PhysSystem physSystemSpecView;
  private float devLateralSpecView;
  private float devForwardSpecView;
  private float move, strafe, turn, tilt, idleTilt;
  private bool jump;
  private Vector4 rawValues = Vector4.zero;
  private Transform camPivot;
  private Vector3 defaultCamPivotLocalPos;
  private Quaternion defaultCamPivotLocalRot;
  private int camLimitMask;
  Useful.EventReceivers evReceiverCamMove;

    public override Useful.EventReceivers[] WarningEventReceivers { get { return null; } }

    public override ControlStatus State
    {
      get { return state; }
      set
      {
        if (value == ControlStatus.Active) {
          // Reactivating after NoUserInput puts the camera pivot back on the body and requests
          // PrepMove, so the next fixed step restores physics.
          if (state == ControlStatus.NoUserInput) {
            camPivot.parent = transform;
            camPivot.localPosition = defaultCamPivotLocalPos;
            camPivot.localRotation = defaultCamPivotLocalRot;
            subState = SubState.PrepMove;
          }
        } else if (value == ControlStatus.NoUserInput) {
          subState = SubState.Move;
        }
        state = value;
      }
    }

    public bool InSpecialView { get { return subState == SubState.SpecialView; } }
    public bool InParachuteMode { get { return subState == SubState.Parachute; } }

  #region Init
    public override void ExplicitInit()
    {
      if (!initialized) {
        camLimitMask = (1 << Useful.ProxyCollidersLayer) | (1 << Useful.VehiclesLayer);

        initialized = true;
      }
    }

    void Awake()
    {
      ExplicitInit();
      personPhys = GetComponent<PersonPhysics>();
      PhysSystem = personPhys;

      if (state != ControlStatus.ExternalInput) {
        state = ControlStatus.NoUserInput;
      }

      // The pivot's default local pose is recorded here, before any special view or LimitCamPos
      // changes it.
      camPivot = GetComponent<CamViews>().Pivots[0].transform;
      defaultCamPivotLocalPos = camPivot.localPosition;
      defaultCamPivotLocalRot = camPivot.localRotation;
    }

    void Start()
    {
      evReceiverCamMove = Useful.UseFollowCams.AddEventReceiver(1, gameObject, "OnMainCamMoved");
    }

    void OnDestroy()
    {
      Useful.UseFollowCams.RemoveEventReceiver(1, evReceiverCamMove);
    }
  #endregion

  /// <summary>
  /// Only Move enters and only SpecialView leaves. In other substates, nothing changes but the
  /// cameras are still set for the non-near view. Offsets are in millimetres, so 250 becomes 0.25
  /// m.
  /// </summary>
  public bool ToggleSpecialView(FollowCams cams, PhysSystem physSystem = null, Transform newCamPivotParent = null, int devLateralmm = 0, int devForwardmm = 0) {
    bool newIsNearView = false;
    if (subState == SubState.Move) {
      camPivot.parent = newCamPivotParent;
      camPivot.localPosition = Vector3.zero;
      camPivot.localRotation = Quaternion.identity;
      physSystemSpecView = physSystem;
      devLateralSpecView = devLateralmm*0.001f;
      devForwardSpecView = devForwardmm*0.001f;
      subState = SubState.SpecialView;
      newIsNearView = true;
    } else if (subState == SubState.SpecialView) {
      camPivot.parent = transform;
      camPivot.localPosition = defaultCamPivotLocalPos;
      camPivot.localRotation = defaultCamPivotLocalRot;
      physSystemSpecView = null;
      subState = SubState.PrepMove;
    }

    cams.EnableDisableNearCamera(newIsNearView);
    cams.SetClipPlanes(!newIsNearView, false);
    return newIsNearView;
  }

  public override void DisableOnMissionEnded()
  {
    //do nothing
  }

  protected override void Update()
  {
    if (state == ControlStatus.Active) {
      base.Update();
      // Tilt moves 10% per frame toward the held idle tilt plus the current vertical input, within
      // ±1.2.
      tilt = Mathf.Clamp(Mathf.Lerp(tilt, idleTilt + rawValues.w, 0.1f), -1.2f, 1.2f);
      if (subState == SubState.SpecialView) {
        Vector3 progFwd = Useful.GetPlanarVector(camPivot.parent.InverseTransformVector(camPivot.forward), true);
        // The view turns by how far raw turn input has moved since the last frame, times 170°, and
        // turn is then caught up.
        progFwd = Quaternion.AngleAxis(((rawValues.z - turn) * PersonPhysics.MaxTurnAngle), Vector3.up) * progFwd;
        // The offset is applied only as the view swings toward the side of the lateral deviation.
        // With a lateral deviation of 0.25 and the view fully to that side, the full 0.25 m and
        // the full forward deviation are used; facing the other way gives none.
        float signMask = Mathf.Clamp01(progFwd.x * Mathf.Sign(devLateralSpecView));
        Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.XZ, signMask*devLateralSpecView, signMask*devForwardSpecView);
        turn = rawValues.z;
        progFwd.y = 2f * tilt;
        camPivot.localRotation = Quaternion.LookRotation(progFwd);
      } else if (subState == SubState.Parachute) {
        Vector3 progFwd = Useful.GetPlanarVector(transform.forward, true);
        // Tilt pitches the parachute view by up to 64° per unit. Positive tilt is capped at 64°
        // from the body's forward.
        Vector3 newFwd = Quaternion.AngleAxis(-tilt * 64f, transform.right) * progFwd;
        if (tilt > 0f && Vector3.Angle(transform.forward, newFwd) > 64f)
        newFwd = Quaternion.AngleAxis(-64f, transform.right) * transform.forward;
        Vector3 newUp = Vector3.Cross(newFwd, transform.right);
        camPivot.rotation = Quaternion.LookRotation(newFwd, newUp);
      } else {
        camPivot.localRotation = Quaternion.LookRotation(new Vector3(0f, 2f * tilt, 1f));
      }
    }
  }

  void FixedUpdate()
  {
    if (state == ControlStatus.Active) {
      if (subState == SubState.SpecialView) {
        // Special view exits by itself once the viewed body is destroyed.
        if (physSystemSpecView != null && physSystemSpecView.IsBodyDestroyed)
          ToggleSpecialView(Useful.UseFollowCams, null, null, 0, 0);
        else
          personPhys.MaintainPos();
      } else if (subState == SubState.PrepMove) {
        personPhys.PrepMove();
        subState = SubState.Move;
      } else {
        if (Useful.UseTouchControls) {
          // Each fixed step moves halfway toward the target input.
          move = Mathf.Lerp(move, rawValues.y, 0.5f);
          strafe = Mathf.Lerp(strafe, rawValues.x, 0.5f);
        } else {
          move = Mathf.Lerp(move, Input.GetAxis("Pitch"), 0.5f);
          strafe = Mathf.Lerp(strafe, Input.GetAxis("Roll"), 0.5f);
        }
        turn = Mathf.Lerp(turn, rawValues.z, 0.5f);
        if (subState == SubState.Move) {
          personPhys.Move(Time.fixedDeltaTime, move, strafe, turn, jump);
          LimitCamPos();
        } else if (Parachute.UpdateState(Time.fixedDeltaTime, move, strafe, turn)) {
          subState = SubState.Move;
        }
      }
      // Clearing jump every active step means a press counts for one step only, even outside Move.
      jump = false;//reset jump
    } else if (state == ControlStatus.NoUserInput) {
      personPhys.MaintainPos();
    }
  }

  void OnMainCamMoved(Camera mainCamera)
  {
    if (State == ControlStatus.Active && subState == SubState.Move) {
    }
  }

  void LimitCamPos()
  {
    float upCheck = 2.2f;
    RaycastHit rayHit;
    Vector3 worldCamPos = transform.position; //pos
    Vector3 worldCamUp = transform.up; //normal
    // A 0.1 m sphere is cast upward over 2.2 m on proxy and vehicle layers, and the pivot is kept
    // 0.2 m below any hit, at most at its default height. A hit at 1.5 m gives a pivot height of
    // 1.3 m.
    if (Physics.SphereCast(worldCamPos, 0.1f, worldCamUp, out rayHit, upCheck, camLimitMask, QueryTriggerInteraction.Ignore))
      upCheck = rayHit.distance;

    upCheck = Mathf.Min(upCheck - 0.2f, defaultCamPivotLocalPos.y);
    Useful.ChangeTransformLocalPos(camPivot, Useful.ElemName.Y, upCheck);
  }

  void ReceiveMoveInput(Vector2 data)
  {
    // Sensitivity scales the input before clamping. With sensitivity 0.5, an input of 0.8 becomes
    // 1.2 and is clamped to 1.
    rawValues.x = Mathf.Clamp(data.x * (1f + Useful.MoveSensitivity), -1f, 1f);
    rawValues.y = Mathf.Clamp(data.y * (1f + Useful.MoveSensitivity), -1f, 1f);
  }

  void ReceiveRotateInput(Vector2 data)
  {
    if (data.x == 0f) {
      // Releasing turn also zeroes the smoothed turn at once, so rotation stops without easing.
      turn = rawValues.z = 0f;
    } else {
      rawValues.z = Mathf.Clamp(data.x * (1f + Useful.RotateSensitivity), -1f, 1f);
    }

    if (data.y == 0f) {
      rawValues.w = 0f;
      // Releasing tilt keeps the current tilt as the new resting tilt, so the view stays where it
      // was left.
      idleTilt = tilt;
    } else {
      rawValues.w = Mathf.Clamp(data.y * (1f + Useful.RotateSensitivity), -1f, 1f);
    }
  }

  void ReceiveJumpInput()
  {
    jump = true;
    Useful.PlayClickButtonSound();
  }

  void ReceiveParaInput()
  {
    subState = SubState.Parachute;
    Parachute.Deploy();
    Useful.PlayClickButtonSound();
  }
}
