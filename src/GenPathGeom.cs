/*
 * Builds path polylines of GenPointGeom points in the XZ plane, then gives them altitudes. Each
 * Create method clears or appends to the single static Points buffer and returns that same buffer,
 * so a later call overwrites what an earlier one returned. The geometry uses straight steps plus
 * arcs made of 20-degree steps around circle centers placed one radius to the side. After that,
 * ComputeDistances stores horizontal gaps and ComputeAltitudes ramps the height within the slope
 * limits. Path is a MonoBehaviour that gathers PathSegments reachable from FirstPoint into a
 * linked list, searches them for the closest projection of a position, and adds points and
 * segments.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public struct ChasePointCollision
{
    public Vector3 PosOnSegment;			// the exact point of collision, inside the path
    public Vector3 DirSegment;			// direction of the segment that has been collided with
    public float DistFromAgent;			// distance from the agent position when computed
    /// <summary>
    /// A zero DirSegment means no collision, so a default-initialized struct reports false.
    /// </summary>
    public bool HasCollided { get { return DirSegment != Vector3.zero; } }
}

public static class GenPathGeom
{
	/// <summary>
	/// 18 steps of RotAngle make 360 degrees, so every arc loop below covers at most one full
	/// circle.
	/// </summary>
	public const int NumDivs = 18;
	/// <summary>
	/// In degrees; each arc point is this far around its circle from the previous one.
	/// </summary>
	public const float RotAngle = 20;
	public const float MaxSlopeUp = 0.45f;			// maximum climbing slope
	public const float MaxSlopeDown = 0.55f;			// maximum descending slope
	public const float SlopeChangeUp = 0.15f;			// slope change per point when climbing
	public const float SlopeChangeDown = 0.18f;			// slope change per point when descending
	/// <summary>
	/// In the shown code it is read only by ComputeAltitudes, as the minimum length of a straight
	/// extension and the length of the closing segment.
	/// </summary>
	public const float MinDist = 100;					// this one is very important! pretty much determines everything

	/// <summary>
	/// Caps how many straight subdivision points are added near the start, which leaves room for
	/// the slope ramp in ComputeAltitudes.
	/// </summary>
	private const int NumPointsForStartSlope = 10;

	/// <summary>
	/// Shared output buffer, reused by every Create method; points are reference objects, so
	/// editing one edits the buffer.
	/// </summary>
	public static ArrayR<GenPointGeom> Points = new ArrayR<GenPointGeom>(0, 64);

	/// <summary>
	/// Length of one 20-degree arc step, scaled by mode: 0 gives the full step, 1 gives 70% of it
	/// and any other value 26%. For radius 300: 104.7, 73.3 and 27.2.
	/// </summary>
	public static float GetStandardLength(int arc0Min1Ends2, float radius)
	{
		float arcLen = RotAngle * Mathf.Deg2Rad * radius;
		return arc0Min1Ends2 == 0 ? arcLen : arc0Min1Ends2 == 1 ? arcLen * 0.7f : arcLen * 0.26f;
	}

	public static ArrayR<GenPointGeom> CreateTurnPath
	(
		Vector3 startPos, Vector3 startDir, float endAltitude, Vector3 endDir,
		float radius,
		float distPrep, float distTotal, float slopeCoef
	)
	{
		// Builds a path in order: start point, optional straight prep, an arc toward endDir,
		// straight filler, altitudes, then any remaining straight distance.
		Points.ClearCount();

		//============================================================================================
		// PREPARE INITIAL POINT
		GenPointGeom pg = new GenPointGeom(startPos, startDir, 0, false);
		Points.Add(pg);
		// add at least one straight line segment to improve velocity curve
		bool infiniteDist = distTotal == float.MaxValue;
		// The prep point is added only when the prep is longer than the minimum step, so very
		// short prep segments are not created.
		if (distPrep > GetStandardLength(1, radius))
		{
			distTotal -= distPrep;
			pg = new GenPointGeom(pg.P + pg.V * distPrep, pg.V);
			Points.Add(pg);
		}

		//============================
		// ADD PATH SUBDIVISION POINTS
		int firstSubdivide = Points.Count;
		Vector3 planarEndDir = Useful.GetPlanarVector(endDir);
		// A point 20000 units along the end direction stands in for a target at infinity, so the
		// turn stops once the heading roughly matches endDir.
		Vector3 planarFarSideCenter = startPos + planarEndDir * 20000;
		float midDist = GetStandardLength(0, radius);
		// The side takes the opposite sign of the cross product with that far point, and it
		// chooses both the circle center and the rotation direction.
		float side = -Mathf.Sign(pg.CrossWithSidePoint(planarFarSideCenter));
		Vector3 sideCtr = pg.GetSidePos(side * radius);
		TurnToward(sideCtr, side, planarFarSideCenter, radius);

		// count the number of new points, subtract their distance
		distTotal -= (Points.Count - firstSubdivide - 1) * midDist;
		pg = Points.LastElement;	// newly added last subdivide point

		// Straight points are added along the end direction until there are 10 points or the
		// distance budget is used up.
		while (Points.Count < NumPointsForStartSlope && distTotal > 0)
		{
			pg = new GenPointGeom(pg.P + planarEndDir * midDist, planarEndDir);
			Points.Add(pg);
			distTotal -= midDist;
		}

		// Distances must exist before altitudes, because ComputeAltitudes multiplies each
		// HDistNext by the slope. A turnParam of 0 makes any extension straight.
		ComputeDistances(0);
		ComputeAltitudes(startDir, endAltitude, 0, slopeCoef, 0, true, false);
		// This point is added after the altitude pass, so the slope pass does not adjust it.
		if (distTotal > 0)
		{
			// create a point along the plane, relative to last point
			float amt = infiniteDist ? 5000 : distTotal;
			pg = new GenPointGeom(Points.LastElement.P + planarEndDir * amt, planarEndDir, 0, false);
			Points.Add(pg);
		}
		return Points;
	}

	public static ArrayR<GenPointGeom> CreateGoToPath
	(
		Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir,
		float radius,
		float distPrep, float slopeCoef, bool append = false
	)
	{
		//============================================================================================
		// SET INITIAL POINTS
		int indexFrom;
		GenPointGeom pgDummy;
		// Append mode keeps the existing points. It changes the height of the shared last point in
		// place, because GenPointGeom is a class.
		if (!append || Points.Count == 0)
		{
			Points.ClearCount();
			indexFrom = 0;
			pgDummy = new GenPointGeom(startPos, startDir, 0, false);
			Points.Add(pgDummy);
		}
		else
		{
			// Distances and altitudes are recomputed from the old last point onward.
			indexFrom = Points.Count - 1;
			pgDummy = Points.LastElement;
			pgDummy.P.y = startPos.y;
		}

		GenPointGeom pgEnd = new GenPointGeom(endPos, endDir, 0, false);
		// The end is flattened to the start height so all turn geometry stays planar. The real
		// height comes back later through endPos.y.
		pgEnd.P.y = startPos.y;

		float startSide = 0;
		float endSide;
		float distSqLeft, distSqRight;
		float radiusSq = radius * radius;
		// 1.21 is 1.1 squared, which compares distances against a radius widened by 10%.
		float radiusSqWide = radiusSq * 1.21f;
		float stdDist = GetStandardLength(0, radius);
		float minDist = GetStandardLength(1, radius);
		// The prep is forced to at least one standard step.
		if (distPrep < stdDist)
			distPrep = stdDist;

		//==========================
		// CREATE PREP POINTS, until far enough from the target
		do
		{
			// The inner loop uses up the prep length. After that distPrep is not positive, so each
			// extra outer pass adds a single step until the point is at least 100 units
			// (sqrMagnitude 10000) from the end.
			do
			{
				pgDummy = new GenPointGeom(pgDummy.P + pgDummy.V * stdDist, pgDummy.V);
				Points.Add(pgDummy);
				distPrep -= stdDist;
			} while (distPrep > 0);
		} while ((pgDummy.P - pgEnd.P).sqrMagnitude < 10000);

		Vector3 leftCtr = pgDummy.GetSidePos(-radius);
		Vector3 rightCtr = pgDummy.GetSidePos(radius);

		if (endDir != Vector3.zero)
		{
			Vector3 endLeftCtr = pgEnd.GetSidePos(-radius);
			Vector3 endRightCtr = pgEnd.GetSidePos(radius);

			// choose the starting turn side
			float dotLeft = -pgEnd.DotWithSidePoint(leftCtr);
			float dotRight = -pgEnd.DotWithSidePoint(rightCtr);
			// If exactly one start center is behind the end, that side is taken. If both or
			// neither are, startSide stays 0 and the tangent test below decides.
			if (dotLeft > 0)
			{
				if (dotRight <= 0)
					startSide = -1;
			}
			else if (dotRight > 0)
				startSide = 1;

			if (startSide == 0)
			{
				Vector3 tangentLeft = endLeftCtr + radius * Useful.RotateVectorInPlane90(endLeftCtr - pgDummy.P, 1).normalized;
				Vector3 tangentRight = endRightCtr + radius * Useful.RotateVectorInPlane90(endRightCtr - pgDummy.P, -1).normalized;
				distSqLeft = Mathf.Min((leftCtr - tangentLeft).sqrMagnitude, (leftCtr - tangentRight).sqrMagnitude);
				distSqRight = Mathf.Min((rightCtr - tangentLeft).sqrMagnitude, (rightCtr - tangentRight).sqrMagnitude);
				// The side whose center is nearer to an end circle tangent point wins. If that
				// center is within 1.1 radii of the end point, the opposite side is used.
				if (distSqLeft < distSqRight)
					startSide = (leftCtr - pgEnd.P).sqrMagnitude < radiusSqWide ? 1 : -1;
				else
					startSide = (rightCtr - pgEnd.P).sqrMagnitude < radiusSqWide ? -1 : 1;
			}

			// choose the ending turn side
			Vector3 startCtr = startSide < 0 ? leftCtr : rightCtr;
			Vector3 startTangent;
			// Beyond 4 radii (16 * radiusSq) the aim is the tangent point on the start circle that
			// faces the end. Closer than that, the circle center itself is used.
			if ((pgDummy.P - pgEnd.P).sqrMagnitude > radiusSq * 16)
				startTangent = startCtr + radius * Useful.RotateVectorInPlane90(startCtr - pgEnd.P, startSide).normalized;
			else
				startTangent = startCtr;
			distSqLeft = (endLeftCtr - startTangent).sqrMagnitude;
			distSqRight = (endRightCtr - startTangent).sqrMagnitude;
			// The nearer end circle is picked. Its side is only switched to match startSide when
			// the two circles overlap within 1.1 radii.
			if (distSqLeft < distSqRight)
				endSide = startSide == -1 || (endLeftCtr - startCtr).sqrMagnitude > radiusSqWide ? -1 : 1;
			else
				endSide = startSide == 1 || (endRightCtr - startCtr).sqrMagnitude > radiusSqWide ? 1 : -1;
			Vector3 endCtr = endSide < 0 ? endLeftCtr : endRightCtr;

			// Arcs around the start circle until the end circle sits about one radius to the side
			// of the heading.
			TurnFromTo(startCtr, startSide, endCtr, endSide, radius);
			pgDummy = Points.LastElement;
			Vector3 toEnd = pgEnd.P - pgDummy.P;
			// Clamped to 0.1 so the normalization below never divides by zero.
			float distToEnd = Mathf.Max(0.1f, toEnd.magnitude);
			// 0.96 is about 16 degrees. When both the heading and the direction to the end are
			// within it, a straight run replaces the final arc.
			if (Vector3.Dot(pgDummy.V, pgEnd.V) > 0.96f && Vector3.Dot(pgDummy.V, toEnd / distToEnd) > 0.96f)
			{
				// already aligned, go straight to the end
				EnsureNotTooCloseAndSubdivide(pgEnd, minDist, stdDist, NumPointsForStartSlope + indexFrom, distToEnd);
			}
			else
			{
				Vector3 toTangent = pgDummy.P - endCtr;
				float invLen = 1 / toTangent.magnitude;
				// Rotates the center-to-point vector by acos(r/d) to reach the tangent touching
				// point. For d = 2r that is 60 degrees. The result is then scaled to unit length.
				toTangent = Useful.RotateVectorInPlane(toTangent, endSide * Mathf.Acos(radius * invLen) * Mathf.Rad2Deg) * invLen;
				GenPointGeom pgTangent = new GenPointGeom(endCtr + toTangent * radius, toTangent, endSide, false);
				// Subdivides the straight run to the tangent point, with the point limit offset by
				// indexFrom so appended paths get the same budget.
				EnsureNotTooCloseAndSubdivide(pgTangent, minDist, stdDist, NumPointsForStartSlope + indexFrom);
				// Arcs around the end circle until the end position is abeam, then places the end
				// point or replaces the last point when it is closer than minDist.
				TurnFromTo(endCtr, endSide, pgEnd.P, radius);
				EnsureNotTooClose(pgEnd, minDist, true);
			}
		}
		else
		{
			// With no end direction, the nearer circle is chosen. When the target lies within 1.1
			// radii of that circle's center, the opposite side is used, because turning on that
			// side would keep circling the target.
			distSqLeft = (leftCtr - pgEnd.P).sqrMagnitude;
			distSqRight = (rightCtr - pgEnd.P).sqrMagnitude;
			if (distSqLeft < distSqRight)
				startSide = distSqLeft <= radiusSqWide ? 1 : -1;
			else
				startSide = distSqRight <= radiusSqWide ? -1 : 1;
			TurnToward(startSide < 0 ? leftCtr : rightCtr, startSide, pgEnd.P, radius);
			pgDummy = Points.LastElement;
			EnsureNotTooCloseAndSubdivide(pgEnd, minDist, stdDist, NumPointsForStartSlope + indexFrom);
			// The end point's heading becomes the arrival direction. It is edited in place,
			// because the same object is now in Points.
			pgEnd.V = (pgEnd.P - pgDummy.P).normalized;
			endSide = startSide;
		}

		ComputeDistances(indexFrom);
		// A nonzero turnParam lets ComputeAltitudes keep circling on the end side until the
		// altitude is reached.
		ComputeAltitudes(startDir, endPos.y, endSide * radius, slopeCoef, indexFrom, true, false);
		return Points;
	}

	public static ArrayR<GenPointGeom> CreateSpiralPath
	(
		Vector3 startPos, Vector3 startDir,
		float endAltitude, float side,
		float radius,
		float distPrep, float slopeCoef
	)
	{
		Points.ClearCount();
		GenPointGeom pgDummy = new GenPointGeom(startPos, startDir, 0, false);
		Points.Add(pgDummy);
		// The next two lines split side into its sign and its magnitude. Mathf.Sign(0) is 1, so a
		// side of 0 turns positive with magnitude 0.
		float absSide = side;
		side = Mathf.Sign(side);
		absSide *= side;
		GenPointGeom pgSrc;
		// For |side| up to 0.5, the source point sits 2 radii away, rotated 45 to 135 degrees off
		// the heading. For example, 0.25 gives 90 degrees, straight to the side.
		if (absSide <= 0.5f)
		{
			float fwdLerpAngle = Mathf.Lerp(45, 135, absSide * 2);
			pgSrc = new GenPointGeom(pgDummy.P + Useful.RotateVectorInPlane(pgDummy.V, side * fwdLerpAngle) * radius * 2, pgDummy.V);
		}
		else
			pgSrc = new GenPointGeom(pgDummy.P, pgDummy.V);
		float stdDist = GetStandardLength(0, radius);
		float minDist = GetStandardLength(1, radius);
		if (distPrep < stdDist)
			distPrep = stdDist;
		do
		{
			pgDummy = new GenPointGeom(pgDummy.P + pgDummy.V * stdDist, pgDummy.V);
			Points.Add(pgDummy);
			distPrep -= stdDist;
		} while (distPrep > 0);

		// These are the circle centers beside the end of the prep and beside the source point.
		Vector3 sidePosS = pgDummy.GetSidePos(side * radius);
		Vector3 sidePosC = pgSrc.GetSidePos(side * radius);

		TurnFromTo(sidePosS, side, sidePosC, side, radius);
		// Only when |side| is above 0.9 does the path continue onto the source circle. Otherwise
		// the altitude pass adds no points and cuts the path once the altitude is reached.
		bool canSpiral = absSide > 0.9f;
		if (canSpiral)
		{
			pgDummy = Points.LastElement;
			Vector3 toTangent = pgDummy.P - sidePosC;
			float invLen = 1 / toTangent.magnitude;
			toTangent = Useful.RotateVectorInPlane(toTangent, side * Mathf.Acos((radius * invLen)) * Mathf.Rad2Deg) * invLen;
			GenPointGeom newPg = new GenPointGeom(sidePosC + toTangent * radius, toTangent, side, false);
			Points.Add(newPg);
			TurnFromTo(sidePosC, side, pgSrc.P, radius);
			EnsureNotTooClose(pgSrc, minDist, true);
		}

		ComputeDistances(0);
		ComputeAltitudes(startDir, endAltitude,  side * radius, slopeCoef, 0, canSpiral,  !canSpiral);
		return Points;
	}

	/// <summary>
	/// Steps around fromCenter for at most 18 steps. It stops without adding the point where the
	/// side-normalized cross with toCenter rises through negCross while toCenter lies ahead, which
	/// puts toCenter about one radius sideways.
	/// </summary>
	private static void TurnFromTo(Vector3 fromCenter, float fromSide, Vector3 toCenter, float toSide, float radius)
	{
		GenPointGeom pg = Points.LastElement;
		float turnParam = fromSide * radius;
		float negCross = -turnParam * toSide;
		float poCross = pg.CrossWithSidePoint(toCenter) * fromSide * 1.01f;
		for(int i = 0; i < NumDivs; ++i)
		{
			pg = pg.GetRotatedPointGeom(RotAngle, turnParam, fromCenter);
			float crossVal = pg.CrossWithSidePoint(toCenter) * fromSide;
			if(crossVal >= negCross && poCross <= negCross && pg.DotWithSidePoint(toCenter) >= 0)
				break;
			poCross = crossVal;
			Points.Add(pg);
		}
	}

	/// <summary>
	/// Stops when toPos goes from ahead or abeam (dot &gt;= 0) to abeam or behind (dot &lt;= 0).
	/// The crossing point is not added.
	/// </summary>
	private static void TurnFromTo(Vector3 fromCenter, float fromSide, Vector3 toPos, float radius)
	{
		GenPointGeom pg = Points.LastElement;
		float turnParam = fromSide * radius;
		float oldDot = pg.DotWithSidePoint(toPos);
		for(int i = 0; i < NumDivs; ++i)
		{
			pg = pg.GetRotatedPointGeom(RotAngle, turnParam, fromCenter);
			float dot = pg.DotWithSidePoint(toPos);
			if(dot <= 0 && oldDot >= 0)
				break;
			oldDot = dot;
			Points.Add(pg);
		}
	}

	/// <summary>
	/// Stops at the first point that has toPos ahead and on the fromSide side, and does not add
	/// that point. If no such point is found, a full circle of 18 points is added.
	/// </summary>
	private static void TurnToward(Vector3 fromCenter, float fromSide, Vector3 toPos, float radius)
	{
		GenPointGeom pg = Points.LastElement;
		float turnParam = fromSide * radius;
		for(int i = 0; i < NumDivs; ++i)
		{
			pg = pg.GetRotatedPointGeom(RotAngle, turnParam, fromCenter);
			float dot = pg.DotWithSidePoint(toPos);
			if(dot > 0)
			{
				float crossVal = pg.CrossWithSidePoint(toPos) * fromSide;
				if(crossVal >= 0)
					break;
			}
			Points.Add(pg);
		}
	}

	/// <summary>
	/// Returns false when pgNew is closer than minDistPoints to the last point. With canAdd it
	/// replaces the last point in that case and appends it otherwise; without canAdd it is a pure
	/// test.
	/// </summary>
	private static bool EnsureNotTooClose(GenPointGeom pgNew, float minDistPoints, bool canAdd = false)
	{
		if(Vector3.Distance(Points.LastElement.P , pgNew.P) < minDistPoints)
		{
			if(canAdd)
				Points.LastElement = pgNew;
			return false;
		}
		if(canAdd)
		{
			Points.Add(pgNew);
		}
		return true;
	}

	/// <summary>
	/// A dirLength of -1 means the length is measured here. A gap at or below minDistPoints
	/// replaces the last point instead of adding one.
	/// </summary>
	private static void EnsureNotTooCloseAndSubdivide(GenPointGeom pgNew, float minDistPoints, float stdDistPoints, int minNumPointsSubdivide, float dirLength = -1)
	{
		GenPointGeom pgLast = Points.LastElement;
		var newDir = pgNew.P - pgLast.P;
		if(dirLength < 0)
			dirLength = newDir.magnitude;
		if(dirLength > minDistPoints)
		{
			// Intermediate steps continue only while more than std + min remains, so the final gap
			// is at least minDist. For example, std 104.7, min 73.3, length 400 gives three steps
			// and a last gap of 85.9.
			if (Points.Count < minNumPointsSubdivide && dirLength > stdDistPoints + minDistPoints)
			{
				newDir /= dirLength;
				do
				{
					pgLast = new GenPointGeom(pgLast.P + newDir * stdDistPoints, newDir);
					Points.Add(pgLast);
					dirLength -= stdDistPoints;
				} while (Points.Count < minNumPointsSubdivide && dirLength > stdDistPoints + minDistPoints);
			}
			Points.Add(pgNew);
		}
		else 
			Points.LastElement = pgNew;
	}

	/// <summary>
	/// Each point stores its horizontal distance to the following point. The loop starts at
	/// startIdx + 1 so point startIdx gets its value too.
	/// </summary>
	private static void ComputeDistances(int startIdx = 0)
	{		
		for(int i = startIdx + 1; i < Points.Count; ++i)
		{
			Points[i - 1].ComputeDistToNext(Points[i]);
		}
	}
	/// <summary>
	/// Walks forward from startIdx. At each point the slope moves one step toward the climb or
	/// descent, clamped to the maximum, and the height grows by slope times the previous gap. For a
	/// level start going up with slopeCoef 1 and gaps of 100, the slopes are 0.15, 0.30, 0.45 and
	/// the heights rise by 15, 45 and 90.
	/// </summary>
	private static void ComputeAltitudes(Vector3 startDir, float endAltitude,
		float turnParam, float slopeCoef, int startIdx = 0,  bool canAddPoints = true, bool stopWhenAltitudeReached = false)
	{
		// Fewer than two points leave nothing to slope.
		if (Points.Count - startIdx < 2)
			return;
		// The start slope is the tangent of the start direction: vertical over horizontal length.
		float slopeCur = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
		float altitude = Points[startIdx].P.y;			// start altitude
		float goingUp = endAltitude - altitude >= 0 ? 1 : -1;
		float altDist = goingUp * (endAltitude - altitude);	// altitude to get higher/lower
		float distMaxSlope = (goingUp >= 0 ? MaxSlopeUp : MaxSlopeDown) * slopeCoef;	// maximum absolute slope overall
		float distSlopeChange = goingUp * slopeCoef * (goingUp >= 0 ? SlopeChangeUp : SlopeChangeDown);	// we can change slope reasonably
		int i = startIdx + 1, k;
		for (; ; )
		{
			if (altDist > 0)
			{
				slopeCur = Mathf.Clamp(slopeCur + distSlopeChange, -distMaxSlope, distMaxSlope);		// limit the absolute slope
				float alt = Points[i - 1].HDistNext * slopeCur;
				altDist -= alt * goingUp;
				// On overshoot the height is snapped exactly to endAltitude and the slope returns
				// to 0 for all later points.
				if (altDist <= 0)
				{
					slopeCur = 0;
					altitude = endAltitude;
				}
				else
					altitude += alt;
			}
			else
			{
				slopeCur = 0;
			}
			Points[i].ModifyAltitude(altitude);
			// The exact float comparison holds because the height was assigned endAltitude itself.
			// The points after i are then dropped.
			if (stopWhenAltitudeReached && altitude == endAltitude)
			{
				Points.RemLast(Points.Count - i - 1);
				break;
			}
			++i;
			// At the end of the points, if height remains and adding is allowed, the path is
			// extended and the loop continues on the new points.
			if (i >= Points.Count)
			{
				if (altDist > 0 && canAddPoints)
				{
					GenPointGeom pgLast = Points.LastElement;
					if (turnParam != 0)
					{
						// Circling adds one full 18-point circle around the side center, then
						// fills in the distances of the new points.
						Vector3 ctr = pgLast.GetSidePos(turnParam);
						for (k = 0; k < NumDivs; ++k)
						{
							pgLast = pgLast.GetRotatedPointGeom(RotAngle, turnParam, ctr);
							Points.Add(pgLast);
						}
						ComputeDistances(i - 1);
					}
					else
					{
						// This leg covers the remaining height at the current slope, less half a
						// MinDist at maximum slope, with a minimum of MinDist. For altDist 300,
						// slope 0.45 and coef 1: (300 - 22.5) / 0.45 = 616.7.
						float dist = Mathf.Max((altDist - MinDist * distMaxSlope * 0.5f) / (slopeCur * goingUp), MinDist);
						pgLast.HDistNext = dist;
						Vector3 denv = pgLast.V;
						Vector3 pos = pgLast.P + denv * dist;
						pgLast = new GenPointGeom(pos, denv, 0);
						pgLast.HDistNext = MinDist;
						Points.Add(pgLast);
						pgLast = new GenPointGeom(pos + denv * MinDist, denv, 0);
						Points.Add(pgLast);
					}
				}
				else
					break;
			}
		}
	}
	/// <summary>
	/// Counts how many standard steps it takes the slope to swing past level to the opposite sign,
	/// then returns twice that distance, signed by the target direction. A start tan of 0.3 with
	/// step -0.18 takes 2 steps and returns -4 * std. It gives up after 50 steps.
	/// </summary>
	public static float ComputeDistToFlat(Vector3 startDir, float radius)
	{
		float addDist = 0;
		float distSlopeChange = GetStandardLength(0, radius);	// we can change slope reasonably
		float startTan = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
		float targetSgn = -Mathf.Sign(startTan);
		float distMaxSlope = targetSgn >= 0 ? MaxSlopeUp : MaxSlopeDown;
		float distSlopeChange2 = targetSgn * (targetSgn >= 0 ? SlopeChangeUp : SlopeChangeDown);	// we can change slope reasonably
		int k = 50;
		while (Mathf.Sign(startTan) != targetSgn)
		{
			startTan = Mathf.Clamp(startTan + distSlopeChange2, -distMaxSlope, distMaxSlope);		// limit the absolute slope
			addDist += distSlopeChange;
			--k;
			if(k < 0)
			{
				Debug.LogWarning("ComputeDistToFlat error");
				break;
			}
		}
		return (addDist + addDist) * targetSgn;
	}

	public static ArrayR<GenPointGeom> CreateOrbitEx
	(
		Vector3 startPos, Vector3 startDir, Vector3 center, float radiusIn, float radiusOut,
		out int indexLoopBack
	)
	{
		// Builds an orbit in three phases, all sharing a budget of 500 iterations: an outer-radius
		// approach, an inner-radius circle until the center sits far enough to the side, and an
		// inward spiral. A closing circle follows.
		float minDist = GetStandardLength(0, radiusIn);
		int limit = 500;
		int phaseEllipse = 0, phaseCircular = 0, phaseFlatten = 0;
		Points.ClearCount();
		GenPointGeom pgEll = new GenPointGeom(startPos, startDir);
		// The path is kept at the center's height.
		pgEll.P.y = center.y;
		Points.Add(pgEll);
		float dot = pgEll.DotWithSidePoint(center);
		float oldDot = dot;
		float cross = pgEll.CrossWithSidePoint(center);
		// first, we have to get it closer in an ellipse
		if (dot > 0 && cross > 0)
		{
			Vector3 sideCtr = pgEll.GetSidePos(radiusOut);
			do
			{
				pgEll = pgEll.GetRotatedPointGeom(RotAngle, radiusOut, sideCtr);
				dot = pgEll.DotWithSidePoint(center);
				if (dot <= 0)
				{
					// change overshooting places, scale backwards
					if (pgEll.ScaleBack(Points.LastElement, oldDot, center) < minDist)
						Points.LastElement = pgEll;
					else
						Points.Add(pgEll);
					dot = 0;
				}
				else Points.Add(pgEll);
				oldDot = dot;
				++phaseEllipse;
				if (--limit < 0)
				{
					Debug.LogError("Infinite loop when generating orbit path!");
					break;
				}
			} while (dot > 0);
			cross = pgEll.CrossWithSidePoint(center);
		}

		// now pretend a circle until both conditions are met
		Vector3 sideCtrPos = pgEll.GetSidePos(-radiusIn);
		// Circles on the inner radius until the center is at least radiusIn to the side, and until
		// the two latest dot values are not both negative.
		while (cross < radiusIn || (dot < 0 && oldDot < 0))
		{
			oldDot = dot;
			pgEll = pgEll.GetRotatedPointGeom(RotAngle, -radiusIn, sideCtrPos);
			Points.Add(pgEll);
			dot = pgEll.DotWithSidePoint(center);
			cross = pgEll.CrossWithSidePoint(center);
			++phaseCircular;
			if (--limit < 0)
			{
				Debug.LogError("Infinite loop when generating orbit path!");
				break;
			}
		}

		// almost there, now spiral inward until reaching the inner radius
		float shrinkFactor = 0.96f;
		Vector3 cDir = center - pgEll.P;
		float distCenter = cDir.magnitude;
		cDir /= distCenter;
		while (distCenter > radiusIn)
		{
			cDir = Useful.RotateVectorInPlane(cDir, -RotAngle);
			// Each step rotates 20 degrees around the center and shrinks the distance, with a
			// factor starting at 0.96 and falling by 0.01 per step toward 0.92. The distance is
			// clamped at radiusIn.
			distCenter *= shrinkFactor;
			if (distCenter < radiusIn)
				distCenter = radiusIn;
			Vector3 posFwd = center - cDir * distCenter;
			Vector3 posFwdDir = (posFwd - pgEll.P).normalized;
			// The heading is the reflection of the reversed previous heading across the chord,
			// blended 80/20 with the chord direction.
			Vector3 dirFwd = Vector3.Reflect(-pgEll.V, posFwdDir);
			dirFwd = (posFwdDir * 0.2f + dirFwd * 0.8f).normalized;
			pgEll = new GenPointGeom(posFwd, dirFwd);
			Points.Add(pgEll);
			if (shrinkFactor > 0.92f)
				shrinkFactor -= 0.01f;
			++phaseFlatten;
			if (--limit < 0)
			{
				Debug.LogError("Infinite loop when generating orbit path!");
				break;
			}
		}

		// The index of the last spiral point, where the closing inner circle begins.
		indexLoopBack = Points.Count - 1;

		// COMPLETING
		// circle around until close to cover the full circle
		Vector3 cDirI = (center - pgEll.P).normalized;
		// 17 more points at 20-degree steps, which with the loop-back point make one full inner
		// circle.
		for(int k = 1; k < NumDivs; ++k)
		{
			cDirI = Useful.RotateVectorInPlane(cDirI, -RotAngle);
			pgEll = new GenPointGeom(center - cDirI * radiusIn, cDirI, 1);
			Points.Add(pgEll);
		}
		return Points;
	}
}

/// <summary>
/// A mutable reference type, so points read from Points can be changed in place.
/// </summary>
public sealed class GenPointGeom
{
	// the position of this point
	public Vector3 P;
	// the direction of the point
	public Vector3 V;

	/// <summary>
	/// Horizontal distance to the next point. It is set by ComputeDistToNext or directly by
	/// ComputeAltitudes.
	/// </summary>
	public float HDistNext;

	/// <summary>
	/// With dirNorm false, the direction is planarized first. dirTurn is passed to
	/// RotateVectorInPlane90; arc points pass a sign so the stored heading follows from the radial
	/// vector.
	/// </summary>
	public GenPointGeom(Vector3 pos, Vector3 dir, float dirTurn = 0, bool dirNorm = true)
	{
		P = pos;
		if (!dirNorm)
			dir = Useful.GetPlanarVector(dir);
		V = Useful.RotateVectorInPlane90(dir, dirTurn);
	}

	/// <summary>
	/// Treats the point as lying on a circle around center. Turning the heading by 90 + angle gives
	/// the new radial direction, and the new position is |radius| from the center. The sign of
	/// radius sets the turn direction.
	/// </summary>
	public GenPointGeom GetRotatedPointGeom(float angle, float radius, Vector3 center)
	{
		float dirSign = Mathf.Sign(radius);
		Vector3 newDir = Useful.RotateVectorInPlane(V, dirSign * (90 + angle));
		Vector3 newPos = center - newDir * dirSign * radius;
		return new GenPointGeom(newPos, newDir, -dirSign);
	}

	/// <summary>
	/// The vertical difference is ignored, so slopes do not change the gaps.
	/// </summary>
	public float ComputeDistToNext(GenPointGeom nextPG)
	{
		Vector3 newDir = nextPG.P - P;
		newDir.y = 0;
		HDistNext = newDir.magnitude;
		return HDistNext;
	}

	/// <summary>
	/// With slope 0, only the height changes and V is left as it is.
	/// </summary>
	public void ModifyAltitude(float altitude, float slope = 0)
	{
		P.y = altitude;
		if (slope != 0)
		{
			V.y = slope;
			V.Normalize();
		}
	}

	/// <summary>
	/// prevDot is how far ahead the center lay from the previous point, so prevDot / step length is
	/// the fraction of the step that reaches abeam. For example, 30 / 100 gives 0.3 and returns 30.
	/// The heading is reset perpendicular to the center.
	/// </summary>
	public float ScaleBack(GenPointGeom prevPG, float prevDot, Vector3 center)
	{
		float dirLen = Vector3.Distance(prevPG.P, P);
		float scaleFac = Mathf.Clamp01(prevDot / dirLen);
		P = Vector3.Lerp(prevPG.P, P, scaleFac);
		V = Useful.RotateVectorInPlane90(center - P).normalized;
		return dirLen * scaleFac;
	}

	public Vector3 GetSidePos(float deviation)
	{
		// deviation is signed, so -r and r give the centers on opposite sides.
		return P + Useful.RotateVectorInPlane90(V) *deviation;
	}

	public float DotWithSidePoint(Vector3 sidePoint)
	{
		Vector3 toPos = sidePoint - P;
		// Uses XZ only; a positive value means sidePoint lies ahead.
		return toPos.x * V.x + toPos.z * V.z;
	}

	public float CrossWithSidePoint(Vector3 sidePoint)
	{
		Vector3 toPos = sidePoint - P;
		// Uses XZ only; the sign tells which side of the heading sidePoint is on.
		return toPos.z * V.x - toPos.x * V.z;
	}
}

public class Path : MonoBehaviour
{
    /// <summary>
    /// True only while TryExtendPath runs AddSegment, so code reached from that call can tell an
    /// extension apart from other additions.
    /// </summary>
    public static bool ExtendingPath = false;

    private System.Collections.Generic.LinkedList<PathSegment> segments = new System.Collections.Generic.LinkedList<PathSegment>();
    [UnityEngine.Space(10)]
    public PathPoint FirstPoint;						// if this is null, there are no points assigned to the path
    public int NumPoints;                   // number of points created per path, total
    public int NextPointId;                 // at the end we know which is the next point id, useful when reloading
    public int NextSegmentId;               // at the end we know which is the next segment id, useful when reloading
    public int PathId = -1;                 // the path id to link up points that shouldn't be linked up

    [UnityEngine.Space(6)] public PathsManager Manager;      // the manager which created it

    [UnityEngine.Space(8)] 
    public bool VisibleInTheEditor = true;

    [UnityEngine.HideInInspector]
    public int CurrentOperationMarker = 1;       // we can cycle true all points, once, without marking them more than once: optimized way for a cycling graphs

    /// <summary>
    /// LinkedList.First is null when the list is empty, so reading these on an empty path throws.
    /// </summary>
    public PathSegment FirstSegment { get { return segments.First.Value; } }
    public PathSegment LastSegment { get { return segments.Last.Value; } }

    // Because Awake() happens at different times for different objects, we need to ensure when adding points that they are added in a specific order
    // This in turns also helps marking which one has or hasn't been added, from the caller's point of view - quite helpful, after all!
    private void Awake()
    {
        // Breadth-first walk: the list grows while it is traversed, and each segment's start and
        // end points add their segments only once, guarded by the marker.
        if (segments.Count == 0 && FirstPoint != null)
        {
            FirstPoint.AddSegmentsToList(segments, CurrentOperationMarker);
            FirstPoint.OperationMarker = CurrentOperationMarker;

            for (System.Collections.Generic.LinkedListNode<PathSegment> node = segments.First; node != null; node = node.Next)
            {
                PathSegment segment = node.Value;
                PathPoint p = segment.PointStart;
                if (p.OperationMarker != CurrentOperationMarker)
                {
                    p.AddSegmentsToList(segments, CurrentOperationMarker);
                    p.OperationMarker = CurrentOperationMarker;
                }

                p = segment.PointEnd;
                if (p.OperationMarker != CurrentOperationMarker)
                {
                    p.AddSegmentsToList(segments, CurrentOperationMarker);
                    p.OperationMarker = CurrentOperationMarker;
                }
            }
        }
    }

    public SegProj FindClosestSegmentProjection(UnityEngine.Vector3 point, AgentType agentType = 0, bool atStart = false)
    {
        return FindClosestSegmentProjection(point, segments, agentType, atStart);
    }


    /// <summary>
    /// A segment is skipped when it cannot be chosen, or, with atStart, when it cannot be chosen at
    /// start. The result is null if no segment qualifies.
    /// </summary>
    public static SegProj FindClosestSegmentProjection(UnityEngine.Vector3 point, System.Collections.Generic.IEnumerable<PathSegment> segments, AgentType agentType = 0, bool atStart = false)
    {
        SegProj spClosest = null;
        foreach (PathSegment segCrt in segments)
        {
            if (atStart && !segCrt.PrmsCanChooseAtStart(agentType) || !segCrt.PrmsCanChoose(agentType))
                continue;
            SegProj sp = segCrt.FindPointProjection(point);
            if (spClosest == null || spClosest > sp)
                spClosest = sp;
        }
        return spClosest;
    }

    public enum AgentType
    { 
        Any = 0,

		Aircraft       = 20,
        Vehicle     = 40,
		Vessel      = 60,
		Person      = 80,
		Cam			= 100,
    }

    /// <summary>
    /// A bounded search outward from initialSeg that handles at most 3 list entries. It returns
    /// early once a projection lies inside a segment and within lateralDim sideways.
    /// </summary>
    public static SegProj FindClosestSegmentProjection(UnityEngine.Vector3 point, PathSegment initialSeg, float lateralDim, SegProj.SearchDir searchDir)
    {
        const int initialMax = 3;
        int searchLimitLevels = initialMax;
        SegProj closest = null;

        bool useSiblingSegments = false;
        if ((searchDir & SegProj.SearchDir.Siblings) != 0)
        {
            useSiblingSegments = true;
            // The Siblings bit is removed so the switch sees only the direction mode. Sibling
            // segments, the other outgoing segments of the same start point, are checked only
            // once.
            searchDir = (SegProj.SearchDir)((int)searchDir & ~((uint)SegProj.SearchDir.Siblings));
        }

        int branches;
        bool backFirst;
        switch (searchDir)
        {
            case SegProj.SearchDir.BackOnly: { branches = 1; backFirst = true; break; }
            case SegProj.SearchDir.ForwardOnly: { branches = 1; backFirst = false; break; }

            case SegProj.SearchDir.BackFirst: { branches = 2; backFirst = true; break; }
            case SegProj.SearchDir.ForwardFirst: { branches = 2; backFirst = false; break; }

            // Any other mode means no branching, so only initialSeg and possibly its siblings are
            // checked.
            default: { branches = 0; backFirst = false; break; }
        }

        System.Collections.Generic.LinkedList<PathSegment> list = new System.Collections.Generic.LinkedList<PathSegment>();
        list.AddFirst(initialSeg);
        while (list.Count > 0 && searchLimitLevels > 0)
        {
            PathSegment seg = list.First.Value;
            SegProj spAll = seg.FindPointProjection(point);
            if (closest == null || closest > spAll)
            {
                closest = spAll;
                if (useSiblingSegments)
                {
                    foreach (PathSegment s in seg.PointStart.SegmentsOut)
                    {
                        if (s == seg) continue;
                        spAll = s.FindPointProjection(point);
                        if (closest > spAll)
                            closest = spAll;
                    }
                    useSiblingSegments = false;
                }

                if (closest.IsInside && closest.HDist <= lateralDim) break;
            }
            // if we didn't find it yet, build up the list, process them one by one until max is reached
            for (int i = 0; i < branches; ++i)
            {
                // Backward means the incoming segments at the start point, and forward means the
                // outgoing ones at the end point. The two-branch modes visit both, in the chosen
                // order.
                PathSegment[] branchPoints = (i == 0 && backFirst) || (i == 1 && !backFirst) ? seg.PointStart.SegmentsIn : seg.PointEnd.SegmentsOut;
                foreach (PathSegment s in branchPoints)
                {
                    spAll = s.FindPointProjection(point);
                    if (closest > spAll)
                        closest = spAll;
                    list.AddLast(s);
                }
                if (closest.IsInside && closest.HDist <= lateralDim)
                    return closest;
            }
            list.RemoveFirst();
            --searchLimitLevels;
        }
        return closest;
    }

    /// <summary>
    /// Sums only the segments held in the list.
    /// </summary>
    public float CalculateTotalLength()
    {
        float f = 0;
        foreach (PathSegment segment in segments)
            f += segment.TotalLength;
		return f;
    }

    public PathPoint AddPoint(UnityEngine.Vector3 pos, UnityEngine.Vector3 fwd, PathPoint linkToPrevPoint = null, bool curvedSegment = false)
    {
        // A curved segment is expressed as an endsLength of -1, and a straight one as 0.
        return AddPoint(pos, fwd, linkToPrevPoint, curvedSegment ? -1 : 0);
    }

    public PathPoint AddPoint(UnityEngine.Vector3 pos, UnityEngine.Vector3 fwd, PathPoint linkToPrevPoint, float endsLength)
	{
		// Creates and activates the point and always advances the counters.
		PathPoint pp = PathPoint.Create(this, pos, UnityEngine.Quaternion.LookRotation(fwd), Manager);
		pp.gameObject.SetActive(true);
		++NumPoints;
		++NextPointId;
        if (linkToPrevPoint != null)
		{
            PathSegment ps = linkToPrevPoint.LinkToPoint(pp, endsLength, Manager);
			ps.gameObject.SetActive(true);
			++NextSegmentId;
            // The new segment enters the list only in game.
            if (Manager.InGame)
                segments.AddLast(ps);
        }
		else if (FirstPoint == null)
		{
			// An unlinked point becomes FirstPoint only when none exists; otherwise a warning is
			// logged and the point stays unlinked.
			FirstPoint = pp;
		}
		else
		{
			UnityEngine.Debug.LogWarningFormat("Path {0:0000} created point {1:000} without providing a link", PathId, pp.PointId);
		}
        return pp;
	}

	// if appendAfterSegment == null, appends to end
	public PathSegment AddSegment(PathSegment appendAfterSegment, float dist, bool planar, bool copyPrms = true)
    {
        if(appendAfterSegment == null)
            appendAfterSegment = segments.Last.Value;
        PathPoint lastP = appendAfterSegment.PointEnd;
		UnityEngine.Vector3 forwThisPoint = planar ? Useful.GetPlanarVector(lastP.Forward) : lastP.Forward;
		// The new point sits dist along the unflattened forward of the previous end. With planar,
		// only its orientation is flattened.
		PathPoint tp = PathPoint.Create(this, lastP.Position + lastP.Forward * dist, UnityEngine.Quaternion.LookRotation(forwThisPoint), Manager);
        tp.gameObject.SetActive(true);
        PathSegment ps = lastP.LinkToPoint(tp, false, Manager);
		ps.gameObject.SetActive(true);
		if (copyPrms)
			ps.PrmsCopyFromOther(appendAfterSegment);
        // The segment always goes to the end of the list, even when it is appended after a middle
        // segment.
        segments.AddLast(ps);
        ++NumPoints;
        ++NextPointId;
        ++NextSegmentId;
        return ps;
    }
	
    public bool TryExtendPath(PathSegment segmentToExtendFrom)
    {
        float amount = segmentToExtendFrom.PrmsExtendableDist();
        // A zero or negative extendable distance means no segment is added.
        if (amount <= 0) return false;

        ExtendingPath = true;
        AddSegment(segmentToExtendFrom, amount, true, true);
        ExtendingPath = false;
        return true;
    }
	
    public void ModifyAllSegmentsParam(PathSegment.Param prm, bool allowAppendPrm)
    {
        // Every segment in the list receives the same parameter.
        foreach (PathSegment s in segments)
            s.AppendModifyParams(prm, allowAppendPrm);
    }
}
