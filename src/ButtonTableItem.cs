using UnityEngine;

/// <summary>
/// A button made from a prefab for a UITable (e.g. an airport of the free flight menu, or one of
/// its start locations): it carries the object it stands for (Attachement) and may expand a
/// sub-table of its own (Expandable, played by BttnTween).
/// </summary>
public class ButtonTableItem : MonoBehaviour
{
	public UILabel Label;
	public UISprite Image;
	public UIButtonMessage BttnMessage;
	public UIButtonTween BttnTween;
	public Transform Expandable;

	public MonoBehaviour Attachement { get; private set; }


	/// <summary>
	/// Labels the button (null keeps its text), attaches the object, moves it under parent keeping
	/// its local scale, and makes a click send functionName to target (null keeps the message's
	/// own).
	/// </summary>
	public void Init(string label, MonoBehaviour attachement, Transform parent, GameObject target, string functionName)
	{
		Attachement = attachement;
		if (Label != null && label != null)
		{
			Label.text = label;
		}

		Transform t = transform;
		Vector3 localScale = t.localScale;
		t.parent = parent;
		t.localScale = localScale;
		t.localPosition = Vector3.zero;
		if (label != null)
		{
			name = label.Replace('\n', ' ');
		}

		if (BttnMessage != null)
		{
			if (target != null)
			{
				BttnMessage.target = target;
			}
			if (functionName != null)
			{
				BttnMessage.functionName = functionName;
			}
		}
	}


	public void SetImage(string spriteName, bool show)
	{
		if (Image != null)
		{
			Image.spriteName = spriteName;
			Image.gameObject.SetActive(show);
		}
	}


	/// <summary>
	/// Places the button at pos in a grid of the given columns: idx counts the buttons placed, pos
	/// moves on by stride.x along a row and to the next row (x back to 0, y by stride.y) after the
	/// last column.
	/// </summary>
	public void SetLocalPosition(ref Vector2 pos, Vector2 stride, ref int idx, int columns)
	{
		transform.localPosition = new Vector3(pos.x, pos.y, transform.localPosition.z);
		idx++;
		if (columns > 0 && idx % columns == 0)
		{
			pos.x = 0f;
			pos.y += stride.y;
		}
		else
		{
			pos.x += stride.x;
		}
	}
}
