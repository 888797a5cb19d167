/// <summary>
/// A page of the main menu, shown by its tab checkbox.
/// </summary>
public abstract class MenuBaseMain : MenuBase
{
}
