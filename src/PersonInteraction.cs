/*
 * Lets a person pick out interactive parts of an aircraft or vehicle by looking at them. On the
 * first init, each inspector-configured item gets a category and area from its type, a parsed
 * title and integer values, squared sphere radii and a unique id. Start subscribes OnMainCamMoved
 * to camera moves. On each move, DetectArea sets the current area, and at most every 0.2 s a ray
 * from the camera is tested against the item spheres to choose selectedItem. Subclasses then use
 * CanTrySetNewInteraction and ValidateSelectedItem to decide what the game panel offers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public abstract class PersonInteraction : ExplicitInitBehaviour
{
  [Serializable]
  public sealed class InteractiveItem
  {
    public string Params;
    public TypeItem ItemType;
    [HideInInspector] public CategoryItem ItemCateg;
    [HideInInspector] public TypeArea AreaType;
    public Transform Container;
    public Vector4[] Spheres;
    [HideInInspector] public int[] Values;
    [HideInInspector] public int UniqueId;

    public bool IsPilotingSeat { get { return ItemType == TypeItem.CaptainSeat || ItemType == TypeItem.CopilotSeat; } }

    /// <summary>
    /// Called once per item from ExplicitInit. It relies on the numeric order of TypeItem, for
    /// example ParaDoor (11) is below EmergencyDoor (12), so it becomes a Border Door, while
    /// CockpitDoor (13) is at most InnerDoor (14), so it becomes an Inside Door.
    /// </summary>
    public void Init()
    {
      if (ItemType <= TypeItem.JumpSeat) {                                            //Cockpit seats
        ItemCateg = CategoryItem.Seat;
        AreaType = TypeArea.Cockpit;
      } else if (ItemType == TypeItem.FlightPanel) {                                  //FlightPanel
        ItemCateg = CategoryItem.Other;
        AreaType = TypeArea.Cockpit;
      } else if (ItemType < TypeItem.EmergencyDoor) {                                 //Border doors
        ItemCateg = CategoryItem.Door;
        AreaType = TypeArea.Border;
      } else if (ItemType <= TypeItem.PassengerSeat) {                                //Inside doors/seats
        ItemCateg = (ItemType <= TypeItem.InnerDoor) ? CategoryItem.Door : CategoryItem.Seat;
        AreaType = TypeArea.Inside;
      } else if (ItemType == TypeItem.CargoRamp) {                                    //CargoRamp
        ItemCateg = CategoryItem.Door;
        AreaType = TypeArea.Border;
      } else {                                                                        //Aircraft parts
        ItemCateg = (ItemType == TypeItem.Flaps) ? CategoryItem.Flaps :
                    (ItemType == TypeItem.Engine) ? CategoryItem.Engine : CategoryItem.Other;
        AreaType = TypeArea.Outside;
      }

      // The first entry becomes the title and the rest become Values. For example, entries
      // "Rear_Door", "2" and "7" give Params "Rear Door" and Values [2, 7].
      string[] inspParams = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
      Params = inspParams[0].Replace('_', ' ');
      int nrVals = inspParams.Length-1;
      Values = new int[nrVals];
      for (int k = 0; k < nrVals; k++) Values[k] = Useful.TryParseInt(inspParams[k+1]);

      for (int k = 0; k < Spheres.Length; k++) {
        Vector4 sphere = Spheres[k];
        // Radii are squared here so CheckRay can compare squared distances. This must run only
        // once, which the initialized guard in ExplicitInit ensures.
        sphere.w *= sphere.w;
        Spheres[k] = sphere;
      }
      UniqueId = NextUniqueId++;
    }

    /// <summary>
    /// Returns the distance along dir to the first sphere in array order that the ray passes
    /// through, not the nearest one, or -1 if none. The ray is tested in Container local space.
    /// areaType is a bit mask, so a mask of several TypeArea flags matches items in any of those
    /// areas.
    /// </summary>
    public float CheckRay(Vector3 pos, Vector3 dir, TypeArea areaType, float maxDist)
    {
      if ((areaType & AreaType) == 0) return -1f;
      pos = Container.InverseTransformPoint(pos);
      dir = Container.InverseTransformDirection(dir);

      foreach (Vector4 sphere in Spheres) {
        Vector3 sphereCenter = new Vector3(sphere.x, sphere.y, sphere.z);
        // This projects the sphere centre onto the ray. With the centre at (0,0,5), pos at the
        // origin and dir (0,0,1), dist is 5, the closest point is the centre itself, and the
        // sphere is hit.
        float dist = Vector3.Dot(sphereCenter - pos, dir);
        if (dist < 0f || dist > maxDist) continue;
        if (Vector3.SqrMagnitude(pos + dir*dist - sphereCenter) < sphere.w) return dist;
      }
      return -1f;
    }
  }

  [Serializable]
  public sealed class Area
  {
    public Transform CenterTrans;
    public Vector3 Extents;

    /// <summary>
    /// Treats Extents as half sizes of a box centred on CenterTrans in its local axes. Points
    /// exactly on a face count as inside.
    /// </summary>
    public bool CheckInside(Vector3 worldPos)
    {
      Vector3 localPos = CenterTrans.InverseTransformPoint(worldPos);
      if (localPos.x < - Extents.x || localPos.x >   Extents.x) return false;
      if (localPos.y < - Extents.y || localPos.y >   Extents.y) return false;
      if (localPos.z < - Extents.z || localPos.z >   Extents.z) return false;
      return true;
    }
  }

  /// <summary>
  /// The values are distinct powers of two so they can be combined and masked in CheckRay.
  /// </summary>
  public enum TypeArea : byte
  {
    Undefined =  0,
    Outside   =  1, //outside the aircraft (no doors inside, only other parts)
    Border    =  2, //on borders between outside and inside the aircraft
    Inside    =  4, //inside the aircraft
    Cockpit   =  8, //just inside cockpit
    CargoBay  = 16, //just inside cargo bay
  }

  public enum TypeItem
  {
    CaptainSeat   = 1,
    CopilotSeat   = 2,
    JumpSeat      = 3,
    FlightPanel   = 6,
    Door          = 10,
    ParaDoor      = 11,
    EmergencyDoor = 12,
    CockpitDoor   = 13,
    InnerDoor     = 14,
    PassengerSeat = 20,
    CargoRamp     = 25,
    Flaps         = 30,
    Spoilers      = 31,
    Ailerons      = 32,
    Elevator      = 33,
    Rudder        = 34,
    Engine        = 40,
    Gear          = 45,
    Strobes       = 50,
    RefuelingProbe = 55,
    Vehicle       = 150,
    Cargo         = 180,
  }

  public enum CategoryItem
  {
    Seat = 0,
    Door = 1,
    Flaps = 2,
    Engine = 3,
    Other = 4,
  }

  protected const float MaxDistIntersect = 100f;

  public InteractiveItem[] Items;
  [HideInInspector] public List<ButtonGeneric> Buttons;
  [HideInInspector] public UISlider Slider;
  [HideInInspector] public GameObject Lines;

  protected PersonUserInput person;
  protected FollowCams cams;
  protected PanelGame gamePanel;
  protected TypeArea areaType;
  protected InteractiveItem selectedItem;
  protected InteractiveItem prevSelectedItem;
  protected float distSelectedItem;
  protected Useful.EventReceivers evReceiverCamMove;
  protected float dtPile;
  protected static int NextUniqueId = 1;

  protected abstract void Update();

    public string SelectedItemTitle { get { return selectedItem != null ? selectedItem.Params : string.Empty; } }
    public int SelectedItemUniqueId { get { return selectedItem != null ? selectedItem.UniqueId : -1; } }
    public float DistSelectedItem { get { return distSelectedItem; } }
    /// <summary>
    /// Setting this to true stalls the countdown in OnMainCamMoved so no re-selection happens.
    /// Setting it to false makes the next camera move check at once.
    /// </summary>
    public bool FreezeInteraction { set { dtPile = value ? float.MaxValue : 0f; } }

  #region Init
    public override void ExplicitInit()
    {
      if (!initialized) {
        cams = Useful.UseFollowCams;
        gamePanel = Useful.UseGamePanel;
        foreach (InteractiveItem item in Items) item.Init();
        initialized = true;
      }
    }

    protected virtual void Start()
    {
      ExplicitInit();
      evReceiverCamMove = cams.AddEventReceiver(1, gameObject, "OnMainCamMoved");
    }

    protected virtual void OnDestroy()
    {
      cams.RemoveEventReceiver(1, evReceiverCamMove);
    }
  #endregion

  /// <summary>
  /// Selection is sticky: the previous item is re-tested first and kept while the ray still hits
  /// it. A full scan happens only after it is lost, so a closer item cannot replace a still-hit
  /// selection.
  /// </summary>
  protected void OnMainCamMoved(Camera mainCamera)
  {
    if (areaType == TypeArea.Undefined || person.InSpecialView) return;

    Vector3 camPos = cams.transform.position;
    Vector3 camFwd = cams.transform.forward;

    DetectArea(camPos);

    dtPile -= Time.deltaTime;
    if (dtPile <= 0f) {
      float maxDist;
      RaycastHit hitInfo;
      // Hitting proxy geometry caps the search at 2 m beyond the hit, so items farther behind a
      // surface are ignored.
      if (Physics.Raycast(camPos, camFwd, out hitInfo, MaxDistIntersect, 1<<Useful.ProxyCollidersLayer))
                maxDist = hitInfo.distance + 2f;
                else    maxDist = MaxDistIntersect;

      bool checkAll = true;
      if (selectedItem != null) { //check prev item first
        distSelectedItem = selectedItem.CheckRay(camPos, camFwd, areaType, maxDist);
        if (distSelectedItem < 0f)
          selectedItem = null;
        else
          checkAll = false;
      }
      if (checkAll) {
        distSelectedItem = float.MaxValue;
        foreach (InteractiveItem item in Items) {
          float newDist = item.CheckRay(camPos, camFwd, areaType, maxDist);
          // Using <= means that among equally distant hits, the later item in Items wins. If
          // nothing is hit, selectedItem stays null and distSelectedItem stays float.MaxValue.
          if (newDist >= 0f && newDist <= distSelectedItem) {
            selectedItem = item;
            distSelectedItem = newDist;
          }
        }
      }
      dtPile = 0.2f;
    }
  }

  /// <summary>
  /// The base version always reports Outside and ignores camPos and reset.
  /// </summary>
  protected virtual void DetectArea(Vector3 camPos, bool reset = false)
  {
    areaType = TypeArea.Outside;
    return;
  }

  /// <summary>
  /// Returns true whenever the selection differs from prevSelectedItem, including a change to null.
  /// For an unchanged, non-null selection, it returns true only if the panel is not already showing
  /// this item and either shows nothing (distance below 0) or shows something farther away.
  /// </summary>
  protected bool CanTrySetNewInteraction()
  {
    if (selectedItem != prevSelectedItem) return true;
    if (selectedItem == null) return false;
    float panelInteractionDist;
    int panelInteractionId = gamePanel.GetCrtInteractionItemId(out panelInteractionDist);
    if (panelInteractionId == selectedItem.UniqueId) return false;
    return panelInteractionDist < 0 || distSelectedItem < panelInteractionDist;
  }

  /// <summary>
  /// The default valIdx of -1 always passes the length check. Otherwise Values must hold index
  /// valIdx.
  /// </summary>
  protected bool ValidateSelectedItem(CategoryItem categ, int valIdx = -1)
  {
    return selectedItem != null && (selectedItem.ItemCateg == categ) && (valIdx < selectedItem.Values.Length);
  }
}
