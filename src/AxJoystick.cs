using System;
using UnityEngine;

/// <summary>
/// On-screen joystick (NGUI). The UI camera's OnPress(bool) and OnDrag(Vector2) on this object move
/// the thumb, and each change sends functionName to eventReceiver with the axis values as a Vector2
/// (e.g. ReceiveRollPitchInput, ReceiveYawInput, ReceiveThrottleInput, ReceiveZoomCamInput).
/// Each axis maps the thumb's travel, radius either side of the thumb's position in the scene, onto
/// minValues..maxValues (a throttle or zoom runs from 0 to 1, a stick from -1 to 1). On release, the
/// axes marked to recenter go back to the value 0.
/// </summary>
public class AxJoystick : MonoBehaviour
{
	/// <summary>
	/// A thumb that copies the main one while Active (e.g. one throttle lever per engine); when not
	/// Active it stays at the value 0.
	/// </summary>
	[Serializable]
	public class DrivenThumb
	{
		public Transform Thumb;
		[HideInInspector]
		public bool Active = true;

		[NonSerialized]
		public bool HasCenter;
		[NonSerialized]
		public Vector3 Center;
	}

	public GameObject eventReceiver;
	public string functionName = string.Empty;
	[Space(5f)]
	public Transform thumb;
	public float radius = 50f;
	public bool circular = true;
	public float dragScale = 1f;		// thumb's local units per screen pixel dragged
	public Vector2 minValues = new Vector2(-1f, -1f);
	public Vector2 maxValues = new Vector2(1f, 1f);
	public bool recenterX = true;
	public bool recenterY = true;
	[Space(5f)]
	public DrivenThumb[] drivenThumbs;

	protected bool initialized;
	protected Vector3 thumbCenter;
	protected Vector2 thumbOffset;
	protected Vector2 crtValues;
	protected bool xUsable = true;
	protected bool yUsable = true;


	protected virtual void Awake()
	{
		Init();
	}

	/// <summary>
	/// Runs once, from Awake or from the first call that needs it (a joystick under an inactive
	/// parent may be set before it wakes).
	/// </summary>
	protected void Init()
	{
		if (initialized)
		{
			return;
		}
		initialized = true;
		if (thumb != null)
		{
			thumbCenter = thumb.localPosition;
		}
		// The current values are those of a thumb sitting at its scene position.
		crtValues = OffsetToValues(Vector2.zero);
	}

	public void SetAlpha(float alpha)
	{
		foreach (UIWidget widget in GetComponentsInChildren<UIWidget>(true))
		{
			widget.alpha = alpha;
		}
		if (thumb != null && !thumb.IsChildOf(transform))
		{
			foreach (UIWidget widget in thumb.GetComponentsInChildren<UIWidget>(true))
			{
				widget.alpha = alpha;
			}
		}
	}

	/// <summary>
	/// Which axes the player can move: true makes the axis usable (the parameter names are those the
	/// callers use). A locked axis keeps its value and sends 0.
	/// </summary>
	public void SetAxis(bool xLocked, bool yLocked)
	{
		xUsable = xLocked;
		yUsable = yLocked;
	}

	/// <summary>
	/// Shows the values x and y (clamped to the axes' ranges). sendEvent also sends them to the
	/// receiver, as a drag would.
	/// </summary>
	public void CalculateAndSetThumbPos(float x, float y, bool sendEvent = false)
	{
		Init();
		crtValues = ClampValues(new Vector2(x, y));
		thumbOffset = ValuesToOffset(crtValues);
		ApplyThumbs();
		if (sendEvent)
		{
			SendValues();
		}
	}

	/// <summary>
	/// Puts the thumb back to the values 0, without telling the receiver.
	/// </summary>
	public void ResetThumbPos()
	{
		Init();
		crtValues = ClampValues(Vector2.zero);
		thumbOffset = ValuesToOffset(crtValues);
		ApplyThumbs();
	}

	protected virtual void LateUpdate()
	{
		// Driven thumbs follow their Active flag, which the panel sets every frame.
		ApplyDrivenThumbs();
	}


	//
	// NGUI callbacks
	//

