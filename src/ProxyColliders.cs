using System;
using UnityEngine;

/// <summary>
/// The walkable inside of a craft (cargo bay floor, walls), kept apart from the craft's own
/// rigidbody: a kinematic body on the proxy colliders layer that follows the linked craft every
/// physics step. Persons and cargo stand on it; LinkedRigid gives the velocity of its points.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class ProxyColliders : MonoBehaviour
{
	public enum ExtraPivotType
	{
		CargoBay = 0,
		Interior
	}

	[Serializable]
	public sealed class ExtraPivot
	{
		public ExtraPivotType Type;
		public Transform Trans;
	}

	/// <summary>
	/// Sent to an object that leaves the proxy it stood on (falls out of the cargo bay).
	/// </summary>
	public const string FuncNameOnOutOfProxyParent = "OnOutOfProxyParent";

	public ExtraPivot[] ExtraPivots;

	private Rigidbody ownRigid;
	private Transform linked;
	private Collider[] colliders;

	public Rigidbody LinkedRigid { get; private set; }
	public bool IsDisabled { get; private set; }


	private void Awake()
	{
		ownRigid = GetComponent<Rigidbody>();
		ownRigid.isKinematic = true;
		ownRigid.useGravity = false;
		colliders = GetComponentsInChildren<Collider>(true);
		foreach (Collider c in colliders)
			c.gameObject.layer = Useful.ProxyCollidersLayer;
		gameObject.layer = Useful.ProxyCollidersLayer;
	}


	public void Init(Transform linkedTransform, string proxyName)
	{
		linked = linkedTransform;
		LinkedRigid = linkedTransform != null ? linkedTransform.GetComponent<Rigidbody>() : null;
		if (!string.IsNullOrEmpty(proxyName))
			gameObject.name = proxyName;
		if (linked != null)
		{
			transform.position = linked.position;
			transform.rotation = linked.rotation;
		}
	}


	/// <summary>
	/// Follows the linked craft (called after its physics step).
	/// </summary>
	public void Refresh(float dt)
	{
		if (linked == null || IsDisabled)
			return;

		transform.position = linked.position;
		transform.rotation = linked.rotation;
	}


	/// <summary>
	/// A destroyed craft has no inside to walk on any more.
	/// </summary>
	public void DisableWhenDamaged()
	{
		IsDisabled = true;
		if (colliders == null)
			colliders = GetComponentsInChildren<Collider>(true);
		foreach (Collider c in colliders)
			c.enabled = false;
	}


	public Transform FindExtraPivot(ExtraPivotType type)
	{
		if (ExtraPivots == null)
			return null;
		foreach (ExtraPivot pivot in ExtraPivots)
		{
			if (pivot.Type == type)
				return pivot.Trans;
		}
		return null;
	}
}
