/*
 * Common base for panel modules that show controls for one linked mechanism; subclasses implement
 * LinkTo and may override the empty input, mission and per-frame hooks.
 */
using UnityEngine;

public abstract class ModuleGameUI : MonoBehaviour
{
    public GameObject[] UIContainers;
    /// <summary>
    /// Set only by OneTimeInit; the helpers below and subclasses reading it need that call first.
    /// </summary>
    protected PanelGame gamePanel;

    public abstract void LinkTo(MonoBehaviour mechanism, bool missionOver = false);

	public virtual void OneTimeInit(PanelGame gamePanel)
    {
        this.gamePanel = gamePanel;
    }

    public virtual void EnableDisableInput(bool enable, bool inMainMenu)
    {
    }

    public virtual void AfterLinkToMission()
    {
    }

    public void SetCurrentUIMechanism(PanelGame.UIMechanism uiMechanism, bool useSpecialCamViews = false)
    {
        gamePanel.SetCurrentUIMechanism(uiMechanism, useSpecialCamViews);
    }

    public bool IsCurrentUIMechanism(PanelGame.UIMechanism uiMechanism)
    {
        return (gamePanel.CrtUIMechanism == uiMechanism);
    }

    public virtual void UpdateUI()
    {
    }

    public void ResetCamViews(CamPivot.Flavour specialFlavour = CamPivot.Flavour.Invalid, CamPivot.Category specialCateg = CamPivot.Category.Undefined)
    {
        gamePanel.ResetCamViews(null, specialFlavour, specialCateg);
    }
}
