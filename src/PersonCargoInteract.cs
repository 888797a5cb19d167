using UnityEngine;

/// <summary>
/// Lets the person on foot interact with a piece of cargo (this object's CargoItem): when the
/// person is near and looks at one of its items, the game panel offers what can be done with it
/// (here: AIRDROP, when the item can be dropped from the aircraft's cargo bay).
/// </summary>
public class PersonCargoInteract : PersonInteraction
{
	[Space(5f)]
	public float MaxPersonDist = 8f;			// [m] farther away the person can't interact

	protected CargoItem cargoItem;


	protected override void Start()
	{
		base.Start();
		cargoItem = GetComponent<CargoItem>();
	}


	protected override void Update()
	{
		PersonUserInput crtPerson = Useful.UseCrtControllable as PersonUserInput;
		bool canInteract = crtPerson != null && crtPerson.State == ControlStatus.Active && !crtPerson.InParachuteMode
			&& (crtPerson.transform.position - transform.position).sqrMagnitude <= MaxPersonDist * MaxPersonDist;

		if (!canInteract)
		{
			if (areaType != TypeArea.Undefined)
			{
				ClearPanelInteraction(prevSelectedItem);
				ClearPanelInteraction(selectedItem);
				areaType = TypeArea.Undefined;
				selectedItem = null;
				prevSelectedItem = null;
			}
			person = crtPerson;
			return;
		}

		person = crtPerson;
		// the camera's ray tests (OnMainCamMoved) run from now on
		if (areaType == TypeArea.Undefined)
			areaType = TypeArea.Outside;

		if (CanTrySetNewInteraction())
		{
			if (!SetInteractionSelectedItem())
				ClearPanelInteraction(prevSelectedItem);
			prevSelectedItem = selectedItem;
		}
	}


	/// <summary>
	/// Shows the selected item on the panel with what can be done with it; false without a
	/// selected item.
	/// </summary>
	protected virtual bool SetInteractionSelectedItem()
	{
		if (selectedItem == null)
			return false;

		if (cargoItem != null && cargoItem.DroppableFromCargoBay)
		{
			gamePanel.SetInteraction(this, -1f, "AIRDROP", "OnDrop");
			if (Buttons.Count > 0)
				Buttons[0].EnableDisableFrontSprites(false);
		}
		else
			gamePanel.SetInteraction(this, -1f);
		return true;
	}


	/// <summary>
	/// The AIRDROP button: the item starts sliding out of the cargo bay (when it may now).
	/// </summary>
	protected void OnDrop()
	{
		if (cargoItem == null || !ValidateSelectedItem(CategoryItem.Other))
			return;

		if (cargoItem.StartDropOut())
		{
			Useful.PlayClickButtonSound();
			ClearPanelInteraction(selectedItem);
		}
	}


	private void ClearPanelInteraction(InteractiveItem item)
	{
		if (item == null || gamePanel == null)
			return;
		float dist;
		if (gamePanel.GetCrtInteractionItemId(out dist) == item.UniqueId)
			gamePanel.SetInteraction(null, -1f);
	}
}
