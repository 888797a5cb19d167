// Stand-in for Unity's Rigidbody (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

public class Rigidbody : Component {
  public Vector3 velocity { get; set; }
  public Vector3 angularVelocity { get; set; }
  public float drag { get; set; }
  public float angularDrag { get; set; } = 0.05f;
  public bool useGravity { get; set; } = true;
  public bool isKinematic { get; set; }
  public float maxAngularVelocity { get; set; } = 7f;
  public RigidbodyInterpolation interpolation { get; set; }
  public CollisionDetectionMode collisionDetectionMode { get; set; }
  public RigidbodyConstraints constraints { get; set; }
  public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;

  float m = 1f;
  Vector3? com, inertia;
  // Accumulated since the last step: linear acceleration and velocity change, torque, angular
  // impulse, angular acceleration and angular velocity change.
  Vector3 accLin, dvLin, torque, angImpulse, accAng, dvAng;
  // Principal frame and inverse principal moments, fixed for the step.
  Quaternion principal;
  Vector3 invMoments;

  public float mass { get => m; set => m = Mathf.Max(value, 1e-7f); }
  public Vector3 centerOfMass { get => com ?? Vector3.zero; set => com = value; }
  public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;
  public Vector3 inertiaTensor { get => inertia ?? DefaultInertia(); set => inertia = value; }
  public Vector3 position { get => transform.position; set => transform.position = value; }
  public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

  // A box of the body's mass spanning its solid colliders, about the centre of mass.
  Vector3 DefaultInertia() {
    // Unity computes the tensor from each collider's own shape, so spheres, capsules and meshes
    // get other values than this box.
    Vector3 o = worldCenterOfMass;
    Quaternion iq = Quaternion.Inverse(transform.rotation);
    Bounds b = default;
    bool any = false;
    foreach (Collider c in GetComponentsInChildren<Collider>()) {
      if (c is WheelCollider || c.isTrigger || !c.enabled || c.attachedRigidbody != this) continue;
      Bounds cb = c.FrameBounds(o, iq);
      if (any) b.Encapsulate(cb); else b = cb;
      any = true;
    }
    Vector3 s = b.size;
    Vector3 i = new Vector3(s.y * s.y + s.z * s.z, s.x * s.x + s.z * s.z, s.x * s.x + s.y * s.y) * (m / 12f);
    float top = Mathf.Max(i.x, Mathf.Max(i.y, i.z));
    if (!any || top <= 0f) return Vector3.one * m;
    return Vector3.Max(i, Vector3.one * (top * 0.01f));
  }

  public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
    if (isKinematic) return;
    switch (mode) {
      case ForceMode.Force: accLin += force / m; break;
      case ForceMode.Acceleration: accLin += force; break;
      case ForceMode.Impulse: dvLin += force / m; break;
      default: dvLin += force; break;
    }
  }

  public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

  public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) {
    if (isKinematic) return;
    switch (mode) {
      case ForceMode.Force: this.torque += torque; break;
      case ForceMode.Acceleration: accAng += torque; break;
      case ForceMode.Impulse: angImpulse += torque; break;
      default: dvAng += torque; break;
    }
  }

  public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.rotation * torque, mode);

  public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force) {
    AddForce(force, mode);
    AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
  }

  public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);
  public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));

  /// <summary>
  /// This sets the transform at once, while Unity carries out MovePosition and MoveRotation during
  /// the next physics step.
  /// </summary>
  public void MovePosition(Vector3 position) => transform.position = position;
  public void MoveRotation(Quaternion rot) => transform.rotation = rot;

  internal void ClearForces() => accLin = dvLin = torque = angImpulse = accAng = dvAng = Vector3.zero;

  internal void Prepare() {
    principal = transform.rotation * inertiaTensorRotation;
    Vector3 i = inertiaTensor;
    invMoments = new Vector3(i.x > 0f ? 1f / i.x : 0f, i.y > 0f ? 1f / i.y : 0f, i.z > 0f ? 1f / i.z : 0f);
  }

  // World angular velocity change for a world angular impulse.
  internal Vector3 InvInertia(Vector3 w) => principal * Vector3.Scale(invMoments, Quaternion.Inverse(principal) * w);

  internal void ApplyImpulse(Vector3 r, Vector3 j) {
    velocity += j / m;
    angularVelocity += InvInertia(Vector3.Cross(r, j));
  }

  // Inverse of the mass that an impulse along unit dir at offset r from the centre of mass meets.
  internal float InvMassAlong(Vector3 r, Vector3 dir) => 1f / m + Vector3.Dot(dir, Vector3.Cross(InvInertia(Vector3.Cross(r, dir)), r));

  internal void IntegrateVelocity(float dt) {
    Vector3 v = velocity + accLin * dt + dvLin;
    if (useGravity) v += Physics.gravity * dt;
    angularVelocity += InvInertia(torque * dt + angImpulse) + accAng * dt + dvAng;
    velocity = v;
    ClearForces();
  }

  // Drag, limits and constraints, then the transform moves; rotation turns about the centre of mass.
  internal void Move(float dt) {
    Vector3 v = velocity * Mathf.Clamp01(1f - drag * dt), w = angularVelocity * Mathf.Clamp01(1f - angularDrag * dt);
    if (w.magnitude > maxAngularVelocity) w = w.normalized * maxAngularVelocity;
    RigidbodyConstraints k = constraints;
    if ((k & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
    if ((k & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
    if ((k & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
    if ((k & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
    if ((k & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
    if ((k & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
    velocity = v;
    angularVelocity = w;
    Transform t = transform;
    Vector3 c = worldCenterOfMass + v * dt;
    Quaternion q = t.rotation;
    float a = w.magnitude * dt;
    if (a > 0f) q = Quaternion.Normalize(Quaternion.AngleAxis(a * Mathf.Rad2Deg, w / w.magnitude) * q);
    t.rotation = q;
    t.position = c - q * centerOfMass;
  }
}
