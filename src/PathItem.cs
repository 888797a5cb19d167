using UnityEngine;

// to be inherited by both the point and segment classes
public abstract class PathItem : MonoBehaviour		// MonoBehaviour for using a Transform showing the position and looking direction
{
	// if we should draw gizmos
	public static bool DrawGizmosAlways = false;
	// the last selected object in the editor, to force redraw it
	public static PathItem CrtSelectedInEditMode = null;

    // mostly for serialization purposes
    [HideInInspector]
    public int OperationMarker;

    // so we don't have to cache the transform
    public Vector3 Position {  get { return transform.position; } }
    /// <summary>
    /// Every call reads transform, so repeated calls in hot loops pay that cost each time.
    /// </summary>
    public Vector3 LocalPosition { get { return transform.localPosition; } }
    public Vector3 Forward { get {  return transform.forward; } }
    public abstract Path PathParent { get; }

	protected bool CanDrawGizmo()
	{
		return DrawGizmosAlways;
	}

	protected abstract Color SelectedGizmoColor { get; }
	protected abstract Color NormalGizmoColor { get; }

    public Color GetCurrentGizmoColor()
    {
        return this == CrtSelectedInEditMode ? SelectedGizmoColor : NormalGizmoColor;
    }

    /// <summary>
    /// Only items with the same parent path can be linked; null never can.
    /// </summary>
    public virtual bool CanLinkTo(PathItem other)
    {
        return other != null && PathParent == other.PathParent;
    }
}
