/*
 * Once each cooldown has passed, startles the first listed swarmer that accepts aggro in
 * LateUpdate, then waits a random 0.1 to 0.15 seconds before trying again.
 */
using UnityEngine;

public class SwarmerManager : SceneComponentList<SwarmerManager, Swarmer> {
    const float MinAggroInterval = 0.1f, MaxAggroInterval = 0.15f;
    float _nextAggroTime;

    void LateUpdate() {
        float time = Time.time;
        if (time < _nextAggroTime) return;

        foreach (var item in Items()) {
            if (item.TryStartAggro()) {
                _nextAggroTime = time + Random.Range(MinAggroInterval, MaxAggroInterval);
                break;
            }
        }
    }
   
}
