using UnityEngine;
using System;

/// <summary>
/// Doors of a vehicle's interior (cargo flat door, ramp...) with their buttons on the game panel.
/// A door opens and closes over OpenTime seconds, turning its leaf between its closed and open
/// local angles; a jammed door stays open and ignores its button.
/// </summary>
public class Interior : MonoBehaviour
{
	public enum DoorState
	{
		Closed,
		Opening,
		Open,
		Closing,
		JammedOpen
	}

	[Serializable]
	public class DoorOperation
	{
		public string Name;
		public string ButtonLabel;
		public Transform Leaf;
		public Vector3 ClosedLocalEuler;
		public Vector3 OpenLocalEuler;
		public float OpenTime = 3f;
		public DoorState CrtDoorState = DoorState.Closed;

		[HideInInspector]
		public float Progress;				// 0 closed, 1 open
		[HideInInspector]
		public ButtonGeneric Button;

		/// <summary>
		/// Starts opening a closed (or closing) door, closing an open (or opening) one; false for
		/// a jammed door.
		/// </summary>
		public bool Toggle()
		{
			switch (CrtDoorState)
			{
			case DoorState.Closed:
			case DoorState.Closing:
				CrtDoorState = DoorState.Opening;
				return true;
			case DoorState.Open:
			case DoorState.Opening:
				CrtDoorState = DoorState.Closing;
				return true;
			}
			return false;
		}

		public void Refresh(float dt)
		{
			float step = OpenTime > 0f ? dt / OpenTime : 1f;
			if (CrtDoorState == DoorState.Opening)
			{
				Progress = Mathf.Min(1f, Progress + step);
				if (Progress >= 1f)
				{
					CrtDoorState = DoorState.Open;
				}
			}
			else if (CrtDoorState == DoorState.Closing)
			{
				Progress = Mathf.Max(0f, Progress - step);
				if (Progress <= 0f)
				{
					CrtDoorState = DoorState.Closed;
				}
			}
			else
			{
				// Set from outside (e.g. jammed by the cargo, opened by a mission): show it at once.
				Progress = CrtDoorState == DoorState.Closed ? 0f : 1f;
			}

			if (Leaf != null)
			{
				Leaf.localRotation = Quaternion.Slerp(Quaternion.Euler(ClosedLocalEuler), Quaternion.Euler(OpenLocalEuler), Progress);
			}
		}
	}

	public const string StandardFlatDoorName = "Flat";
	public const string StandardRampDoorName = "Ramp";

	public DoorOperation[] Doors;


	/// <summary>
	/// The inside is seen through an open door, or from an interior view of this vehicle.
	/// </summary>
	public bool IsInteriorVisible
	{
		get
		{
			foreach (DoorOperation door in Doors)
			{
				if (door.CrtDoorState != DoorState.Closed)
				{
					return true;
				}
			}

			FollowCams cams = Useful.UseFollowCams;
			return cams != null && cams.CrtCamGategory == CamPivot.Category.Interior
				&& cams.CrtCamPivot.transform.IsChildOf(transform);
		}
	}


	public DoorOperation FindDoor(string doorName)
	{
		return Array.Find(Doors, (DoorOperation d) => d.Name == doorName);
	}


	/// <summary>
	/// Gives each door the next free button of the row (from count on), placed at xPos, yPos in
	/// its parent; count and xPos move on by one button each.
	/// </summary>
	public void AssignButtons(ButtonGeneric[] buttons, ref int count, ref float xPos, float yPos, float xDist)
	{
		foreach (DoorOperation door in Doors)
		{
			if (count >= buttons.Length)
			{
				door.Button = null;
				continue;
			}

			ButtonGeneric button = buttons[count];
			string label = string.IsNullOrEmpty(door.ButtonLabel) ? door.Name.ToUpperInvariant() + " DOOR" : door.ButtonLabel;
			button.SetInteraction(gameObject, "OnToggleDoor", label);
			button.transform.localPosition = new Vector3(xPos, yPos, button.transform.localPosition.z);
			door.Button = button;

			count++;
			xPos += xDist;
		}
	}


	private void Update()
	{
		float dt = Time.deltaTime;
		foreach (DoorOperation door in Doors)
		{
			door.Refresh(dt);
		}
	}


	//
	// Callbacks
	//

	private void OnToggleDoor(GameObject sender)
	{
		DoorOperation door = Array.Find(Doors, (DoorOperation d) => d.Button != null
			&& (d.Button.gameObject == sender || d.Button.BttnMessage.gameObject == sender));
		if (door != null && door.Toggle())
		{
			Useful.PlayClickButtonSound();
		}
	}
}
