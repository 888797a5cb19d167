using UnityEngine;

/// <summary>
/// Joystick with no fixed place (NGUI): it starts where the finger goes down on its area, shown by
/// spritePressPos. Dragging sends functionName to eventReceiver with the offset from that point
/// divided by radius (a Vector2 within the unit circle, e.g. ReceiveMoveInput, ReceiveRotateInput);
/// releasing sends Vector2.zero.
/// </summary>
public class AxFloatingJoystick : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName = string.Empty;
	[Space(5f)]
	public UISprite spritePressPos;		// where the finger went down
	public UISprite spriteDragPos;		// where the finger is now (optional)
	public float radius = 60f;
	public float dragScale = 1f;		// local units per screen pixel dragged

	protected Vector2 offset;
	protected Vector3 pressLocalPos;


	public Vector2 Value
	{
		get { return radius > 0f ? offset / radius : Vector2.zero; }
	}


	protected virtual void OnPress(bool isPressed)
	{
		offset = Vector2.zero;
		if (isPressed)
		{
			// A pixel-perfect NGUI 2 root works in pixels centred on the screen; the sprites' parent
			// is taken to sit at the screen's centre.
			Vector3 mouse = Input.mousePosition;
			pressLocalPos = new Vector3(mouse.x - Screen.width * 0.5f, mouse.y - Screen.height * 0.5f, 0f);
			if (Useful.UseTouchControls)
			{
				ShowSprite(spritePressPos, pressLocalPos);
				ShowSprite(spriteDragPos, pressLocalPos);
			}
		}
		else
		{
			HideSprite(spritePressPos);
			HideSprite(spriteDragPos);
		}
		SendValue();
	}

	protected virtual void OnDrag(Vector2 delta)
	{
		offset += delta * dragScale;
		if (radius > 0f && offset.magnitude > radius)
		{
			offset *= radius / offset.magnitude;
		}
		if (spriteDragPos != null && spriteDragPos.gameObject.activeSelf)
		{
			spriteDragPos.transform.localPosition = pressLocalPos + new Vector3(offset.x, offset.y, 0f);
		}
		SendValue();
	}

	protected void SendValue()
	{
		if (eventReceiver == null || string.IsNullOrEmpty(functionName))
		{
			return;
		}
		eventReceiver.SendMessage(functionName, Value, SendMessageOptions.DontRequireReceiver);
	}

	void ShowSprite(UISprite sprite, Vector3 localPos)
	{
		if (sprite != null)
		{
			sprite.gameObject.SetActive(true);
			sprite.transform.localPosition = localPos;
		}
	}

	void HideSprite(UISprite sprite)
	{
		if (sprite != null)
		{
			sprite.gameObject.SetActive(false);
		}
	}
}
