/*
 * Shows the player-shadow object only while the probe is on the other side of x = 0 from the
 * player and the player is not teleport-safe. The shadow copies the player model's rotation once
 * in Awake. Update can hide it, and once hidden it is never shown again.
 */
using UnityEngine;

public class Probe : MonoBehaviour
{
    public GameObject playerShadow;

    private bool _shadowActive;

    public void Awake()
    {
        playerShadow.SetActive(ShouldShowShadow());
        if (Player.TryGet(out var player, false))
        {
            playerShadow.transform.rotation = player.playerModel.transform.rotation;
        }
    }

    private void Update()
    {
        if (playerShadow.activeSelf && !ShouldShowShadow())
        {
            playerShadow.SetActive(false);
        }
    }

    public void OnParticlesDone()
    {
        Destroy(gameObject);
    }

    private bool ShouldShowShadow()
    {
        if (!Player.TryGet(out var player, false)) return false;
        return !gameObject.transform.position.x.SameSign(player.transform.position.x) && !player.IsTeleportSafe();
    }
}
