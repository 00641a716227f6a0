/*
 * Holds prefab references in one asset that other code reads to spawn bullets, hit and teleport
 * effects, audio players, story and terrain objects. The headers only group the fields in the
 * inspector. The menu attribute lets the editor's Create menu make new instances, and order sets
 * the entry's position there.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "PrefabList", menuName = "ScriptableObjects/ObjectPrefabList", order = 1)]
public class PrefabList : ScriptableObject
{
    [Header("Objects")]
    public GameObject bulletTurret;
    public GameObject bulletPlayer;
    public GameObject bulletPlayerHeavy;

    [Header("VFX")]
    public GameObject effectExplosionPlayer;
    public GameObject effectExplosionEnemy;

    public GameObject effectMuzzleFlash;
    public GameObject effectHit;
    public GameObject effectDestructibleWallHit;
    public GameObject effectHitInvincible;
    public GameObject effectTeleport;
    public GameObject effectTeleportResidue;
    public GameObject effectDualTeleport;
    public GameObject effectDualTeleportResidue;
    public GameObject effectTeleportFail;

    [Header("Sound")]
    public GameObject sfxPlayer;
    public GameObject musicPlayer;

    [Header("Story")]
    public GameObject storyLogManager;

    [Header("Terrain")]
    public GameObject dropdownDecal;
}
