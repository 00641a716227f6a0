/*
 * Draws a jagged, flickering line through a list of points while a looping sound plays. On stores
 * the points and shows the renderer, Update rebuilds the path every frame with randomly jittered
 * short segments between consecutive points, and Off or disabling hides it and stops the loop.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagnetRay : MonoBehaviour {
	public Material material;
	public float jitterFactor = 1f;
	public float segmentLength = 0.1f;
	public float segmentVariation = 0.05f;

	private long _loopSfxHandle = -1;
	/// <summary>
	/// The caller's list is stored, not copied, so later changes to it show up in the next frame's
	/// path.
	/// </summary>
	private List<Vector3> _targets;
	private LineRenderer _lr;

	#region Monobehaviour Functions

	protected void Start() {
		_lr = gameObject.AddComponent<LineRenderer>();
		_lr.startWidth = 0.1f;
		_lr.endWidth = 0.1f;
		_lr.material = material;
		_lr.enabled = false;
	}

	private void OnDisable() {
		StopSfx();
	}

	protected void Update() {
		if (_targets == null) {
			return;
		}

		var start = _targets[0];
		var pointList = new List<Vector3> {start};

		// Each step walks from the last added point toward the next target and stops once within
		// segmentLength of it.
		foreach (var target in _targets.GetRange(1, _targets.Count - 1)) {
			// jitter midpoints
			while (Vector3.Distance(start, target) > segmentLength) {
				var midpoint = target - start;
				midpoint.Normalize();
				midpoint = Jitter(midpoint);
				// With segmentLength 0.1 and segmentVariation 0.05, each step is between 0.095 and
				// 0.105 long.
				midpoint *= Random.Range(segmentLength * (1f - segmentVariation), segmentLength * (1f + segmentVariation));
				midpoint += start;

				pointList.Add(midpoint);
				start = midpoint;
			}

			pointList.Add(target);
		}

		_lr.positionCount = pointList.Count;
		_lr.SetPositions(pointList.ToArray());
	}

	#endregion //Monobehaviour Functions

	#region Public Interface

	public void On(List<Vector3> targets) {
		_targets = targets;
		_lr.enabled = true;

		// A negative handle means no loop is playing.
		if (_loopSfxHandle < 0)
			StartSfx();
	}

	public void Off() {
		_targets = null;
		_lr.enabled = false;
		StopSfx();
	}

	#endregion //Public Interface

	private Vector3 Jitter(Vector3 point) {
		var jitter = new Vector3(
			Random.Range(-1f, 1f),
			Random.Range(-1f, 1f),
			Random.Range(-1f, 1f)
		);
		// With jitterFactor 0, the direction is left unchanged, giving straight segments.
		point += jitterFactor * jitter;
		point.Normalize();
		return point;
	}

	void StartSfx() {
		if (GameManager.Get().debug.enabled && GameManager.Get().debug.disableMagnetRaySfx) {
			return;
		}

		if (_loopSfxHandle > 0)
			StopSfx();

		_loopSfxHandle = SfxManager.Get().PlayLoop("sfxMagnetRay");
	}

	void StopSfx() {
		SfxManager.TryStopLoop(_loopSfxHandle);
		_loopSfxHandle = -1;
	}
}
