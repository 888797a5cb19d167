// Stand-in for Unity's Camera (headless, for running the game's scripts outside the engine).
namespace UnityEngine;

// Perspective projection with the engine's conventions: the camera looks along transform.forward,
// screen and viewport origins are bottom-left, and the z of a projected point is its distance
// along forward in world units.
public class Camera : Behaviour {
  float? aspectSet;

  public float fieldOfView { get; set; } = 60f;
  public float nearClipPlane { get; set; } = 0.3f;
  public float farClipPlane { get; set; } = 1000f;

  public float aspect {
    get => aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
    set => aspectSet = value;
  }

  public int pixelWidth => Screen.width;
  public int pixelHeight => Screen.height;

  public static Camera main {
    get {
      foreach (Camera c in FindObjectsOfType<Camera>()) {
        if (c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera") return c;
      }
      return null;
    }
  }

  float HalfHeight => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

  public Vector3 WorldToViewportPoint(Vector3 position) {
    Vector3 p = transform.InverseTransformDirection(position - transform.position);
    float h = HalfHeight, w = h * aspect;
    return new Vector3(0.5f + 0.5f * p.x / (p.z * w), 0.5f + 0.5f * p.y / (p.z * h), p.z);
  }

  public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
  public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
}
