using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AimAssist {
	public static Vector2? GetAdjustedDir(Vector3 aimOrigin, Vector2 inputDir, float arcScale, float minScaledArc, float maxScaledArc) {
		var data = GetAimAssistData(aimOrigin, inputDir, arcScale, minScaledArc, maxScaledArc);
		if (data == null) {
			return null;
		}
		return GetAdjustedDir(inputDir, data.Value);
	}

	public static Vector2 GetAdjustedDir(Vector2 inputDir, AimAssistData data) {
		var rad = MathUtil.NormalizeRad(VecUtil.RotRad(inputDir));
		var (minScaledRad, _, maxScaledRad) = data.scaledArc;

		// frac is where the input sits inside the scaled arc, 0 at its min edge and 1 at its max
		// edge.
		var frac = MathUtil.InverseLerpArcRad(minScaledRad, maxScaledRad, rad);
		// The curve remaps frac before it is applied to the true arc, so aim anywhere in the wider
		// scaled arc lands inside the target's real extent.
		var curve = new CubicBezier(0f, 0.8f, 1, 0.19999999f);
		var curveFrac = curve.Solve(frac);

		var (minArcRad, targetRad, maxArcRad) = data.trueArc;
		var newRad = MathUtil.LerpArcRad(minArcRad, maxArcRad, curveFrac);
		return VecUtil.RotateRad(Vector2.up, newRad);
	}

	// calculate angular distance and arc from origin point to target (with knowledge of target's rotation, approximate target's rectangular collider as pill)
	// angle with respect to origin's rotation (relative angles)
	// this respects the third dimension, so closer enemies will be favored over enemies that are in line but farther away
	public static AimAssistData? GetAimAssistData(Vector3 aimOrigin, Vector2 inputDir, float arcScale, float minScaledArc, float maxScaledArc) {
		var aimRot = VecUtil.RotRad(inputDir);

		// Targets are filtered to those whose scaled arc contains the aim direction and that a ray
		// can reach, then ordered by aimAssistRank and then by how far the aim sits from the
		// target's center.
		var sortedAimData = GetLevelTargets(aimOrigin.y)
			.Select(t => GetTargetAimAssistData(t, aimOrigin, aimRot, arcScale, minScaledArc, maxScaledArc))
			.Where(data => data.InScaledArc(aimRot))
			.Where(data => data.InScaledArc(aimRot) && CanHitTarget(data, aimOrigin))
			.ToArray()
			.OrderBy(data => data.target.aimAssistRank)
			.ThenBy(data => data.scaledDist)
			.ToArray();

		// With no candidate the caller keeps the raw input direction.
		if (sortedAimData.Length == 0)
			return null;
		return sortedAimData[0];
	}

	private static List<Damageable> GetLevelTargets(float attackHeight) {
		return SceneComponentList<DamageableList, Damageable>.Get().Items()
			.Where(d => {
				// The player is excluded so it never aims at itself.
				if (d.gameObject == Player.TryGet()?.gameObject)
					return false;

				var bounds = d.GetBounds();
				// Only targets whose vertical bounds contain the attack height are candidates.
				return bounds.min.y <= attackHeight && attackHeight <= bounds.max.y;
			})
			.ToList();
	}

	private static AimAssistData GetTargetAimAssistData(Damageable t, Vector3 aimOrigin, float aimRot, float arcScale, float minScaledArc, float maxScaledArc) {
		var tPos = t.transform.position;
		var halfSize = 0.5f * Util.GetColliderSize(t.GetComponent<Collider>());
		var tRot = t.transform.rotation.eulerAngles.y * Mathf.Deg2Rad; // euler is obnoxiously unreliable, but at least it's correct in this case
		var (minTargetRad, targetRad, maxTargetRad) = MathUtil.GetAngularRangeRad(aimOrigin.ToXZ(), tPos.ToXZ(), halfSize.ToXZ(), tRot);
		var targetArcSize = MathUtil.ArcSizeRad(minTargetRad, maxTargetRad);

		// range + arc size -> arc scale -> scaled arc -> scaled frac (derive scaled min/max and frac here)
		var scaledArcSize = Mathf.Clamp(targetArcSize * arcScale, minScaledArc, Mathf.Max(maxScaledArc, targetArcSize));
		// Example: a 0.1 rad target with arcScale 3 and limits 0.2 to 0.5 gives scaledArcSize 0.3
		// and scaleFac 3.
		var scaleFac = scaledArcSize / targetArcSize;

		// Each side is scaled separately, so an off-center target keeps its asymmetry around
		// targetRad.
		var scaledMinHalfArcSize = MathUtil.ArcSizeRad(minTargetRad, targetRad) * scaleFac;
		var scaledMaxHalfArcSize = MathUtil.ArcSizeRad(targetRad, maxTargetRad) * scaleFac;
		var scaledMinRad = MathUtil.NormalizeRad(targetRad - scaledMinHalfArcSize);
		var scaledMaxRad = MathUtil.NormalizeRad(targetRad + scaledMaxHalfArcSize);

		// The angle to the center is divided by the scaled arc size, so targets with wide arcs
		// count as closer for the same angle.
		var scaledDist = Mathf.Abs(MathUtil.DeltaAngleRad(aimRot, targetRad) / scaledArcSize);
		return new AimAssistData {
			target = t,
			trueArc = (minTargetRad, targetRad, maxTargetRad),
			scaledArc = (scaledMinRad, targetRad, scaledMaxRad),
			scaledDist = scaledDist,
		};
	}

	private static readonly RaycastHit[] RaycastHits = new RaycastHit[12];

	public struct AimAssistData {
		public Damageable target;
		public (float, float, float) trueArc;
		public (float, float, float) scaledArc;

		// [0, 1] (larger values are farther)
		public float scaledDist;

		public bool InScaledArc(float rad) {
			var (minRad, _, maxRad) = scaledArc;
			return MathUtil.BetweenRad(rad, minRad, maxRad);
		}
	}

	private static bool CanHitTarget(AimAssistData aimData, Vector3 aimOrigin) {
		var (minRad, _, maxRad) = aimData.trueArc;

		// precision errors sometimes interfere when target is exactly 1 unit away
		const float epsilon = 0.001f;
		// Pulling the edge rays slightly inward keeps them from grazing past the target's
		// silhouette.
		minRad += epsilon;
		maxRad -= epsilon;

		// make sure there's no obstacles in the way with raycast
		var rays = new[] {
			new Ray(aimOrigin, VecUtil.XZToXYZ(VecUtil.RotateRad(Vector2.up, minRad), 0)),
			new Ray(aimOrigin, (aimData.target.transform.position - aimOrigin).WithY(0)),
			new Ray(aimOrigin, VecUtil.XZToXYZ(VecUtil.RotateRad(Vector2.up, maxRad), 0)),
		};

		// Any one of the left edge, center or right edge rays reaching the target first is enough.
		return rays.Any(ray => CanHitTarget(aimData.target.gameObject, ray));
	}

	private static bool CanHitTarget(GameObject target, Ray ray) {
		// capture all behind/inside faces (otherwise certain close enemies may incorrectly be considered exempt from attack)
		int count;
		using (new Util.WithBackfaceCollision()) {
			// Only the nearest hit matters, and it must be the target itself; results go into the
			// shared RaycastHits buffer.
			count = Util.SortedRaycastNonAlloc(ray.origin, ray.direction, RaycastHits, 20f, Util.shootableMask);
		}

		if (count < 1)
			return false;

		return (RaycastHits[0].collider.gameObject == target);
	}
}
