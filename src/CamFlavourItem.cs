using UnityEngine;

/// <summary>
/// One slot of the settings' camera order list: shows the flavour it holds. The up and down arrow
/// buttons are its children (see MenuSettings.MoveCamFlavour).
/// </summary>
public class CamFlavourItem : MonoBehaviour
{
	public UILabel Label;
	public string InvalidText = "- NOT USED BELOW -";
	public float UnusedAlpha = 0.5f;


	/// <summary>
	/// afterInvalid marks the slots from the first Invalid on (flavours not cycled in game);
	/// justMoved highlights the slot a flavour was just moved into.
	/// </summary>
	public void SetFlavour(UIManager manager, CamPivot.Flavour flavour, bool afterInvalid, bool justMoved)
	{
		if (Label == null)
		{
			return;
		}

		Label.text = flavour == CamPivot.Flavour.Invalid ? InvalidText : CamPivot.GetFlavourName(flavour);
		if (justMoved)
		{
			Label.color = manager.ImportantColor;
		}
		else
		{
			Label.color = flavour == CamPivot.Flavour.Invalid ? manager.WarningColor : manager.NormalColor;
		}
		Label.alpha = (afterInvalid && flavour != CamPivot.Flavour.Invalid) ? UnusedAlpha : 1f;
	}
}
