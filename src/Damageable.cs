/*
 * Holds the health of anything shootable and turns incoming damage into a hit result. TakeDamage
 * first asks IsHittable, which refuses at zero health or within postHitGracePeriod of the last
 * hit, then records the hit time, filters invincible or weak hits and subtracts the rest. Enabled
 * instances register in DamageableList so other code can iterate them.
 */
using Drawing;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

[RequireComponent(typeof(Collider))]
public class Damageable : MonoBehaviour
{
    public enum AimAssistRank
    {
        Default = 0,
        Terrain = 10,
        InvincibleEnemy = 20,
    }

    public bool invincible = false;

    [FormerlySerializedAs("health")]
    public int maxHealth;
    public int currentHealth = 0;

    public int minDamage;
    
    public bool destroyOnZeroHealth = true;
    public string destroySfx = "sfxDestroyedEnemy";
    public GameObject destructionEffect;

    public float postHitGracePeriod;

    public UnityEvent onAnyHit;

    public UnityEvent<int, int, float> onTakeDamage;

    public AimAssistRank aimAssistRank = AimAssistRank.Default;

    float? _lastHitTime;
    Collider _collider;

    void Awake()
    {
        currentHealth = maxHealth;
        _collider = GetComponent<Collider>();
    }
    
    private void OnEnable()
    {
        // The player may use the list by Awake, hence use OnEnable for the more immediate Add.
        DamageableList.Get().Add(this);
    }

    private void OnDisable()
    {
        DamageableList.TryRemove(this);
    }

    public Bounds GetBounds()
    {
        return _collider.bounds;
    }

    public Damager.HitType? TakeDamage(int amount)
    {
        if (!IsHittable())
        {
            // Unable to take a hit, so do nothing
            return null;
        }

        onAnyHit?.Invoke();

        // Stamped before the invincibility check, so hits that deal no damage also start the grace
        // period.
        _lastHitTime = Time.time;

        if (invincible || amount < minDamage)
        {
            return Damager.HitType.HitNoDamage;
        }

        int prevHealth = currentHealth;
        // Clamped at zero; 3 health taking 5 leaves 0, and the event receives 3 and 0.
        currentHealth = Math.Max(currentHealth - amount, 0);
        onTakeDamage?.Invoke(prevHealth, currentHealth, postHitGracePeriod);

        if (currentHealth <= 0)
        {
            if (destroyOnZeroHealth)
            {
                SfxManager.Get().Play(destroySfx);

                // Destroy takes effect after the current frame, so transform.position is still
                // readable for the effect spawned below.
                Destroy(gameObject);

                GameObject effect = GameManager.Get().prefabs.effectExplosionEnemy;
                if (destructionEffect)
                {
                    effect = destructionEffect;
                }

                Instantiate(effect, transform.position, Quaternion.identity);
            }
        }

        return Damager.HitType.Success;
    }

    public void ResetHealth()
    {
        currentHealth = maxHealth;
    }

    private bool IsHittable()
    {
        // A dead but undestroyed object returns null from TakeDamage, which Damager treats as a
        // miss.
        if (currentHealth == 0)
        {
            return false;
        }

        if (postHitGracePeriod <= 0)
        {
            return true;
        }

        if (_lastHitTime == null)
        {
            return true;
        }

        // With a grace period of 0.5 s and a hit at 10.0 s, hits are refused until after 10.5 s.
        if (Time.time - _lastHitTime.Value > postHitGracePeriod)
        {
            return true;
        }

        return false;
    }

    private void DebugDrawBounds()
    {
        Bounds bounds = _collider.bounds;
        Draw.ingame.WireBox(bounds.center, bounds.extents * 2, Color.red);
    }
}
