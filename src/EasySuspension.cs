/*
 * Recomputes the spring, damper and force point of every child WheelCollider on each frame, in
 * edit mode as well, using natural frequency and damping ratio.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EasySuspension : MonoBehaviour {
  [Range(0, 20)]
  public float naturalFrequency = 10;
  [Range(0, 3)]
  public float dampingRatio = 0.8f;
  [Range(-1, 1)]
  public float forceShift = 0.03f;
  public bool setSuspensionDistance = true;


  void Update() {
    foreach (WheelCollider col in GetComponentsInChildren<WheelCollider>()) {
      JointSpring js = col.suspensionSpring;

      // Spring is sprungMass·f²; for example, mass 400 and f 10 give 40000, and with ratio 0.8 the
      // damper is 1.6·sqrt(40000·400) = 6400.
      js.spring = Mathf.Pow(Mathf.Sqrt(col.sprungMass) * naturalFrequency, 2);
      js.damper = 2 * dampingRatio * Mathf.Sqrt(js.spring * col.sprungMass);
      col.suspensionSpring = js;

      Vector3 relativeWheelPos = transform.InverseTransformPoint(col.transform.position);
      float forcepointDistance = GetComponent<Rigidbody>().centerOfMass.y - relativeWheelPos.y + col.radius;
      col.forceAppPointDistance = forcepointDistance - forceShift;

      if (js.targetPosition > 0 && setSuspensionDistance)
        col.suspensionDistance = (col.sprungMass * Physics.gravity.magnitude) / (js.targetPosition * js.spring);
    }
  }
}
