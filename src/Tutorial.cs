using UnityEngine;
using System;

/// <summary>
/// The message boxes of a training mission, shown one at a time on the game panel. Showing a box
/// sends its EnterMessages to the training module (e.g. "OnEnablePitchControl"); a box moves on
/// with its buttons or when the checkpoint it waits for is collected. Its buttons send their
/// events to the module (ExecuteButtonEvent), and animation events on this object reach the module
/// through OnAnimationEvent (ExecuteAnimationEvent).
/// </summary>
public class Tutorial : MonoBehaviour
{
	[Serializable]
	public class BoxButton
	{
		public GameObject Button;
		public int Event;			// 0: none
		public bool Next = true;	// the tutorial moves on to the next box
	}

	[Serializable]
	public class Box
	{
		public GameObject Container;
		public UILabel Message;
		public BoxButton[] Buttons = new BoxButton[0];
		public string[] EnterMessages = new string[0];
		public int AdvanceOnCheckpointId = -1;
		public string Animation;	// played on this tutorial's Animation while the box is shown

		public UILabel GetMessageLabel()
		{
			return Message;
		}
	}

	public Box[] Boxes = new Box[0];

	private ModTraining training;
	private int idxCrtBox = -1;


	public Box CurrentBox
	{
		get { return (idxCrtBox >= 0 && idxCrtBox < Boxes.Length) ? Boxes[idxCrtBox] : null; }
	}


	/// <summary>
	/// Moves the tutorial under the UI parent (keeping its local place) and shows the first box.
	/// </summary>
	public void Begin(ModTraining training, Transform uiParent)
	{
		this.training = training;
		if (uiParent != null)
		{
			Transform t = transform;
			Vector3 localPos = t.localPosition;
			Vector3 localScale = t.localScale;
			t.parent = uiParent;
			t.localPosition = localPos;
			t.localScale = localScale;
		}
		gameObject.SetActive(true);
		ShowBox(0);
	}


	/// <summary>
	/// Shows the box at idx and hides the others (past the last box, all are hidden).
	/// </summary>
	public void ShowBox(int idx)
	{
		idxCrtBox = idx;
		for (int i = 0; i < Boxes.Length; i++)
		{
			if (Boxes[i].Container != null)
			{
				Boxes[i].Container.SetActive(i == idx);
			}
		}

		Box box = CurrentBox;
		Animation anim = GetComponent<Animation>();
		if (anim != null)
		{
			anim.Stop();
			if (box != null && !string.IsNullOrEmpty(box.Animation))
			{
				anim.Play(box.Animation);
			}
		}
		if (box != null && training != null)
		{
			foreach (string message in box.EnterMessages)
			{
				training.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}


	public void OnCheckpointCollected(int checkpointId)
	{
		Box box = CurrentBox;
		if (box != null && box.AdvanceOnCheckpointId >= 0 && box.AdvanceOnCheckpointId == checkpointId)
		{
			ShowBox(idxCrtBox + 1);
		}
	}


	//
	// Callbacks
	//

	private void OnTutorialButton(GameObject sender)
	{
		Box box = CurrentBox;
		if (box == null)
		{
			return;
		}

		BoxButton button = Array.Find(box.Buttons, (BoxButton b) => b.Button == sender);
		if (button == null)
		{
			return;
		}

		Useful.PlayClickButtonSound();
		int boxShown = idxCrtBox;
		if (button.Event != 0 && training != null)
		{
			training.ExecuteButtonEvent(button.Event);
		}
		// The event may have moved the tutorial on already (or ended the mission).
		if (button.Next && this != null && idxCrtBox == boxShown)
		{
			ShowBox(idxCrtBox + 1);
		}
	}


	private void OnAnimationEvent(int idxAnimEvent)
	{
		if (training != null)
		{
			training.ExecuteAnimationEvent(idxAnimEvent);
		}
	}
}
