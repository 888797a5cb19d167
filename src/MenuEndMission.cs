/*
 * End-of-mission screen built on the pause menu that labels the mission a success or failure from
 * the mission manager's MissionOver value and fills the outcome and earnings rows. Showing it also
 * repositions the rewarded-ads element and refreshes its mode.
 */
using UnityEngine;

public class MenuEndMission : MenuPauseMission {
    public GameObject NextLabel;
    public GameObject CancelLabels;
    /// <summary>
    /// Base activation runs first; ads are repositioned whether showing or hiding, but the mode
    /// refresh happens only when showing.
    /// </summary>
    public override void SetActive(bool value){
        base.SetActive(value);
        manager.RewardedAds.Reposition(this, value);
        if(value){
            manager.RefreshRewardedAdsMode();
        }
    }
    protected override void PopulateOnActivate(MissionsManager missionsMng, Mission mission){
        base.PopulateOnActivate(missionsMng, mission);
    }
    protected override void FillGeneralInfo(MissionsManager missionsMng, Mission mission){
        // Any positive MissionOver counts as success; zero or negative means failure and shows the
        // cancel labels instead.
        bool isSuccess = (missionsMng.MissionOver > 0);
        GeneralInfoLabel.text = isSuccess ? "LEVEL COMPLETED" : "LEVEL FAILED";
        NextLabel.SetActive(isSuccess);
        CancelLabels.SetActive(!isSuccess);
    }
    /// <summary>
    /// Rows 0, 1 and 4 are written, so both label arrays need at least five entries.
    /// </summary>
    protected override void FillLevelProgress(MissionsManager missionsMng, Mission mission){
        FillProgressOutcome(0, missionsMng);
        FillProgressItems(1, false, missionsMng);
        FillProgressEarnings(4, missionsMng);
    }
    private void FillProgressOutcome(int idx, MissionsManager missionsMng){
        ProgressDescrLabels[idx].text = "OUTCOME";
        ProgressValLabels[idx].text = missionsMng.MissionOver > 0 ? "SUCCESS" : "FAILURE";
    }
    private void FillProgressEarnings(int idx, MissionsManager missionsMng){
        ProgressDescrLabels[idx].text = "EARNINGS";
        // Zero or negative totals show as "0"; a total of 250 shows as "+250".
        ProgressValLabels[idx].text = (missionsMng.LatestEarningsTotal <= 0) ? "0" : string.Format("+{0}", missionsMng.LatestEarningsTotal);
    }
}
