using UnityEngine;

/// <summary>
/// The camera views (pivots) of an object; the follow cameras use them while it is controlled.
/// </summary>
public class CamViews : MonoBehaviour
{
	public CamPivot[] Pivots;


	public CamPivot FindCamPivotByFlavour(CamPivot.Flavour flavour)
	{
		foreach (CamPivot pivot in Pivots)
		{
			if (pivot != null && pivot.Flavo == flavour)
			{
				return pivot;
			}
		}
		return null;
	}


	/// <summary>
	/// The pivot of that category, preferring one of the given flavour; null when none has the
	/// category.
	/// </summary>
	public CamPivot FindCamPivotByCategory(CamPivot.Category category, CamPivot.Flavour flavour = CamPivot.Flavour.Invalid)
	{
		CamPivot found = null;
		foreach (CamPivot pivot in Pivots)
		{
			if (pivot != null && pivot.Categ == category)
			{
				if (pivot.Flavo == flavour)
				{
					return pivot;
				}
				if (found == null)
				{
					found = pivot;
				}
			}
		}
		return found;
	}
}
