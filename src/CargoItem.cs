/*
 * Moves a cargo piece in two states encoded in transferDest and transferDir. During a transfer,
 * transferDest holds a destination in world-container coordinates and the item moves toward it
 * while turning toward transferDir. During drop-out, transferDest is null and transferDir.z first
 * holds the slide distance left, then -1 while the item tilts over the edge, with transferDir.x
 * adding up the tilt distance. Once x passes HalfLength the item leaves its bay and becomes a free
 * rigidbody carrying the bay's drop velocity and a tilt spin.
 */
using UnityEngine;

public class CargoItem : MonoBehaviour
{
	#region Constants
	public const float SpeedDropStartMin = 2.777778f;		// [meters per second] ~ 10km/h
	public const float SpeedDropOut = 8.333334f;			// [meters per second] ~ 30km/h
	#endregion

	#region Fields
	public float HalfLength;							// [meters]
	public float HalfWidth;								// [meters]
	public float Inertia = 4f;
	public float TiltingAngDropOut = 40f;				// [degrees]
	public bool CanBeAirdropped;
	protected Vector3? transferDest;
	protected Vector3 transferDir;
	protected bool droppedOut;
	protected Rigidbody tempRigidBody;
	#endregion



	#region API Properties
	public float Length { get { return HalfLength+HalfLength; } }
	public bool InTransfer { get { return transferDest != null; } }
	/// <summary>
	/// A finished transfer zeroes transferDir so it is not read as a drop-out.
	/// </summary>
	public bool InDropOut { get { return transferDir.z != 0 && transferDest == null; } }
	public float CrtLongitude
	{
		get; set;
	}
	public float CrtLatitude
	{
		get; set;
	}
	/// <summary>
	/// 0 when the item's half width reaches the centre line, otherwise the latitude's sign; with
	/// HalfWidth 0.5, latitude 0.4 gives 0 and -1.2 gives -1.
	/// </summary>
	public float CrtRow
	{
		get
		{
			float sign = Mathf.Sign(CrtLatitude);

			return sign*CrtLatitude - HalfWidth <= 0 ? 0 : sign;
		}
	}
	public CargoBay InsideCargoBay
	{
		get; set;
	}
	public bool DroppableFromCargoBay
	{
		get
		{
			CargoBay cargoBay = InsideCargoBay;

			if(cargoBay == null)
				return false;

			return CanBeAirdropped && cargoBay.PhysSystem.TypeSystem == PhysTypeSystem.Aircraft;
		}
	}
	#endregion
	
	#region Internal Properties
	protected virtual bool DroppedOut
	{
		set
		{
			droppedOut = value;
		}
	}
	/// <summary>
	/// With TiltingAngDropOut 40 and HalfLength 2: 40 × 8.33 / 2 ≈ 166.7 degrees per second, about
	/// 2.91 rad/s.
	/// </summary>
	protected float TiltingAngSpeedDropOut
	{
		get
		{
			float angFactor = SpeedDropOut/HalfLength;
			return TiltingAngDropOut*angFactor*Mathf.Deg2Rad;
		}
	}
	#endregion
	


	public void StartTransfer(Vector3 transferDest, Vector3 transferDir)
	{
		// Stored in world-container coordinates and converted back to world space on every update.
		this.transferDest = Useful.UseWorldContainer.ConvertToWorldCont(transferDest);
		this.transferDir = transferDir;

		Rigidbody rigid = GetComponent<Rigidbody>();

		// A rigidbody added here is temporary and destroyed on arrival; an existing one is only
		// made kinematic without gravity.
		if(rigid == null)
		{
			rigid = gameObject.AddComponent<Rigidbody>();
			rigid.interpolation = RigidbodyInterpolation.Interpolate;
			tempRigidBody = rigid;
		}

		rigid.isKinematic = true;
		rigid.useGravity = false;
	}

	public bool UpdateTransfer(float maxDistDelta)
	{
		if(transferDest == null)
			return true;

		Vector3 destPos = Useful.UseWorldContainer.ConvertToWorldSpace(transferDest.Value);
		Vector3 nowPos = Vector3.MoveTowards(transform.position, destPos, maxDistDelta);
		transform.position = nowPos;

		if(nowPos == destPos)
		{
			transferDest = null;
			transferDir = Vector3.zero;

			if(tempRigidBody != null)
			{
				MonoBehaviour.Destroy(tempRigidBody);
				tempRigidBody = null;
			}

			return true;
		}

		float dist = (destPos-nowPos).magnitude;

		if(dist > 0.000001f)
		{
			// Blends the facing by the fraction of the remaining distance covered this step, so it
			// reaches transferDir on arrival; 0.06 of 1 left turns it 6%.
			Vector3 nowDir = Vector3.Lerp(transform.forward, transferDir, maxDistDelta / dist);
			transform.rotation = Quaternion.LookRotation(nowDir);
		}

		return false;
	}

	public virtual bool StartDropOut(bool verifyCanDropNow=true)
	{
		CargoBay cargoBay = InsideCargoBay;

		if(cargoBay == null || verifyCanDropNow && !cargoBay.CanItemBeDroppedNow(this))
			return false;

		// x is reset because it accumulates the tilt distance later.
		transferDir.z = cargoBay.GetDropOutDistance(this);
		transferDir.x = 0f;
		return true;
	}

	public virtual bool UpdateDropOut(float dt, Vector3 dirNormal)
	{
		float maxDistDelta = GetDropOutDistDelta(dt);

		transform.position = transform.position + dirNormal*maxDistDelta;
		CrtLongitude -= maxDistDelta;

		float distDrop = transferDir.z;

		// With 0.1 of slide left and a 0.14 step, z becomes -1 and x starts at 0.04, the part of
		// the step beyond the edge.
		if(distDrop > maxDistDelta)
		{
			transferDir.z = distDrop - maxDistDelta;		// not finished start slide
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

			CargoBay cargoBay = InsideCargoBay;
			// Turns around the pivot's left axis in proportion to distance past the edge,
			// TiltingAngDropOut over each HalfLength.
			transform.Rotate(-cargoBay.Pivot.right, TiltingAngDropOut*remaining/HalfLength, Space.World);

			if(transferDir.x > HalfLength)
			{
				// finish drop out

				transferDir.z = 0;
				// Leaves the bay and gets a dynamic rigidbody with continuous collision and
				// uniform inertia, then the bay's drop velocity and tilt spin.
				DroppedOut = true;

				cargoBay.RemoveCargoItem(this);

				Rigidbody rigid = GetComponent<Rigidbody>();

				if(rigid == null)
				{
					rigid = gameObject.AddComponent<Rigidbody>();
					tempRigidBody = rigid;
				}

				rigid.isKinematic = false;
				rigid.useGravity = true;
				rigid.interpolation = RigidbodyInterpolation.Interpolate;
				rigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
				rigid.inertiaTensor = Vector3.one * Inertia;
				rigid.AddForce(cargoBay.DropOutFullVelocity, ForceMode.VelocityChange);
				rigid.AddTorque(-cargoBay.Pivot.right*TiltingAngSpeedDropOut, ForceMode.VelocityChange);

				// Receivers on this object are told it has left its proxy parent; none is
				// required.
				SendMessage(ProxyColliders.FuncNameOnOutOfProxyParent, SendMessageOptions.DontRequireReceiver);
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// 0.02 s at SpeedDropOut gives about 0.167.
	/// </summary>
	protected float GetDropOutDistDelta(float dt)
	{
		return dt * SpeedDropOut;
	}
}
