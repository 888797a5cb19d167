/*
 * Builds a three-wheeled body, lets EasySuspension tune it and checks every wheel's spring,
 * damper, force point and travel against values worked from each wheel's sprung mass. It then
 * checks that changing the frequency is picked up one frame later. The body is kept inactive until
 * all the fields are set, so the suspension first runs with the wheels and settings already in
 * place.
 */
using UnityEngine;
using Xunit;

public class EasySuspensionTests : SceneTest {
  [Fact]
  public void SetsEachWheelSpringAndDamperFromMassFrequencyAndDamping() {
    GameObject body = new GameObject("Body");
    // Inactive while the rigidbody, the wheels and the suspension's fields are set up; activated
    // only once everything is in place.
    body.SetActive(false);
    Rigidbody rigid = body.AddComponent<Rigidbody>();
    rigid.mass = 1200;
    rigid.centerOfMass = new Vector3(0, 0.5f, 0);
    WheelCollider[] wheels = new WheelCollider[3];
    // One wheel in front and two at the rear, all one unit below the body's origin, so each
    // carries a different share of the 1200 mass.
    Vector3[] at = { new Vector3(0, -1, 3), new Vector3(-1.5f, -1, -1), new Vector3(1.5f, -1, -1) };
    for (int i = 0; i < 3; i++) {
      GameObject w = new GameObject("Wheel" + i);
      w.transform.SetParent(body.transform, false);
      w.transform.localPosition = at[i];
      wheels[i] = w.AddComponent<WheelCollider>();
      wheels[i].radius = 0.4f;
      // JointSpring is a struct, so it is read, changed and written back; changing the copy alone
      // would not reach the wheel.
      JointSpring js = wheels[i].suspensionSpring;
      js.targetPosition = 0.5f;
      wheels[i].suspensionSpring = js;
    }
    EasySuspension suspension = body.AddComponent<EasySuspension>();
    suspension.naturalFrequency = 5;
    suspension.dampingRatio = 0.5f;
    body.SetActive(true);
    // Two frames let the suspension run after activation before the values are read.
    EngineLoop.RunFrames(2);

    // Each wheel's spring and damper from the mass it carries, the frequency and the damping.
    foreach (WheelCollider w in wheels) {
      // The spring is the sprung mass times the frequency squared: 5 gives 25 here, and 10 gives
      // 100 in the last check.
      float m = w.sprungMass, k = m * 25f;
      Assert.Equal(k, w.suspensionSpring.spring, 1);
      // With k = 25·m the damper works out as 2·0.5·√(25·m²) = 5·m for each wheel.
      Assert.Equal(2f * 0.5f * Mathf.Sqrt(k * m), w.suspensionSpring.damper, 1);
      // The same 1.87 for every wheel, whatever mass it carries.
      Assert.Equal(0.5f + 1f + 0.4f - 0.03f, w.forceAppPointDistance, 3);
      // The mass cancels because k = 25·m: 9.81 / (0.5·25) ≈ 0.785 on every wheel.
      Assert.Equal(m * 9.81f / (0.5f * k), w.suspensionDistance, 3);
    }

    suspension.naturalFrequency = 10;
    EngineLoop.RunFrames(1);
    // Compared to zero decimals, so the spring must be fully rebuilt from the new frequency within
    // that single frame.
    Assert.Equal(wheels[0].sprungMass * 100f, wheels[0].suspensionSpring.spring, 0);
  }
}
