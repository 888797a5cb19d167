/*
 * Handles occlusion shading and an optional blob shadow. Entering a trigger tagged "Occ" reads an
 * occlusion level from the character at index 4 of the collider's name and remembers that box.
 * Each Update then turns the position along the box's forward axis into a 0..1 occlusion blend,
 * which the Occluded entries apply by switching renderers to a common occluded material or to a
 * private copy. When blob shadows are on, a shadow surface is instantiated and rebuilt each frame
 * from height-grid triangles along the light direction. Up to four UV sets are projected from the
 * ShadowSlices. Mesh buffers are static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MatIllumOcc : MonoBehaviour {

  public ShadowSlice[] ShadowSlices;
  [Space(5f)]
  public GameObject PrefabShadowSurf;
  [Space(5f)]
  public float HalfLengthOcc;
  public float MaxRadiusOcc;
  public int OwnLevelOcclusion;
  public List<Occluded> OccludedParts;
  [Space(5f)]
  public float MaxDistProj = 500f;
  public float RadiusProj = 50f;
  public float YOffsetMin = 0.05f;
  public float YOffsetMax = 10f;
  public float FullOccLightStrength = 0.2f;
  public float FullOccAmbientStrength = 0.4f;
  private MeshFilter shadowMesh;
  private Damageable damageable;
  private PhysSystem physSystem;
  private const int IdxCharOccLevel = 4;
  private float crtOcclusion;
  private int levelOcclusion;
  private BoxCollider triggerOcc;
  private static ArrayR<Vector3> verts;
  private static ArrayR<Vector2>[] uvs;
  private static ArrayR<Color> colors;
  private static ArrayR<int> indices;
  private static ArrayR<Vector2> vec2D;
  /// <summary>
  /// Fixed bounds spanning a 20000-unit cube around the origin, where the shadow object is placed,
  /// whatever the vertices are.
  /// </summary>
  private static readonly Bounds StandardBounds = new Bounds(Vector3.zero, Vector3.one * 20000f);
  private readonly static string OcclusionTag = "Occ";


  /// <summary>
  /// A positive OwnLevelOcclusion overrides the level taken from a trigger.
  /// </summary>
  public int LevelOcclusionOnChildren {
    get { return OwnLevelOcclusion > 0 ? OwnLevelOcclusion : levelOcclusion; }
  }


  void Start() {
    // From here on, a null PrefabShadowSurf is what disables the shadow path.
    if(!Useful.BlobSahdows) PrefabShadowSurf = null;
    if(PrefabShadowSurf != null) {
      GameObject go = Instantiate(PrefabShadowSurf);
      go.transform.parent = Useful.UseTempMissionTransform;
      shadowMesh = go.GetComponent<MeshFilter>();
      shadowMesh.mesh = new Mesh();
      TimeWeatherManager wthrMng = Useful.UseTimeWeatherMng;
      // Shadow alpha is the light's shadow strength mapped into [0, 0.75].
      float lightStrength = Mathf.Lerp(0f, 0.75f, wthrMng.MainLight.shadowStrength);
      Color outerMatColor = Useful.ChangeColorElements(wthrMng.GetAmbientLightColorScaled(0.2f),
          Useful.ColorElemName.A, lightStrength);
      go.GetComponent<Renderer>().sharedMaterial.color = outerMatColor;

      damageable = GetComponent<Damageable>();
      physSystem = GetComponent<PhysSystem>();
      // The first instance that uses shadows allocates the buffers, with one UV buffer for each
      // mesh UV channel.
      if(verts == null) {
        verts = new ArrayR<Vector3>(0, 64);
        uvs = new ArrayR<Vector2>[4];
        for(int i = 0; i < 4; i++)
          uvs[i] = new ArrayR<Vector2>(0, 64);
        colors = new ArrayR<Color>(0, 64);
        indices = new ArrayR<int>(0, 128);
        vec2D = new ArrayR<Vector2>(0, 64);
      }
    }

    // check invalid ranges
    if(MaxRadiusOcc < HalfLengthOcc)
      MaxRadiusOcc = HalfLengthOcc;
  }


  void Update() {
    UpdateOcclusion();

    if(PrefabShadowSurf != null) {
      // Once the object is destroyed, the shadow is hidden and this component is disabled, which
      // stops occlusion updates too.
      if(damageable != null && damageable.IsDestroyed) {
        shadowMesh.gameObject.SetActive(false);
        enabled = false;
        return;
      }
      UpdateShadowMesh();
    }
  } // end of update()


  private void UpdateShadowMesh() {
    float yOffset;
    if(physSystem != null) {
      // With MaxDistProj 500 and a ground distance of 250.5, cLevel is 0.5 and yOffset is about
      // 5.03.
      float cLevel = Mathf.InverseLerp(1f, MaxDistProj, physSystem.GroundDist);
      yOffset = Mathf.Lerp(YOffsetMin, YOffsetMax, cLevel);
    } else
      yOffset = YOffsetMin;

    Transform tLightDir = Useful.UseTimeWeatherMng.LimitedLightDir;
    Vector3 lightDir = tLightDir.forward;
    // GetTriangles fills verts and indices. If it returns false, the shadow is hidden.
    if(Useful.UseHeightGrid.GetTriangles(transform.position, lightDir,
        MaxDistProj, RadiusProj, yOffset, float.MinValue, verts, indices)) {
      Vector3 lightPos = tLightDir.position;
      shadowMesh.gameObject.SetActive(true);
      shadowMesh.transform.position = Vector3.zero;

      Mesh m = shadowMesh.sharedMesh;
      m.vertices = verts.GetDataCopy();

      // Full occlusion lowers the alpha to 0.1.
      Color color = new Color(1f, 1f, 1f, 1f - crtOcclusion*0.9f);
      colors.ClearCount();
      vec2D.ClearCount();
      foreach(Vector3 v in verts) {
        // Light-space x and y give each vertex's position on a plane perpendicular to the light.
        Vector3 vRotated = tLightDir.InverseTransformPoint(v);
        vec2D.Add( new Vector2(vRotated.x, vRotated.y) );
        colors.Add(color);
      }

      // Slice i fills UV set i: uv, uv2, uv3, and uv4 for every index from 3 on.
      for(int i = 0; i < ShadowSlices.Length; i++) {
        ArrayR<Vector2> auxUVs = uvs[i];
        auxUVs.ClearCount();
        ShadowSlice ss = ShadowSlices[i];
        Transform tSlice = ss.ChooseSliceTransform(lightDir, lightPos);
        if(tSlice != null) {
          Vector3 net = tLightDir.InverseTransformPoint( tSlice.position );
          Vector2 origin = new Vector2(net.x, net.y);
          net = tLightDir.InverseTransformDirection(tSlice.right);
          Vector2 sliceRight = new Vector2(net.x, net.y) * tSlice.localScale.x;
          net = tLightDir.InverseTransformDirection(tSlice.up);
          Vector2 sliceUp = new Vector2(net.x, net.y) * tSlice.localScale.y;
          foreach(Vector2 v in vec2D) {
            // Solves origin + u·sliceRight + v·sliceUp = vertex. Adding 0.5 maps the scaled slice
            // to [0,1], so a vertex at the slice origin gets (0.5, 0.5).
            Vector2 crtUV = Useful.SolveTwoEquationsTwoUnknowns(
                sliceRight.x, sliceUp.x, v.x - origin.x,
                sliceRight.y, sliceUp.y, v.y - origin.y
            );
            crtUV.x += 0.5f;
            crtUV.y += 0.5f;
            auxUVs.Add(crtUV);
          }
        } else {
          // Zeros keep one UV entry per vertex when the slice is not usable.
          for(int j = verts.Count - 1; j >= 0; j--)
            auxUVs.Add(Vector2.zero);
        }
        Vector2[] uvCopy = auxUVs.GetDataCopy();
        if(i == 0)
          m.uv = uvCopy;
        else if(i == 1)
          m.uv2 = uvCopy;
        else if(i == 2)
          m.uv3 = uvCopy;
        else
          m.uv4 = uvCopy;
      }
      m.colors = colors.GetDataCopy();
      m.triangles = indices.GetDataCopy();
      m.bounds = StandardBounds;
    } else {
      shadowMesh.gameObject.SetActive(false);
    }
  }


  /// <summary>
  /// The first OccludedParts entry holds the livery material.
  /// </summary>
  public Material GetLiveryMaterial() {
    return OccludedParts[0].SharedMaterial;
  }


  public void SetNewLiveryMaterial(string nameLivery) {
    Material lvmaterial = Useful.UseMatManager.GetLiveryMaterial(nameLivery);
    if(lvmaterial != null) {
      OccludedParts[0].ReplaceSharedMaterial(lvmaterial);
    }
  }


  /// <summary>
  /// The default of -1 derives the blend: 0 for level 0, otherwise 1.
  /// </summary>
  public void SetOccluded(int levelOcclusion, float crtOcclusion = -1) {
    this.levelOcclusion = levelOcclusion;
    this.crtOcclusion = (crtOcclusion >= 0f) ?
        crtOcclusion : (levelOcclusion == 0 ? 0 : 1);
    ApplyOcclusion(true);
  }


  void OnOutOfProxyParent() {
    SetOccluded(0, -1f);
  }


  void OnTriggerEnter(Collider collider) {
    if(collider == triggerOcc || !CheckUsableOccluder(collider))
      return;

    // The level is the numeric value of the character at IdxCharOccLevel in the collider name.
    int crtLevelOcc = (int) char.GetNumericValue(collider.name, IdxCharOccLevel);
    // A trigger is accepted when no level is set or its level does not exceed the current one, and
    // only if it is above OwnLevelOcclusion.
    if(levelOcclusion == 0 || levelOcclusion >= crtLevelOcc) {
      if(OwnLevelOcclusion < crtLevelOcc) {
        levelOcclusion = crtLevelOcc;
        triggerOcc = collider as BoxCollider;
      }
    }
  }


  private bool CheckUsableOccluder(Collider collider) {
    if(collider.tag != OcclusionTag)
      return false;
    return true;
  }


  private void ApplyOcclusion(bool tryUseCommonMat = false) {
    if(crtOcclusion <= 0f) {
      foreach(Occluded occluded in OccludedParts)
        occluded.RemoveOccMaterial();
    } else {
      float lightOcc = Mathf.Lerp(1f, FullOccLightStrength, crtOcclusion);
      // Level 5 at full blend gives an ambient of Lerp(1, 0.4, 0.5) = 0.7 and a light value of
      // 0.2.
      float ambLevel = Mathf.InverseLerp(1f, 9f, levelOcclusion);
      float ambientOccMain = Mathf.Lerp(1f, FullOccAmbientStrength, ambLevel);
      float ambientOcc = Mathf.Lerp(1f, ambientOccMain, crtOcclusion);

      foreach(Occluded occluded in OccludedParts)
        occluded.SetOcclusion(tryUseCommonMat, lightOcc, ambientOcc);
    }
  }


  private void UpdateOcclusion() {
    // either aircrafts, tanks
    if(triggerOcc == null || (physSystem != null && physSystem.Mobility == PhysSystem.MobilityState.Immobilized))
      return;

    float oldOcclusion = crtOcclusion;
    float radBox = triggerOcc.size.z * 0.5f;

    Transform tOccTrigger = triggerOcc.transform;
    // If HalfLengthOcc is 5 and the box depth is 10, the blend runs from -10 to 10, so dist 0
    // gives 0.5.
    float dist = Vector3.Dot(tOccTrigger.forward, transform.position - tOccTrigger.position);
    crtOcclusion = Mathf.InverseLerp(-(HalfLengthOcc + radBox), HalfLengthOcc + radBox, dist);

    // Beyond the radius the trigger is released. The level is cleared only on the unoccluded side,
    // where the blend is 0.
    bool removeOcc = Mathf.Abs(dist) > MaxRadiusOcc + radBox;
    if(removeOcc) {
      if(crtOcclusion <= 0f) {
        levelOcclusion = 0;
      }
      triggerOcc = null;
      ApplyOcclusion(true);
    } else if(crtOcclusion != oldOcclusion)
      ApplyOcclusion();
  } // end updateOcclusion


  [Serializable]
  public sealed class ShadowSlice {
    public Transform Trans;
    public Transform TransAux;
    public float DotMinLimit = 0.2f;


    /// <summary>
    /// With two transforms, the one farther along the light is used. Null is returned when the
    /// slice is near edge-on, with |dot| ≤ DotMinLimit.
    /// </summary>
    public Transform ChooseSliceTransform(Vector3 lightDir, Vector3 lightPos) {
      Transform tProj;
      if(TransAux != null) {
        float proj = Vector3.Dot(Trans.position - lightPos, lightDir);
        float projAux = Vector3.Dot(TransAux.position - lightPos, lightDir);
        tProj = proj > projAux ? Trans : TransAux;
      } else if(Trans != null) {
        tProj = Trans;
      } else {
        return null;
      }

      float dot = Mathf.Abs(Vector3.Dot(lightDir, tProj.forward));
      return (dot > DotMinLimit) ? tProj : null;
    }
  }




  [Serializable]
  public sealed class Occluded {
    // 'OccludedPart' members
    [HideInInspector]
    public Material OccMaterial;
    public Material SharedMaterial;
    public bool CanCreateCommonMaterial;
    public Renderer[] AffectedRenderers;


    /// <summary>
    /// If the manager returns a common material, the renderers switch to it and any private copy is
    /// destroyed. Otherwise a private copy is made once and its occlusion parameters are updated.
    /// </summary>
    public void SetOcclusion(bool tryUseCommonMat, float lightOcc, float ambientOcc) {
      Material tryToUseMat = null;
      if(tryUseCommonMat) {
        tryToUseMat = Useful.UseMatManager.GetOccludedMaterial( SharedMaterial,
            lightOcc, ambientOcc, CanCreateCommonMaterial );
        if(tryToUseMat != null)
          RemoveOccMaterial(tryToUseMat);
      }
      if(OccMaterial == null && tryToUseMat == null) {
        OccMaterial = new Material(SharedMaterial);
        foreach(Renderer r in AffectedRenderers)
          r.sharedMaterial = OccMaterial;
      }

      if(OccMaterial != null)
        CommonMatManager.SetMaterialOcclusion(OccMaterial, SharedMaterial, lightOcc, ambientOcc);
    } // end of 'SetOcclusion'


    /// <summary>
    /// Renderers fall back to SharedMaterial unless another material is given, and any private copy
    /// is destroyed.
    /// </summary>
    public void RemoveOccMaterial(Material resetToMaterial = null) {
      if(resetToMaterial == null)
        resetToMaterial = SharedMaterial;
      foreach(Renderer r in AffectedRenderers)
        r.sharedMaterial = resetToMaterial;
      if(OccMaterial != null) {
        UnityEngine.Object.Destroy(OccMaterial);
        OccMaterial = null;
      }
    }


    public void ReplaceSharedMaterial(Material newSharedMaterial) {
      SharedMaterial = newSharedMaterial;
      RemoveOccMaterial(newSharedMaterial);
    }




    /// <summary>
    /// Swap-removes renderers whose material differs from SharedMaterial, so their order is not
    /// preserved.
    /// </summary>
    public void EditorPopulateAffectedRenderers(MatIllumOcc matIllumOcc) {
      Renderer[] r = matIllumOcc.GetComponentsInChildren<Renderer>(true);
      int length = r.Length;
      for(int i = length - 1; i >= 0; i--)
        if(r[i].sharedMaterial != SharedMaterial) {
          r[i] = r[length - 1];
          length--;
        }

      AffectedRenderers = new Renderer[length];
      Array.Copy(r, AffectedRenderers, length);
    }
  }
}
