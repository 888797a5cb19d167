using UnityEngine;

/// <summary>
/// A button that code hands out at run time (misc items, drawer shelves, person interactions): its
/// UIButtonMessage sends the function to the target, its label names the action, and its front
/// sprites light up to show a state (e.g. the current mode, lights on).
/// </summary>
public class ButtonGeneric : MonoBehaviour
{
	public UIButtonMessage BttnMessage;
	public UILabel Label;
	public UISprite BackSprite;
	public UISprite[] FrontSprites;

	protected UIWidget[] depthWidgets;
	protected int[] depthOffsets;


	/// <summary>
	/// Size of the button: its back sprite's scale, which is a sprite's size in NGUI 2.
	/// </summary>
	public Vector2 BttnSize
	{
		get
		{
			if (BackSprite != null)
			{
				Vector3 scale = BackSprite.transform.localScale;
				return new Vector2(scale.x, scale.y);
			}
			return Vector2.zero;
		}
	}


	void Awake()
	{
		FindMessage();
	}

	void FindMessage()
	{
		if (BttnMessage == null)
		{
			BttnMessage = GetComponentInChildren<UIButtonMessage>(true);
		}
	}

	public void EnableDisableFrontSprites(bool enable)
	{
		if (FrontSprites == null)
		{
			return;
		}
		foreach (UISprite sprite in FrontSprites)
		{
			if (sprite != null)
			{
				sprite.enabled = enable;
			}
		}
	}

	/// <summary>
	/// Points the button at target with function and label. An empty function or label keeps the
	/// one the button has (e.g. the mode buttons keep their inspector functions). A null target
	/// leaves the button unused, so it is hidden; any other shows it.
	/// </summary>
	public void SetInteraction(GameObject target, string function, string label)
	{
		FindMessage();
		if (BttnMessage != null)
		{
			BttnMessage.target = target;
			if (!string.IsNullOrEmpty(function))
			{
				BttnMessage.functionName = function;
			}
		}
		if (!string.IsNullOrEmpty(label) && Label != null)
		{
			Label.text = label;
		}
		gameObject.SetActive(target != null);
	}

	/// <summary>
	/// Puts the button's widgets at depth and above, keeping their order: the lowest widget (the
	/// back) gets depth, the others keep their distance from it.
	/// </summary>
	public void SetDepths(int depth)
	{
		if (depthWidgets == null)
		{
			depthWidgets = GetComponentsInChildren<UIWidget>(true);
			depthOffsets = new int[depthWidgets.Length];
			int minDepth = int.MaxValue;
			foreach (UIWidget widget in depthWidgets)
			{
				minDepth = Mathf.Min(minDepth, widget.depth);
			}
			for (int i = 0; i < depthWidgets.Length; i++)
			{
				depthOffsets[i] = depthWidgets[i].depth - minDepth;
			}
		}
		for (int i = 0; i < depthWidgets.Length; i++)
		{
			if (depthWidgets[i] != null)
			{
				depthWidgets[i].depth = depth + depthOffsets[i];
			}
		}
	}
}
