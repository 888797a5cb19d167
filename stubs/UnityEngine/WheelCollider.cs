// Stand-in for Unity's WheelCollider, WheelHit, WheelFrictionCurve and JointSpring (headless, for running the game's scripts outside the engine).
using System.Collections.Generic;

namespace UnityEngine;

public struct JointSpring {
  public float spring;
  public float damper;
  public float targetPosition;
}

public struct WheelFrictionCurve {
  public float extremumSlip { get; set; }
  public float extremumValue { get; set; }
  public float asymptoteSlip { get; set; }
  public float asymptoteValue { get; set; }
  public float stiffness { get; set; }
}

public struct WheelHit {
  public Collider collider { get; set; }
  public Vector3 point { get; set; }
  public Vector3 normal { get; set; }
  public Vector3 forwardDir { get; set; }
  public Vector3 sidewaysDir { get; set; }
  public float force { get; set; }
  public float forwardSlip { get; set; }
  public float sidewaysSlip { get; set; }
}

// The wheel finds the ground with a ray along its suspension from its centre down to
// suspensionDistance + radius. The spring carries the sprung mass at targetPosition (1 = fully
// extended, 0 = fully compressed); the motor pushes, the brake and the sideways grip act at the
// contact as impulses limited by friction times load.
public class WheelCollider : Collider {
  public Vector3 center { get; set; }
  public float radius { get; set; } = 0.5f;
  public float mass { get; set; } = 20f;
  public float suspensionDistance { get; set; } = 0.3f;
  public float forceAppPointDistance { get; set; }
  public JointSpring suspensionSpring { get; set; } = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
  public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve {
    extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
  public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve {
    extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
  public float motorTorque { get; set; }
  public float brakeTorque { get; set; }
  public float steerAngle { get; set; }
  public float wheelDampingRate { get; set; } = 0.25f;

  float sprung, omega;
  bool grounded;
  WheelHit hit;
  // Contact of the current step: offset of the force point from the centre of mass, velocity of
  // the ground there, overshoot past full compression, friction limits and accumulated impulses.
  Vector3 r, groundVel;
  float over, maxFwd, maxSide, jFwd, jSide, jNormal;

  public float rpm => omega * 60f / (2f * Mathf.PI);
  public bool isGrounded => grounded && IsActive;

  public float sprungMass {
    get {
      Rigidbody rb = attachedRigidbody;
      if (rb == null || !IsActive) return 0f;
      List<WheelCollider> list = new List<WheelCollider>();
      foreach (WheelCollider w in rb.GetComponentsInChildren<WheelCollider>())
        if (w.IsActive && w.attachedRigidbody == rb) list.Add(w);
      ComputeSprungMasses(rb, list);
      return sprung;
    }
  }

  public bool GetGroundHit(out WheelHit hit) {
    hit = this.hit;
    return isGrounded;
  }

  internal override Bounds FrameBounds(Vector3 o, Quaternion iq) =>
      new Bounds(iq * (transform.TransformPoint(center) - o), Vector3.one * (2f * radius));

  // Shares the body's mass among its wheels so that the loads balance about the centre of mass
  // (least-squares loads, linear in the wheels' positions across the body); equal shares when the
  // wheels are in a line.
  internal static void ComputeSprungMasses(Rigidbody rb, List<WheelCollider> wheels) {
    int n = wheels.Count;
    if (n == 0) return;
    Vector3 o = rb.worldCenterOfMass;
    Quaternion iq = Quaternion.Inverse(rb.rotation);
    float[] x = new float[n], z = new float[n];
    float sx = 0f, sz = 0f, sxx = 0f, szz = 0f, sxz = 0f;
    for (int i = 0; i < n; i++) {
      Vector3 l = iq * (wheels[i].transform.TransformPoint(wheels[i].center) - o);
      x[i] = l.x;
      z[i] = l.z;
      sx += l.x; sz += l.z; sxx += l.x * l.x; szz += l.z * l.z; sxz += l.x * l.z;
    }
    float c00 = sxx * szz - sxz * sxz, c01 = sz * sxz - sx * szz, c02 = sx * sxz - sz * sxx;
    float det = n * c00 + sx * c01 + sz * c02;
    float scale = n * (sxx + szz) * (sxx + szz);
    bool solvable = n >= 3 && scale > 0f && Mathf.Abs(det) > 1e-5f * scale;
    for (int i = 0; i < n; i++) {
      float share = solvable ? Mathf.Max(0f, rb.mass * (c00 + c01 * x[i] + c02 * z[i]) / det) : rb.mass / n;
      wheels[i].sprung = share;
    }
  }

  internal void ClearContact() {
    grounded = false;
    hit = default;
  }

  // Ground ray, spring and damper along the ground normal and the motor force, as forces.
  internal void Suspend(Rigidbody rb, float dt, Collider[] all) {
    Transform t = transform;
    Vector3 up = t.up, c = t.TransformPoint(center);
    float travel = suspensionDistance, len = travel + radius;
    jFwd = jSide = jNormal = 0f;
    if (!Physics.Cast(c, -up, 0f, len, Physics.AllLayers, QueryTriggerInteraction.Ignore, out RaycastHit h, rb, all)) return;
    grounded = true;
    Vector3 n = h.normal;
    Rigidbody ground = h.rigidbody;
    Vector3 p = h.point + up * forceAppPointDistance;
    r = p - rb.worldCenterOfMass;
    groundVel = ground != null ? ground.GetPointVelocity(p) : Vector3.zero;
    float comp = len - h.distance;
    over = comp - travel;
    float compSpeed = -Vector3.Dot(rb.GetPointVelocity(c) - groundVel, n) / Mathf.Max(Vector3.Dot(up, n), 0.1f);
    JointSpring s = suspensionSpring;
    float load = sprung * Physics.gravity.magnitude + s.spring * (comp - (1f - s.targetPosition) * travel) + s.damper * compSpeed;
    load = Mathf.Max(0f, load);
    Vector3 fwd = Quaternion.AngleAxis(steerAngle, up) * t.forward;
    fwd = (fwd - n * Vector3.Dot(fwd, n)).normalized;
    Vector3 side = Vector3.Cross(n, fwd);
    WheelFrictionCurve ff = forwardFriction, sf = sidewaysFriction;
    maxFwd = Mathf.Max(0f, ff.stiffness * ff.extremumValue * load);
    maxSide = Mathf.Max(0f, sf.stiffness * sf.extremumValue * load);
    float motor = Mathf.Clamp(motorTorque / radius, -maxFwd, maxFwd);
    rb.AddForceAtPosition(n * load + fwd * motor, p);
    maxFwd = Mathf.Min(maxFwd, Mathf.Abs(brakeTorque) / radius) * dt;
    maxSide *= dt;
    Vector3 slide = rb.GetPointVelocity(p) - groundVel;
    hit = new WheelHit {
      collider = h.collider, point = h.point, normal = n, forwardDir = fwd, sidewaysDir = side, force = load,
      forwardSlip = 0f, sidewaysSlip = Vector3.Dot(slide, side)
    };
  }

  // Brake, sideways grip and the stop at full compression as velocity-level impulses, solved over
  // the body's wheels together.
  internal static void SolveFriction(Rigidbody rb, List<WheelCollider> wheels, float dt) {
    for (int it = 0; it < 8; it++) {
      foreach (WheelCollider w in wheels) {
        if (!w.grounded) continue;
        w.jSide = Solve(rb, w, w.hit.sidewaysDir, w.jSide, -w.maxSide, w.maxSide, 0f);
        w.jFwd = Solve(rb, w, w.hit.forwardDir, w.jFwd, -w.maxFwd, w.maxFwd, 0f);
        if (w.over > 0f) w.jNormal = Solve(rb, w, w.hit.normal, w.jNormal, 0f, float.PositiveInfinity, 0.1f * w.over / dt);
      }
    }
    foreach (WheelCollider w in wheels) {
      if (!w.grounded) continue;
      WheelHit h = w.hit;
      h.force += w.jNormal / dt;
      w.hit = h;
    }
  }

  static float Solve(Rigidbody rb, WheelCollider w, Vector3 dir, float acc, float lo, float hi, float target) {
    float v = Vector3.Dot(rb.GetPointVelocity(w.r + rb.worldCenterOfMass) - w.groundVel, dir);
    float j = Mathf.Clamp(acc + (target - v) / rb.InvMassAlong(w.r, dir), lo, hi);
    rb.ApplyImpulse(w.r, dir * (j - acc));
    return j;
  }

  // Rolls with the ground when touching; otherwise spins under motor, brake and damping.
  internal void Spin(float dt) {
    Rigidbody rb = attachedRigidbody;
    if (grounded && rb != null) {
      omega = Vector3.Dot(rb.GetPointVelocity(hit.point) - groundVel, hit.forwardDir) / radius;
      return;
    }
    float inertia = Mathf.Max(0.5f * mass * radius * radius, 1e-4f);
    omega += (motorTorque - wheelDampingRate * omega) / inertia * dt;
    float brake = Mathf.Abs(brakeTorque) / inertia * dt;
    omega = Mathf.Abs(omega) <= brake ? 0f : omega - Mathf.Sign(omega) * brake;
  }
}
