// Stand-in for Unity's Quaternion (headless, for running the game's scripts outside the engine).
using System;
using System.Globalization;

namespace UnityEngine;

// Unit quaternion (x, y, z: vector part; w: scalar part). q * v rotates v; a * b applies b first.
// Left-handed, like Unity: AngleAxis(+deg, up) turns forward towards right.
[Serializable]
public struct Quaternion : IEquatable<Quaternion> {
  public const float kEpsilon = 1e-6f;
  public float x, y, z, w;

  public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

  public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

  public static Quaternion Normalize(Quaternion q) {
    float mag = (float)Math.Sqrt(Dot(q, q));
    if(mag < Mathf.Epsilon)
      return identity;
    return new Quaternion(q.x / mag, q.y / mag, q.z / mag, q.w / mag);
  }

  public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

  public static Quaternion AngleAxis(float angle, Vector3 axis) {
    Vector3 n = axis.normalized;
    if(n.sqrMagnitude == 0f)
      return identity;
    double half = angle * Mathf.Deg2Rad * 0.5;
    float s = (float)Math.Sin(half);
    return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
  }

  // Z first, then X, then Y (all about world axes).
  public static Quaternion Euler(float x, float y, float z) =>
    AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
  public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

  public Vector3 eulerAngles {
    get {
      // Rotation matrix entries of R = Ry * Rx * Rz.
      double qx = x, qy = y, qz = z, qw = w;
      double m00 = 1 - 2 * (qy * qy + qz * qz), m02 = 2 * (qx * qz + qy * qw);
      double m10 = 2 * (qx * qy + qz * qw), m11 = 1 - 2 * (qx * qx + qz * qz), m12 = 2 * (qy * qz - qx * qw);
      double m20 = 2 * (qx * qz - qy * qw), m22 = 1 - 2 * (qx * qx + qy * qy);
      double sx = Math.Clamp(-m12, -1.0, 1.0);
      double ex, ey, ez;
      if(Math.Abs(sx) < 0.99999) {
        ex = Math.Asin(sx);
        ey = Math.Atan2(m02, m22);
        ez = Math.Atan2(m10, m11);
      } else {
        // Gimbal lock: pitch is +-90; put the whole remaining turn into yaw.
        ex = sx > 0 ? Math.PI / 2 : -Math.PI / 2;
        ey = Math.Atan2(-m20, m00);
        ez = 0;
      }
      return new Vector3(Wrap360(ex), Wrap360(ey), Wrap360(ez));
    }
    set { this = Euler(value); }
  }

  private static float Wrap360(double rad) {
    double d = rad * (180.0 / Math.PI);
    d %= 360.0;
    if(d < 0)
      d += 360.0;
    float f = (float)d;
    return f >= 360f || f == 0f ? 0f : f;
  }

  public static Quaternion Inverse(Quaternion q) {
    float sq = Dot(q, q);
    if(sq < Mathf.Epsilon)
      return q;
    return new Quaternion(-q.x / sq, -q.y / sq, -q.z / sq, q.w / sq);
  }

  public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
  public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
    Vector3 fz = forward.normalized;
    // A zero forward gives identity here with no message, while Unity also logs that the look
    // rotation viewing vector is zero.
    if(fz.sqrMagnitude == 0f)
      return identity;
    Vector3 rx = Vector3.Cross(upwards, fz);
    if(rx.sqrMagnitude < 1e-12f)
      return FromToRotation(Vector3.forward, fz);
    rx = rx.normalized;
    Vector3 uy = Vector3.Cross(fz, rx);
    return FromBasis(rx, uy, fz);
  }

  // Rotation whose matrix has columns c0, c1, c2 (an orthonormal, left-handed basis).
  internal static Quaternion FromBasis(Vector3 c0, Vector3 c1, Vector3 c2) {
    double m00 = c0.x, m10 = c0.y, m20 = c0.z;
    double m01 = c1.x, m11 = c1.y, m21 = c1.z;
    double m02 = c2.x, m12 = c2.y, m22 = c2.z;
    double tr = m00 + m11 + m22;
    double qx, qy, qz, qw;
    if(tr > 0) {
      double s = Math.Sqrt(tr + 1.0) * 2;
      qw = 0.25 * s; qx = (m21 - m12) / s; qy = (m02 - m20) / s; qz = (m10 - m01) / s;
    } else if(m00 > m11 && m00 > m22) {
      double s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
      qw = (m21 - m12) / s; qx = 0.25 * s; qy = (m01 + m10) / s; qz = (m02 + m20) / s;
    } else if(m11 > m22) {
      double s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
      qw = (m02 - m20) / s; qx = (m01 + m10) / s; qy = 0.25 * s; qz = (m12 + m21) / s;
    } else {
      double s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
      qw = (m10 - m01) / s; qx = (m02 + m20) / s; qy = (m12 + m21) / s; qz = 0.25 * s;
    }
    return Normalize(new Quaternion((float)qx, (float)qy, (float)qz, (float)qw));
  }

  public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection) {
    Vector3 a = fromDirection.normalized, b = toDirection.normalized;
    if(a.sqrMagnitude == 0f || b.sqrMagnitude == 0f)
      return identity;
    float d = Vector3.Dot(a, b);
    if(d < -0.999999f) {
      Vector3 axis = Vector3.Cross(Vector3.right, a);
      if(axis.sqrMagnitude < 1e-6f)
        axis = Vector3.Cross(Vector3.up, a);
      return AngleAxis(180f, axis);
    }
    Vector3 c = Vector3.Cross(a, b);
    return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
  }

  public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
  public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) {
    a = Normalize(a);
    b = Normalize(b);
    double d = Dot(a, b);
    if(d < 0) {
      b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
      d = -d;
    }
    if(d > 0.9995)
      return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
    double theta = Math.Acos(Math.Min(d, 1.0));
    double sin = Math.Sin(theta);
    float wa = (float)(Math.Sin((1 - t) * theta) / sin), wb = (float)(Math.Sin(t * theta) / sin);
    return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
  }

  public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
    a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
    a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
    a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
    a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

  public static Vector3 operator *(Quaternion q, Vector3 v) {
    // v' = v + w*t + u x t, with t = 2 (u x v).
    float tx = 2f * (q.y * v.z - q.z * v.y);
    float ty = 2f * (q.z * v.x - q.x * v.z);
    float tz = 2f * (q.x * v.y - q.y * v.x);
    return new Vector3(
      v.x + q.w * tx + (q.y * tz - q.z * ty),
      v.y + q.w * ty + (q.z * tx - q.x * tz),
      v.z + q.w * tz + (q.x * ty - q.y * tx));
  }

  public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 1f - kEpsilon;
  public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

  public bool Equals(Quaternion other) => x == other.x && y == other.y && z == other.z && w == other.w;
  public override bool Equals(object other) => other is Quaternion q && Equals(q);
  public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);

  public override string ToString() => ToString("F1");
  public string ToString(string format) {
    CultureInfo c = CultureInfo.InvariantCulture;
    return "(" + x.ToString(format, c) + ", " + y.ToString(format, c) + ", " + z.ToString(format, c) + ", " + w.ToString(format, c) + ")";
  }
}
