using UnityEngine;

/// <summary>
/// Base of the UI's menus and panels: each can be shown and hidden, and may have a tab checkbox in
/// the main menu (GetMenuCheckbox, null when it has none).
/// </summary>
public abstract class MenuBase : MonoBehaviour
{
	public abstract UICheckbox GetMenuCheckbox();


	public virtual void SetActive(bool value)
	{
		gameObject.SetActive(value);
	}
}
