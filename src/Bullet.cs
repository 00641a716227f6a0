/*
 * Drives a projectile from spawn to removal. Create instantiates the prefab facing the shot
 * direction, records spawn time and position, hands the creator to its Damager as shooter, and
 * plays the fire flash and sound. Update then moves the bullet each frame until its lifetime ends
 * or it leaves the world it started in. OnHit, whose signature matches Damager's onHit event,
 * plays hit feedback and removes the bullet either at once or after destroyDelay, with _done
 * halting movement in between.
 */
using UnityEngine;

// Bullet Prefab logic.
// Also see BulletEmitter.
public class Bullet : MonoBehaviour
{
    // Set in inspector:
    public float speed;
    public float maxLifetime;
    /// <summary>
    /// Seconds the bullet lingers hidden after a hit; zero or less destroys it within the same
    /// OnHit call.
    /// </summary>
    public float destroyDelay;

    public string sfxFire;
    public string sfxHitSuccess;
    public string sfxHitInvincible;
    public string sfxHitUndamageable;

    public GameObject flashEffect;
    public GameObject hitEffect;
    public bool invertHitEffect;

    float _spawnTime;

    /// <summary>
    /// Set once OnHit starts the delayed removal, so Update stops moving or aging the bullet.
    /// </summary>
    bool _done;
    Vector3 _startPos;

    public static Bullet Create(GameObject prefab, Vector3 pos, Vector3 dir, GameObject creator)
    {
        // Rotates +Z onto dir, since Move translates along local forward.
        var rot = Quaternion.FromToRotation(Vector3.forward, dir);

        var obj = Instantiate(prefab, pos, rot);
        var bullet = obj.GetComponent<Bullet>();

        bullet._spawnTime = Time.time;
        bullet._startPos = pos;

        // The prefab must carry a Damager; its shooter field lets that Damager skip the creator
        // for a short time after spawning.
        bullet.GetComponent<Damager>().shooter = creator;
        
        if (bullet.flashEffect != null)
        {
            Instantiate(bullet.flashEffect, pos, rot);    
        }

        SfxManager.Get().Play(bullet.sfxFire);

        return bullet;
    }

    void Update()
    {
        if (_done)
        {
            return;
        }

        double age = Time.time - _spawnTime;
        if (age > maxLifetime)
        {
            Destroy(gameObject);
            return;
        }

        Move();
    }

    void Move()
    {
        transform.Translate(Vector3.forward * speed * Time.deltaTime);
        if (!Util.IsInSameWorld(_startPos, transform.position))
        {
            Destroy(gameObject);
            return;
        }
    }

    public void OnHit(GameObject target, Damager.HitType hitType)
    {
        string bulletHitSfx = hitType switch
        {
            Damager.HitType.Success => sfxHitSuccess,
            Damager.HitType.HitNoDamage => sfxHitInvincible,
            Damager.HitType.NonDamageable => sfxHitUndamageable,
            _ => throw Util.InvalidEnumValue(hitType),
        };
        
        SfxManager.Get().Play(bulletHitSfx);

        var hitRot = transform.rotation;
        if (invertHitEffect)
        {
            // Appends a half turn that maps forward to back, so the effect faces back along the
            // bullet's path.
            hitRot = hitRot * Quaternion.FromToRotation(Vector3.forward, Vector3.back);
        }
        
        Instantiate(hitEffect, transform.position, hitRot); 

        if (target.TryGetComponent(out DestructibleWall _))
        {
            Instantiate(GameManager.Get().prefabs.effectDestructibleWallHit, transform.position, hitRot);
        }

        if (destroyDelay <= 0)
        {
            Destroy(gameObject);
            return;
        }

        _done = true;

        var meshRenderers = GetComponentsInChildren<MeshRenderer>();
        foreach (var renderer in meshRenderers)
        {
            renderer.enabled = false;
        }

        var collider = GetComponent<Collider>();
        if (collider != null)
        {
            collider.enabled = false;
        }

        var damager = GetComponent<Damager>();
        if (damager != null)
        {
            // We need to keep this around to let the post-hit-grace-period work
            // (which relies on 'lastHitTime' in Damageable)
            // (alternatively we could call OnHit with a HitNoDamage result)
            damager.enabled = false;
        }

        Destroy(gameObject, destroyDelay);
    }
}
