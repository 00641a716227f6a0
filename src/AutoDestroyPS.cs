/*
 * Destroys the particle system's object once its duration plus start lifetime multiplier has
 * elapsed.
 */
using UnityEngine;

public class AutoDestroyPS : MonoBehaviour
{
    float timeLeft;

    void Awake()
    {
        ParticleSystem.MainModule main = GetComponent<ParticleSystem>().main;

        timeLeft = main.startLifetimeMultiplier + main.duration;
        Destroy(gameObject, timeLeft);
    }
}
