/*
 * Menu screen whose base class gets its checkbox from an assigned field.
 */
using UnityEngine;

public class MenuEmpty : MenuBaseMain {
    public UICheckbox MenuCheckbox;
    public override UICheckbox GetMenuCheckbox(){
        return MenuCheckbox;
    }
}
