/*
 * Deals damage to whatever it touches through one of three detection modes and reports the
 * outcome. Trigger mode reacts to overlapping colliders in OnTriggerStay, Raycast mode sweeps the
 * segment moved since the last frame, and PlayerDistance compares its cell and flat distance with
 * the player's. Each route ends in OnHit, which skips the shooter for a short grace period,
 * applies damage through Damageable.TakeDamage, fires onHit and optionally destroys itself.
 * Raycast switches to Done after its first accepted hit, so it never hits twice.
 */
using Drawing;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

// Causes hits, either through:
// - Trigger (capsule + trigger)
// - Raycast (eg. from bullet path)
// - PlayerDistance (eg. bomb that explodes only when player is close)
public class Damager : MonoBehaviour
{
    public enum HitType
    {
        Success,
        HitNoDamage,
        NonDamageable,
    }

    public enum Mode
    {
        Trigger,
        Raycast,
        PlayerDistance,
        Done,
    }

    public GameObject shooter;
    /// <summary>
    /// Seconds after Awake during which the shooter cannot be hit, so a shot does not strike its
    /// own creator where it spawns.
    /// </summary>
    public float shooterGracePeriod = 0.2f;

    public int damage;

    public UnityEvent<GameObject, HitType> onHit;
    public bool destroyOnHit;
    public Mode mode = Mode.Trigger;
    
    public LayerMask ignoreMask;
    
    public float maxPlayerHitDistXZ = 0.5f;

    float _spawnTime;
    Vector3 _prevPos;
    RaycastHit[] _raycastHits;
    bool _shooterIsPlayer;

    void Awake()
    {
        _spawnTime = Time.time;
        // At most twelve hits per sweep are considered, and the buffer is reused every frame.
        _raycastHits = new RaycastHit[12];
        _prevPos = transform.position;
    }

    void Start()
    { 
        if (Player.TryGet(out Player player, false))
        {
            _shooterIsPlayer = player.gameObject == shooter;
        }
    }

    void Update()
    {
        if (mode == Mode.Raycast)
        {
            CheckRaycastHit();
            return;
        }
        else if (mode == Mode.PlayerDistance)
        {
            CheckPlayerHit();
        }
    }

    private void CheckRaycastHit()
    {
        Vector3 startPos = _prevPos;
        Vector3 moveDir = transform.position - startPos;
        _prevPos = transform.position;
        // The pad keeps the cast length positive even when the object has not moved.
        float moveDist = moveDir.magnitude + 0.01f;

        int targetCount;
        using (new Util.WithBackfaceCollision())
        {
            // The loop below stops at the first target OnHit accepts, so rejected ones such as the
            // shooter or a target in its grace period are passed through.
            targetCount = Util.SortedRaycastNonAlloc(startPos, moveDir, _raycastHits, moveDist, Util.shootableMask & ~ignoreMask);
        }

        for (int i = 0; i < targetCount; ++i)
        {
            RaycastHit hit = _raycastHits[i];
            GameObject target = hit.collider.gameObject;

            if (OnHit(target))
            {
                return;
            }
        }
    }

    private void CheckPlayerHit()
    {
        if (!Player.TryGet(out Player player, false))
        {
            return;
        }

        Vector3 pos = transform.position;
        Vector3 playerPos = player.transform.position;

        // Must be on the same floor height
        if (pos.ToCell3().y != playerPos.ToCell3().y)
        {
            return;
        }

        // Must be close enough
        if ((pos.ToXZ() - playerPos.ToXZ()).magnitude > maxPlayerHitDistXZ)
        {
            return;
        }

        // This mode never switches to Done, so it can hit again every frame unless destroyOnHit or
        // the target's grace period intervenes.
        OnHit(player.gameObject);
    }

    private bool OnHit(GameObject other)
    {
        if (other.gameObject == shooter && Time.time - _spawnTime <= shooterGracePeriod)
        {
            return false;
        }
        var hitType = HitType.NonDamageable;

        var damageable = other.GetComponent<Damageable>();
        if (damageable != null)
        {
            var damageableHitType = damageable.TakeDamage(damage);
            // Null means the target refused the hit, such as during its grace period.
            if (damageableHitType == null)
            {
                // Missed the damageable, continue trying to hit things
                return false;
            }

            hitType = damageableHitType.Value;
        }

        onHit?.Invoke(other.gameObject, hitType);

        if (mode == Mode.Raycast)
        {
            mode = Mode.Done;
        }
        
        if (hitType != HitType.NonDamageable && _shooterIsPlayer)
        {
            LevelManager.Get().OnPlayerShotHit();
        }

        // A source with its own health is killed through TakeDamage so its death sound and effect
        // play; it is destroyed even when its Damageable refuses or keeps the hit.
        if(!destroyOnHit) { return true; }
        
        var sourceDamageable = gameObject.GetComponent<Damageable>();
        if(sourceDamageable != null) { sourceDamageable.TakeDamage(sourceDamageable.currentHealth); }
        Destroy(gameObject);

        return true;
    }

    void OnTriggerStay(Collider other)
    {
        if (mode != Mode.Trigger)
        {
            return;
        }

        if (!Util.IsInLayerMask(other.gameObject, Util.shootableMask))
        {
            return;
        }

        if (Util.IsInLayerMask(other.gameObject, ignoreMask))
        {
            return;
        }

        OnHit(other.gameObject);
    }
}
