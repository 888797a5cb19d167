/*
 * Extends the aircraft controls panel for a gunship, adding a flight/gunship mode switch and a
 * forward-gun container that swaps places with the main controls. LinkTo runs the base link, then
 * routes the gun's fire button to the aircraft only when the aircraft carries a GunshipFireCtrl.
 * AfterLinkToMission resets the panel to flight mode with the main controls shown. The forward-gun
 * state is held by the UI itself, as whether the fire button's parent is active.
 */
using UnityEngine;

public class ModuleAircraftCtrlsUIGG : ModuleAircraftCtrlsUI
{
    [Space(10)]
    public UISprite FlightModeLight;
    public UISprite GunshipModeLight;

    [Space(5)]
    public UISprite MainCtrlsLight;
    public UISprite FwdGunLight;
    public UIButtonMessage FwdGunFireButton;
    public UILabel FwdGunAmmoLabel;

    private GunshipFireCtrl forwardGunCtrl;
    /// <summary>
    /// Reads the state from the hierarchy, so SwitchFwdGunContainer, which is the one place that
    /// sets that parent active, decides it.
    /// </summary>
    private bool IsFwdGunEnabled => FwdGunFireButton.transform.parent.gameObject.activeSelf;
    
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver)
    {
        base.LinkTo(mechanism, missionOver);

        // Stays null, leaving the fire button untargeted, when there is no aircraft or no gun
        // controller.
        GameObject mechanismObj = null;
        
        if (aircraft != null)
        {
            forwardGunCtrl = aircraft.GetComponent<GunshipFireCtrl>();
            if (forwardGunCtrl != null)
                mechanismObj = mechanism.gameObject;
        }
        else
            forwardGunCtrl = null;

        FwdGunFireButton.target = mechanismObj;
    }

    public override void AfterLinkToMission()
    {
        FlightModeLight.enabled = true;
        GunshipModeLight.enabled = false;

        SwitchFwdGunContainer(false);
    }

    public override void UpdateUI()
    {
        base.UpdateUI();

        if (forwardGunCtrl != null)
        {
            Turret forwardGun = forwardGunCtrl.GunFwdTransition.TurretForward;
            FwdGunAmmoLabel.text = forwardGun.CrtGun.AmmoCount.ToString();
        }
    }

    private void OnSwitchModes()
    {
        // An active aim mode is taken to mean gunship mode, so the switch returns to flight by
        // relinking controllable 0 with no mechanism type; otherwise it links the GunshipFireCtrl.
        bool trueIfChangeToFlightOrFalseIfGunship = (gamePanel.InAimMode != null);

        if (trueIfChangeToFlightOrFalseIfGunship)
        {
            gamePanel.LinkToControllable(idxControllable: 0, mechanismType: null);

            // After relinking, the forward gun's aim mode is applied again while its container is
            // shown.
            if (IsFwdGunEnabled && (forwardGunCtrl != null))
                forwardGunCtrl.SetCurrentAimMode(CamPivot.Category.Weapon, gamePanel.MarkDisplay);
        }
        else
            gamePanel.LinkToControllable(idxControllable: 0, mechanismType: typeof(GunshipFireCtrl));

        FlightModeLight.enabled = trueIfChangeToFlightOrFalseIfGunship;
        GunshipModeLight.enabled = !trueIfChangeToFlightOrFalseIfGunship;

        Useful.PlayClickButtonSound();
    }

    private void OnSwitchFwdGun()
    {
        bool trueIfChangeToFwdGunOrFalseIfChangeToMainCtrls = !IsFwdGunEnabled;
        SwitchFwdGunContainer(trueIfChangeToFwdGunOrFalseIfChangeToMainCtrls);

        // Showing the gun sets its aim mode, while returning to the main controls resets the
        // camera views.
        if (trueIfChangeToFwdGunOrFalseIfChangeToMainCtrls)
        {
            if (forwardGunCtrl != null)
                forwardGunCtrl.SetCurrentAimMode(CamPivot.Category.Weapon, gamePanel.MarkDisplay);
        }
        else
            gamePanel.ResetCamViews(null, CamPivot.Flavour.Invalid, CamPivot.Category.Undefined);

        Useful.PlayClickButtonSound();
    }

    private void SwitchFwdGunContainer(bool switchToGun)
    {
        FwdGunLight.enabled = switchToGun;
        FwdGunFireButton.transform.parent.gameObject.SetActive(switchToGun);

        MainCtrlsLight.enabled = !switchToGun;

		// The panning area steers the gun while it is shown; otherwise it steers the active aim
		// controller or, failing that, the cameras.
		if (switchToGun)
		{
            if (forwardGunCtrl != null)
                gamePanel.PaningArea.Receiver.ReceiverObject = forwardGunCtrl.gameObject;
		}
		else
		{
            AimController aim = gamePanel.InAimMode;
            gamePanel.PaningArea.Receiver.ReceiverObject = (aim != null) ? aim.gameObject : gamePanel.Cams.gameObject;
		}
    }
}
