/*
 * Tracks DamagedPart components in a list and registers itself as Useful.UseDamagedPartsMng on
 * Awake. Status checks run at most once per UpdateInterval in Update, while physics refreshes run
 * every step through a callback added to Useful.UseFollowCams in Start. A negative status removes
 * the part's ammo target, deactivates the part and drops it from the list. A status of 1 registers
 * the part as an ammo target. Parts and wreck hit colliders are parented under a WrecksParent
 * object that is created on demand and destroyed by Clear.
 */
using System;
using UnityEngine;

public class DamagedPartsManager : MonoBehaviour {

  public Transform WrecksParent;
  [Space(5f)]
  public GameObject PrefabWreckHitColloder;


  private ArrayR<DamagedPart> parts;
  /// <summary>
  /// Seconds left until the next status pass. It starts at 0, so the first Update runs a pass.
  /// </summary>
  private float dtPile;
  public float PartsDefaultTimeAlive = 120f;
  public float PartsRandomAddedTimeAlive = 20f;
  public float UpdateInterval = 0.5f;


  /// <summary>
  /// Threshold passed to each part as the height below which it counts as under the map.
  /// </summary>
  public float YBelowTheMap { get { return Useful.UseOriginY - 100f; } }


  void Awake() {
    Useful.UseDamagedPartsMng = this;
    parts = new ArrayR<DamagedPart>(0, 64);
  }


  void Start() {
    Useful.UseFollowCams.AddFixedUpdateCallback( FixedUpdateCallback );
  }


  void Update() {
    float dt = Time.deltaTime;
    dtPile -= dt;
    if(dtPile > 0f)
      return;

    float yBelowEnv = YBelowTheMap;
    // Iterates backwards so that RemAt(i) does not shift an element that has not been visited yet.
    for(int i = parts.Count - 1; i >= 0; i--) {
      DamagedPart part = parts[i];
      int status = part.RefreshStatus(UpdateInterval, yBelowEnv);
      if(status < 0) {
        Useful.UseAmmoTargetsMng.RemTarget( part.IdxTarget );
        part.IdxTarget = -1;
        part.gameObject.SetActive(false);
        parts.RemAt(i);
      } else if(status == 1)
        part.IdxTarget = Useful.UseAmmoTargetsMng.AddTarget(part.gameObject, 0.1f);
    }

    // With UpdateInterval 0.5 at 60 fps, a pass runs about every 30 frames.
    dtPile = UpdateInterval;
  } // end of update()


  public void FixedUpdateCallback() {
    for(int i = parts.Count - 1; i >= 0; i--)
      parts[i].RefreshOnFixedUpdate();
  }


  public void Clear() {
    if(WrecksParent != null) {
      parts.Clear(true, true);
      Destroy(WrecksParent.gameObject);
      WrecksParent = null;
    }
  }


  public DamagedPart AddDamagedPart(GameObject objPart) {
    DamagedPart damaged = objPart.AddComponent<DamagedPart>();
    damaged.TimeAlive = PartsDefaultTimeAlive;
    AddDamagedPart(damaged);
    return damaged;
  }


  public void AddDamagedPart(DamagedPart part) {
    CreateWrecksParent();
    parts.Add(part);
    // UpdateInterval - dtPile is the time since the last pass; for example, 0.5 - 0.2 gives 0.3 s.
    // The part also gets extra lifetime drawn from [0, PartsRandomAddedTimeAlive].
    part.Register(WrecksParent, UpdateInterval - dtPile, UnityEngine.Random.Range(0f, PartsRandomAddedTimeAlive));
  }


  public void CreateWreckHitCollider(Vector3 position, Vector3 forward) {
    CreateWrecksParent();
    GameObject hitCollider = Instantiate(PrefabWreckHitColloder);
    Transform tHitCollider = hitCollider.transform;
    tHitCollider.position = position;
    tHitCollider.rotation = Quaternion.LookRotation(Useful.GetPlanarVector(forward, false));
    tHitCollider.parent = WrecksParent;
  }


  /// <summary>
  /// After Clear sets WrecksParent to null, the next add creates a fresh container under this
  /// object.
  /// </summary>
  private void CreateWrecksParent() {
    if(WrecksParent == null) {
      GameObject go = new GameObject("WRECKS_TEMP_OBJECT");
      WrecksParent = go.transform;
      WrecksParent.transform.parent = transform;
      WrecksParent.transform.localPosition = Vector3.zero;
    }
  }
}
