using UnityEngine;

/// <summary>
/// One shelf of a MultiDrawerShelves: its tweener (a TweenPosition on the same object) slides it out
/// (tween factor 1, extended) and back (factor 0, retracted). Arrows turn with it.
/// </summary>
public class DrawerShelf : MonoBehaviour
{
	[SerializeField]
	private UITweener tweener;
	[Space(5f)]
	public Transform[] Arrows;
	public float ArrowsExtendedRotZ = 180f;
	public float ArrowsRetractedRotZ = 0f;


	public UITweener Tweener
	{
		get
		{
			if (tweener == null)
			{
				tweener = GetComponent<UITweener>();
			}
			return tweener;
		}
	}

	public bool IsExtended
	{
		get { return Tweener.tweenFactor >= 1f; }
	}

	public bool IsRetracted
	{
		get { return Tweener.tweenFactor <= 0f; }
	}

	/// <summary>
	/// True while extended or on its way out.
	/// </summary>
	public bool IsExtending
	{
		get
		{
			UITweener tw = Tweener;
			return tw.direction == AnimationOrTween.Direction.Forward && tw.tweenFactor > 0f;
		}
	}


	/// <summary>
	/// Stops the shelf at once, retracted (true) or extended (false).
	/// </summary>
	public void Reset(bool retracted)
	{
		Tweener.Reset(retracted ? 0 : 1);
		RotateArrows(!retracted);
	}

	public void ExtendRetract(bool extend, bool playSound)
	{
		UITweener tw = Tweener;
		bool there = extend ? IsExtended : IsRetracted;
		bool heading = (tw.direction == AnimationOrTween.Direction.Forward) == extend;
		// Already at that end and still, or already playing toward it: nothing to do.
		if (!(there && !tw.enabled) && !(tw.enabled && heading))
		{
			tw.Play(extend);
		}
		RotateArrows(extend);
		if (playSound)
		{
			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// The shelf's own button: retracts it when it is out or going out, extends it otherwise.
	/// </summary>
	public void OnExtendRetract()
	{
		ExtendRetract(!IsExtending, true);
	}

	void RotateArrows(bool extended)
	{
		if (Arrows == null)
		{
			return;
		}
		float rotZ = extended ? ArrowsExtendedRotZ : ArrowsRetractedRotZ;
		foreach (Transform arrow in Arrows)
		{
			if (arrow != null)
			{
				Useful.ChangeTransformLocalEulers(arrow, Useful.ElemName.Z, rotZ);
			}
		}
	}
}
