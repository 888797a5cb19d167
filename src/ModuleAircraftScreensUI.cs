/*
 * Links the HUD and the screens display to an aircraft, taken from the mechanism itself or from a
 * component on it, and shows the panel's containers only while one is found. The in-person button
 * appears only when a PersonPhysics controllable exists. OnViewDamageEffect passes damage data to
 * the DMG screen and switches to that screen when the damage carries a warning.
 */
using UnityEngine;

public class ModuleAircraftScreensUI : ModuleGameUI
{
    [Space(5)]
    public HeadsUpDisplay HUD;
    public HUDScreensDisplay ScreensDisplay;

    [Space(5)]
    public GameObject InPersonButton;

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        AircraftPhysics aircraft = null;

        if (mechanism != null)
        {
            aircraft = mechanism as AircraftPhysics;
            if (aircraft == null)
                aircraft = mechanism.GetComponent<AircraftPhysics>();
        }

        if (aircraft != null)
        {
            foreach (GameObject container in UIContainers)
                container.SetActive(true);

            InPersonButton.SetActive(gamePanel.FindControllablePhysSystem<PersonPhysics>() != null);
        }
        else
        {
            foreach (GameObject container in UIContainers)
                container.SetActive(false);
        }

        // Called even with null, so both displays unlink along with the panel.
        HUD.LinkToAircraft(aircraft);
        ScreensDisplay.LinkToAircraft(aircraft);
    }

    private void OnViewDamageEffect(Damageable.DamageData dmgData)
    {
        if ((dmgData.DamageType != Damageable.DamageType.None) && (dmgData.DamageType != Damageable.DamageType.OutRunway))
        {
            ScreenDMG dmgScreen = ScreensDisplay.FindScreen<ScreenDMG>();

            if (dmgScreen != null)
            {
                dmgScreen.SetViewOfDamage(dmgData);

                if (dmgData.WarnType != Damageable.WarningType.None)
                    ScreensDisplay.SwitchToScreen<ScreenDMG>(3.0f);
            }
        }
    }
}
