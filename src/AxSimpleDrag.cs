using UnityEngine;

/// <summary>
/// Drag area (NGUI): turns the UI camera's OnPress(bool) and OnDrag(Vector2) on this object into
/// DragData sent to Receiver (e.g. OnPaning to the cameras or an aim controller, OnAPSpeed to the
/// autopilot panel). A press sends Start, each drag Normal with the move as a fraction of the
/// screen's height (times Sensitivity), and the release Ended, or EndedReset when the finger did not
/// move (a tap asks the receiver to go back to its defaults).
/// </summary>
public class AxSimpleDrag : MonoBehaviour
{
	public enum DragFlag
	{
		Start,
		Normal,
		Ended,
		EndedReset
	}

	public struct DragData
	{
		public DragFlag Flag;
		public float DeltaX;
		public float DeltaY;

		public DragData(DragFlag flag, float deltaX, float deltaY)
		{
			Flag = flag;
			DeltaX = deltaX;
			DeltaY = deltaY;
		}
	}

	public Useful.EventReceivers Receiver = new Useful.EventReceivers();
	public float Sensitivity = 1f;
	public bool ResetOnTap = true;

	protected bool pressed;
	protected bool moved;


	protected virtual void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			pressed = true;
			moved = false;
			Send(new DragData(DragFlag.Start, 0f, 0f));
		}
		else if (pressed)
		{
			pressed = false;
			Send(new DragData((!moved && ResetOnTap) ? DragFlag.EndedReset : DragFlag.Ended, 0f, 0f));
		}
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		if (delta.x == 0f && delta.y == 0f)
		{
			return;
		}
		moved = true;
		float scale = Sensitivity / Mathf.Max(1, Screen.height);
		Send(new DragData(DragFlag.Normal, delta.x * scale, delta.y * scale));
	}

	protected void Send(DragData dragData)
	{
		if (Receiver != null)
		{
			Receiver.SendMessage(dragData, gameObject);
		}
	}
}
