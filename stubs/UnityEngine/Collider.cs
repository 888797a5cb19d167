// Stand-in for Unity's Collider, BoxCollider, SphereCollider and CapsuleCollider (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

/// <summary>
/// Unlike Unity's Collider, this stub has no public Raycast, ClosestPoint, ClosestPointOnBounds or
/// material, so code calling them won't build against it.
/// </summary>
public class Collider : Component {
  public bool enabled { get; set; } = true;
  public bool isTrigger { get; set; }
  public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
  /// <summary>
  /// Computed whatever enabled and activeInHierarchy are. Unity instead gives an empty box for a
  /// disabled collider or an inactive object.
  /// </summary>
  public Bounds bounds => FrameBounds(Vector3.zero, Quaternion.identity);

  internal bool IsActive => enabled && gameObject.activeInHierarchy;

  // Bounds of the shape in the frame at origin o whose inverse rotation is iq.
  internal virtual Bounds FrameBounds(Vector3 o, Quaternion iq) => new Bounds(iq * (transform.position - o), Vector3.zero);
  // Ray from o along unit d against the shape grown by r: entry distance and outward normal.
  internal virtual bool RayHit(Vector3 o, Vector3 d, float r, out float t, out Vector3 n) {
    t = 0f;
    n = Vector3.zero;
    return false;
  }
  // Distance from p to the shape, 0 inside.
  internal virtual float Distance(Vector3 p) => float.PositiveInfinity;

  // Distance is convex along a segment, so a ternary search finds its minimum.
  internal float SegmentDistance(Vector3 a, Vector3 b) {
    float lo = 0f, hi = 1f;
    for (int i = 0; i < 40 && hi - lo > 1e-5f; i++) {
      float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
      if (Distance(a + (b - a) * m1) <= Distance(a + (b - a) * m2)) hi = m2; else lo = m1;
    }
    return Mathf.Min(Distance(a + (b - a) * ((lo + hi) * 0.5f)), Mathf.Min(Distance(a), Distance(b)));
  }

  // Overlap with a world-aligned box (the bounds of a body's collider).
  internal virtual bool OverlapsBox(Bounds b) => DistanceToBox(b) <= 0f;

  // Distance from the shape's core (point or segment) grown to the shape, to the box b.
  internal virtual float DistanceToBox(Bounds b) => float.PositiveInfinity;

  internal static float PointBoxDistance(Vector3 p, Bounds b) {
    Vector3 c = b.center, e = b.extents;
    Vector3 d = Vector3.Max(Physics.Abs(p - c) - e, Vector3.zero);
    return d.magnitude;
  }
}

public class BoxCollider : Collider {
  public Vector3 center { get; set; }
  public Vector3 size { get; set; } = Vector3.one;

  void Frame(out Vector3 c, out Quaternion q, out Vector3 h) {
    Transform t = transform;
    c = t.TransformPoint(center);
    q = t.rotation;
    Vector3 s = t.lossyScale;
    h = Physics.Abs(new Vector3(size.x * s.x, size.y * s.y, size.z * s.z)) * 0.5f;
  }

  internal override Bounds FrameBounds(Vector3 o, Quaternion iq) {
    Frame(out Vector3 c, out Quaternion q, out Vector3 h);
    Quaternion r = iq * q;
    Vector3 e = Physics.Abs(r * new Vector3(h.x, 0f, 0f)) + Physics.Abs(r * new Vector3(0f, h.y, 0f))
        + Physics.Abs(r * new Vector3(0f, 0f, h.z));
    return new Bounds(iq * (c - o), e * 2f);
  }

  internal override bool RayHit(Vector3 o, Vector3 d, float r, out float t, out Vector3 n) {
    Frame(out Vector3 c, out Quaternion q, out Vector3 h);
    t = 0f;
    n = Vector3.zero;
    Quaternion iq = Quaternion.Inverse(q);
    Vector3 lo = iq * (o - c), ld = iq * d;
    float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
    int axis = -1;
    float sign = 0f;
    for (int i = 0; i < 3; i++) {
      float p = lo[i], v = ld[i], e = h[i] + r;
      if (Mathf.Abs(v) < 1e-12f) {
        if (Mathf.Abs(p) > e) return false;
        continue;
      }
      float tn = (v > 0f ? -e - p : e - p) / v, tf = (v > 0f ? e - p : -e - p) / v;
      if (tn > tmin) { tmin = tn; axis = i; sign = v > 0f ? -1f : 1f; }
      if (tf < tmax) tmax = tf;
      if (tmin > tmax) return false;
    }
    if (axis < 0 || tmin < 0f) return false;
    t = tmin;
    n = q * (axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign));
    return true;
  }

  internal override float Distance(Vector3 p) {
    Frame(out Vector3 c, out Quaternion q, out Vector3 h);
    return Vector3.Max(Physics.Abs(Quaternion.Inverse(q) * (p - c)) - h, Vector3.zero).magnitude;
  }

  // Separation on the world axes and on the box's own axes.
  internal override bool OverlapsBox(Bounds b) {
    if (!bounds.Intersects(b)) return false;
    Frame(out Vector3 c, out Quaternion q, out Vector3 h);
    Quaternion iq = Quaternion.Inverse(q);
    Bounds lb = new Bounds(iq * (b.center - c), Vector3.zero);
    Vector3 e = b.extents;
    Vector3 le = Physics.Abs(iq * new Vector3(e.x, 0f, 0f)) + Physics.Abs(iq * new Vector3(0f, e.y, 0f))
        + Physics.Abs(iq * new Vector3(0f, 0f, e.z));
    Vector3 gap = Physics.Abs(lb.center) - le - h;
    return gap.x <= 0f && gap.y <= 0f && gap.z <= 0f;
  }
}

