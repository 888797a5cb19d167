using System.Linq;
using UnityEngine;
using Xunit;

// The free-flight set-up, driven through the menu's buttons from the main menu.
public class FreeFlightTests : SceneTest {
  // Cargo aircraft with slippery runways, the 4x4 at the airport, the flatbed in the hold, night,
  // then the location chosen.
  [Theory]
  [InlineData("36")]
  [InlineData("Approach 36")]
  [InlineData("Turned OFF")]
  [InlineData("High Above")]
  public void StartSpawnsTheChoicesWhereChosen(string location) {
    Fly(location, 0f, Menu.AircraftItems[0].Button, Custom(FFParamType.ItemSlipperyRunways), Menu.VehicleItems[0].Button,
      Menu.VehicleItems[1].Button, Menu.VehicleLocInTransport, Menu.TimeOfDayItems[1].Button);

    Airport airport = SceneWorld.Airport;
    Path runway = airport.Runways[0].MainDir;
    Vector3 pos, euler = Vector3.zero;
    if (location == "36")
      pos = runway.FirstPoint.SegmentsOut[0].GetPosition(0.1f) + Vector3.down * 0.8f;
    else if (location == "Approach 36")
      pos = airport.Runways[0].Approaches.First(a => a.Segment.PathParent == runway).Location + Vector3.up * Menu.ApproachAddedAltitude;
    else if (location == "Turned OFF")
      airport.GetSpecialPosition(0, out pos, out euler);
    else
      pos = new Vector3(airport.transform.position.x, airport.TarmacHeight + Menu.HighAboveDistGnd, airport.transform.position.z);
    Mission mission = SceneWorld.FreeFlightMission;
    Transform aircraft = mission.CrtControllable.transform;
    Assert.Equal(ScenePrefabs.CargoAircraft, aircraft.name);
    Assert.True((aircraft.position - pos).magnitude < 0.01f, aircraft.position + " at " + location);
    if (location != "High Above")
      Assert.Equal(0f, Mathf.DeltaAngle(euler.y, aircraft.eulerAngles.y), 2);
    Assert.Contains(mission.Objects[0].Params, p => p.Value == "ItemSlipperyRunways Slippery");

    airport.GetSpecialPosition(1, out pos, out euler);
    Assert.True((mission.GetComponentOfMissionObject<Transform>(1).position - pos).magnitude < 0.01f);
    Assert.True((mission.GetComponentOfMissionObject<Transform>(2).position - aircraft.position).magnitude < 15f);
    Assert.True(Useful.UseTimeWeatherMng.IsNight);
    Assert.Same(mission, Useful.UseGamePanel.Mission);
    Assert.Equal(ControlStatus.Active, mission.CrtControllable.State);
    Seconds(0.5f);
    Assert.Equal(0, EngineLoop.ExceptionCount);
  }

  // The vehicle's placement buttons show with a vehicle's parameters only, until NOT USED.
  [Fact]
  public void VehiclePlacementShowsWithAVehicleOnly() {
    Seconds(0.1f);
    GameObject inTransport = Menu.VehicleLocInTransport.gameObject;
    Assert.False(inTransport.activeInHierarchy);
    Program.Click(Menu.VehicleItems[0].Button.gameObject);
    Assert.True(inTransport.activeInHierarchy);
    Program.Click(Menu.VehicleNotUsed.gameObject);
    Assert.False(inTransport.activeInHierarchy);
  }

  // The 4x4 alone in the hold keeps the place computed for it at the back of the bay.
  [Fact]
  public void The4x4AloneInTheHoldKeepsItsPlace() {
    Fly(null, 0f, Menu.VehicleItems[0].Button, Menu.VehicleLocInTransport);
    MissionsManager.VehiclePrepPrms bay = SceneMenus.MissionsMng.FindVehiclePrep(ScenePrefabs.CargoAircraft);
    float length = SceneMenus.MissionsMng.FindVehiclePrep(ScenePrefabs.Vehicle4x4).Length;
    Assert.Equal(bay.CargoMaxLongitude - (length + 0.8f) * 0.5f, Menu.VehicleItems[0].Params[0].GetFloatValue(), 3);
  }
}
