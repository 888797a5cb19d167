/*
 * Carries a vehicle as cargo without parenting it to the bay. The vehicle stays registered in a
 * bay only while immobilized, and its drop-out moves the vehicle along the proxy. At the end of
 * the slide only the flag is set; the next FixedUpdate removes it from the bay, ends
 * immobilization, applies the bay's drop velocity and tilt spin to the vehicle's rigidbody and
 * deploys the parachute.
 */
using UnityEngine;

public class CargoItemVehicle : CargoItemParachute
{
	[Space(5f)]
	public VehiclePhysics Vehicle;

	protected override bool DroppedOut
	{
		set
		{
			droppedOut = value;
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		// While immobilized it re-registers with the vehicle's bay when outside one; once mobile
		// it leaves any bay.
		if(Vehicle.Mobility == PhysSystem.MobilityState.Immobilized)
		{
			if(InsideCargoBay == null)
				Vehicle.InsideCargoBay.AddCargoItem(this);

			if(droppedOut)
			{
				CargoBay cargoBay = InsideCargoBay;
				cargoBay.RemoveCargoItem(this);
				Vehicle.EndImmobilized(false);
				Vehicle.OwnRigid.AddForce(cargoBay.DropOutFullVelocity, ForceMode.VelocityChange);
				Vehicle.OwnRigid.AddTorque(-cargoBay.Pivot.right*TiltingAngSpeedDropOut, ForceMode.VelocityChange);
				droppedOut = false;
				Parachute.Deploy();
			}
		}
		else if(InsideCargoBay != null)
		{
			InsideCargoBay.RemoveCargoItem(this);
		}
	}

	public override bool StartDropOut(bool verifyFlatDoorOpen=true)
	{
		if(!base.StartDropOut(verifyFlatDoorOpen))
			return false;

		// The immobilized collider is removed only after the base checks let the drop start.
		Vehicle.RemoveImmobilizedCollider();
		return true;
	}

	public override bool UpdateDropOut(float dt, Vector3 dirNormal)
	{
		float maxDistDelta = GetDropOutDistDelta(dt);

		CrtLongitude -= maxDistDelta;

		float distDrop = transferDir.z;

		if(distDrop > maxDistDelta)
		{
			transferDir.z = distDrop - maxDistDelta;		// not finished start slide
			Vehicle.ChangePosOnProxy(-maxDistDelta, 0f);
		}
		else
		{
			float remaining;

			if(distDrop > 0)
			{
				transferDir.z = -1;							// get start tilt
				remaining = maxDistDelta - distDrop;
				transferDir.x = remaining;
			}
			else
			{
				remaining = maxDistDelta;
				transferDir.x += remaining;
			}

			// Same slide and tilt steps as the base class, but the vehicle is moved back along the
			// proxy and tilted by the same angle.
			Vehicle.ChangePosOnProxy(-maxDistDelta, TiltingAngDropOut*remaining/HalfLength);

			if(transferDir.x > HalfLength)
			{
				// finish drop out

				transferDir.z = 0;
				DroppedOut = true;

				SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
				return true;
			}
		}

		return false;
	}
}
