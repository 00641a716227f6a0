/*
 * Invokes a UnityEvent when the player reaches it. This happens either when they share a grid
 * cell, checked each frame, or, with useCollider set, when the player enters its trigger collider.
 * Unless canTriggerMultipleTimes is set, it fires once and then stops.
 */
using UnityEngine;
using UnityEngine.Events;

public class Trigger : MonoBehaviour
{
    public UnityEvent callback;
    public bool useCollider;
    public bool canTriggerMultipleTimes;

    private bool _finished;

    void Update()
    {
        if (_finished || useCollider)
        {
            return;
        }

        TriggerOnSameCell();
    }

    void TriggerOnSameCell()
    {
        var player = Player.TryGet(false);
        if (player == null)
        {
            return;
        }

        // With repeats allowed, this fires on every frame the player stays in the cell, not just
        // on arrival.
        if (player.transform.position.ToCell3() == transform.position.ToCell3())
        {
            if (!canTriggerMultipleTimes)
            {
                _finished = true;
            }

            callback.Invoke();
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (_finished || !useCollider)
        {
            return;
        }

        var player = Player.TryGet(false);
        if (player == null)
        {
            return;
        }

        if (other.gameObject != player.gameObject)
        {
            return;
        }

        if (!canTriggerMultipleTimes)
        {
            _finished = true;
        }

        callback.Invoke();
    }
}