	protected virtual void OnPress(bool isPressed)
	{
		Init();
		if (!isPressed)
		{
			// Release: the springy axes go back to 0, the others stay where they were left.
			Vector2 rest = ClampValues(Vector2.zero);
			if (recenterX)
			{
				crtValues.x = rest.x;
			}
			if (recenterY)
			{
				crtValues.y = rest.y;
			}
			thumbOffset = ValuesToOffset(crtValues);
			ApplyThumbs();
		}
		SendValues();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		Init();
		if (!xUsable && !yUsable)
		{
			return;
		}
		Vector2 offset = thumbOffset;
		if (xUsable)
		{
			offset.x += delta.x * dragScale;
		}
		if (yUsable)
		{
			offset.y += delta.y * dragScale;
		}
		thumbOffset = ClampOffset(offset);
		Vector2 values = OffsetToValues(thumbOffset);
		if (xUsable)
		{
			crtValues.x = values.x;
		}
		if (yUsable)
		{
			crtValues.y = values.y;
		}
		ApplyThumbs();
		SendValues();
	}


	//
	// Internals
	//

	protected void SendValues()
	{
		if (eventReceiver == null || string.IsNullOrEmpty(functionName))
		{
			return;
		}
		Vector2 sent = new Vector2(xUsable ? crtValues.x : 0f, yUsable ? crtValues.y : 0f);
		eventReceiver.SendMessage(functionName, sent, SendMessageOptions.DontRequireReceiver);
	}

	protected Vector2 ClampValues(Vector2 values)
	{
		values.x = Mathf.Clamp(values.x, Mathf.Min(minValues.x, maxValues.x), Mathf.Max(minValues.x, maxValues.x));
		values.y = Mathf.Clamp(values.y, Mathf.Min(minValues.y, maxValues.y), Mathf.Max(minValues.y, maxValues.y));
		return values;
	}

	protected Vector2 ClampOffset(Vector2 offset)
	{
		if (radius <= 0f)
		{
			return Vector2.zero;
		}
		if (circular)
		{
			float mag = offset.magnitude;
			if (mag > radius)
			{
				offset *= radius / mag;
			}
		}
		else
		{
			offset.x = Mathf.Clamp(offset.x, -radius, radius);
			offset.y = Mathf.Clamp(offset.y, -radius, radius);
		}
		return offset;
	}

	// E.g. a 0..1 throttle with radius 50: value 0 sits 50 below the centre, 1 sits 50 above.
	protected Vector2 ValuesToOffset(Vector2 values)
	{
		float nx = (minValues.x == maxValues.x) ? 0.5f : Mathf.InverseLerp(minValues.x, maxValues.x, values.x);
		float ny = (minValues.y == maxValues.y) ? 0.5f : Mathf.InverseLerp(minValues.y, maxValues.y, values.y);
		return new Vector2((nx * 2f - 1f) * radius, (ny * 2f - 1f) * radius);
	}

	protected Vector2 OffsetToValues(Vector2 offset)
	{
		if (radius <= 0f)
		{
			return ClampValues(Vector2.Lerp(minValues, maxValues, 0.5f));
		}
		float nx = Mathf.Clamp01((offset.x / radius + 1f) * 0.5f);
		float ny = Mathf.Clamp01((offset.y / radius + 1f) * 0.5f);
		return new Vector2(Mathf.Lerp(minValues.x, maxValues.x, nx), Mathf.Lerp(minValues.y, maxValues.y, ny));
	}

	protected void ApplyThumbs()
	{
		if (thumb != null)
		{
			thumb.localPosition = thumbCenter + new Vector3(thumbOffset.x, thumbOffset.y, 0f);
		}
		ApplyDrivenThumbs();
	}

	protected void ApplyDrivenThumbs()
	{
		if (drivenThumbs == null)
		{
			return;
		}
		Vector2 idleOffset = ValuesToOffset(ClampValues(Vector2.zero));
		foreach (DrivenThumb driven in drivenThumbs)
		{
			if (driven == null || driven.Thumb == null)
			{
				continue;
			}
			if (!driven.HasCenter)
			{
				driven.Center = driven.Thumb.localPosition;
				driven.HasCenter = true;
			}
			Vector2 offset = driven.Active ? thumbOffset : idleOffset;
			driven.Thumb.localPosition = driven.Center + new Vector3(offset.x, offset.y, 0f);
		}
	}
}