public class SphereCollider : Collider {
  public Vector3 center { get; set; }
  public float radius { get; set; } = 0.5f;

  void Frame(out Vector3 c, out float r) {
    Transform t = transform;
    c = t.TransformPoint(center);
    Vector3 s = Physics.Abs(t.lossyScale);
    r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
  }

  internal override Bounds FrameBounds(Vector3 o, Quaternion iq) {
    Frame(out Vector3 c, out float r);
    return new Bounds(iq * (c - o), Vector3.one * (2f * r));
  }

  internal override bool RayHit(Vector3 o, Vector3 d, float r, out float t, out Vector3 n) {
    Frame(out Vector3 c, out float rad);
    n = Vector3.zero;
    if (!Physics.RaySphere(o, d, c, rad + r, out t)) return false;
    n = (o + d * t - c).normalized;
    return true;
  }

  internal override float Distance(Vector3 p) {
    Frame(out Vector3 c, out float r);
    return Mathf.Max(0f, (p - c).magnitude - r);
  }

  internal override float DistanceToBox(Bounds b) {
    Frame(out Vector3 c, out float r);
    return Mathf.Max(0f, PointBoxDistance(c, b) - r);
  }
}

public class CapsuleCollider : Collider {
  public Vector3 center { get; set; }
  public float radius { get; set; } = 0.5f;
  public float height { get; set; } = 2f;
  public int direction { get; set; } = 1;

  void Frame(out Vector3 a, out Vector3 b, out float r) {
    Transform t = transform;
    Vector3 c = t.TransformPoint(center), s = Physics.Abs(t.lossyScale);
    Vector3 axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
    float along = direction == 0 ? s.x : direction == 2 ? s.z : s.y;
    float across = direction == 0 ? Mathf.Max(s.y, s.z) : direction == 2 ? Mathf.Max(s.x, s.y) : Mathf.Max(s.x, s.z);
    r = radius * across;
    float half = Mathf.Max(0f, height * along * 0.5f - r);
    Vector3 w = t.rotation * axis;
    a = c - w * half;
    b = c + w * half;
  }

  internal override Bounds FrameBounds(Vector3 o, Quaternion iq) {
    Frame(out Vector3 a, out Vector3 b, out float r);
    Vector3 la = iq * (a - o), lb = iq * (b - o);
    Vector3 mn = Vector3.Min(la, lb) - Vector3.one * r, mx = Vector3.Max(la, lb) + Vector3.one * r;
    return new Bounds((mn + mx) * 0.5f, mx - mn);
  }

  internal override bool RayHit(Vector3 o, Vector3 d, float r, out float t, out Vector3 n) {
    Frame(out Vector3 a, out Vector3 b, out float rad);
    float R = rad + r;
    t = float.PositiveInfinity;
    n = Vector3.zero;
    if (Physics.PointSegmentDistance(o, a, b) < R) return false;
    if (Physics.RaySphere(o, d, a, R, out float ta) && ta < t) { t = ta; n = (o + d * ta - a).normalized; }
    if (Physics.RaySphere(o, d, b, R, out float tb) && tb < t) { t = tb; n = (o + d * tb - b).normalized; }
    Vector3 ab = b - a;
    float len = ab.magnitude;
    if (len > 1e-9f) {
      Vector3 w = ab / len, m = o - a;
      Vector3 dp = d - w * Vector3.Dot(d, w), mp = m - w * Vector3.Dot(m, w);
      float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(mp, dp), qc = Vector3.Dot(mp, mp) - R * R;
      float disc = qb * qb - 4f * qa * qc;
      if (qa > 1e-12f && disc >= 0f) {
        float tc = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
        float s = Vector3.Dot(m + d * tc, w);
        if (tc >= 0f && tc < t && s >= 0f && s <= len) { t = tc; n = (mp + dp * tc).normalized; }
      }
    }
    return !float.IsPositiveInfinity(t);
  }

  internal override float Distance(Vector3 p) {
    Frame(out Vector3 a, out Vector3 b, out float r);
    return Mathf.Max(0f, Physics.PointSegmentDistance(p, a, b) - r);
  }

  internal override float DistanceToBox(Bounds box) {
    Frame(out Vector3 a, out Vector3 b, out float r);
    float lo = 0f, hi = 1f;
    for (int i = 0; i < 40 && hi - lo > 1e-5f; i++) {
      float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
      if (PointBoxDistance(a + (b - a) * m1, box) <= PointBoxDistance(a + (b - a) * m2, box)) hi = m2; else lo = m1;
    }
    return Mathf.Max(0f, PointBoxDistance(a + (b - a) * ((lo + hi) * 0.5f), box) - r);
  }
}
