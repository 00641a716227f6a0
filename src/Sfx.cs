/*
 * Holds the sound-effect assets as one Unity asset: each AudioClip field is followed by a float
 * with the same name plus Volume, kept between 0 and 1 by the Inspector slider. Nothing here reads
 * or plays the clips; the class only stores them. Because it derives from ScriptableObject, the
 * values live in a serialized asset and every reference to that asset sees the same instance, so
 * changing a volume in the Inspector affects all of them.
 */
using UnityEngine;

public class Sfx : ScriptableObject
{
    /// <summary>
    /// Left unassigned, a clip field holds null; nothing in this class substitutes a fallback clip.
    /// </summary>
    public AudioClip sfxBulletPlayerFireHeavy;
    /// <summary>
    /// Range only constrains the Inspector slider; values assigned from code or written into the
    /// asset file are not clamped. The initializer of 1 applies to newly created assets, and once a
    /// value is saved, the serialized value replaces it.
    /// </summary>
    [Range(0, 1)] public float sfxBulletPlayerFireHeavyVolume = 1;

    public AudioClip sfxBulletPlayerFireLight;
    [Range(0, 1)] public float sfxBulletPlayerFireLightVolume = 1;

    public AudioClip sfxBulletPlayerHitInvincible;
    [Range(0, 1)] public float sfxBulletPlayerHitInvincibleVolume = 1;

    public AudioClip sfxBulletPlayerHitSuccess;
    [Range(0, 1)] public float sfxBulletPlayerHitSuccessVolume = 1;

    public AudioClip sfxBulletPlayerHitUndamageable;
    [Range(0, 1)] public float sfxBulletPlayerHitUndamageableVolume = 1;

    public AudioClip sfxBulletTurretFire;
    [Range(0, 1)] public float sfxBulletTurretFireVolume = 1;

    public AudioClip sfxBulletTurretHit;
    [Range(0, 1)] public float sfxBulletTurretHitVolume = 1;

    public AudioClip sfxChargeFull;
    [Range(0, 1)] public float sfxChargeFullVolume = 1;

    public AudioClip sfxChargeNotchHeavy;
    [Range(0, 1)] public float sfxChargeNotchHeavyVolume = 1;

    public AudioClip sfxChargeNotchLight;
    [Range(0, 1)] public float sfxChargeNotchLightVolume = 1;

    public AudioClip sfxChargeShot;
    [Range(0, 1)] public float sfxChargeShotVolume = 1;

    public AudioClip sfxDestroyedEnemy;
    [Range(0, 1)] public float sfxDestroyedEnemyVolume = 1;

    public AudioClip sfxDestroyedPlayer;
    [Range(0, 1)] public float sfxDestroyedPlayerVolume = 1;

    public AudioClip sfxEnterPause;
    [Range(0, 1)] public float sfxEnterPauseVolume = 1;

    public AudioClip sfxExitPause;
    [Range(0, 1)] public float sfxExitPauseVolume = 1;

    /// <summary>
    /// The A and B variants are separate clips with separate volumes; nothing in this class links
    /// them or chooses between them.
    /// </summary>
    public AudioClip sfxFadeOutA;
    [Range(0, 1)] public float sfxFadeOutAVolume = 1;

    public AudioClip sfxFadeOutB;
    [Range(0, 1)] public float sfxFadeOutBVolume = 1;

    public AudioClip sfxFallLandPlayer;
    [Range(0, 1)] public float sfxFallLandPlayerVolume = 1;

    public AudioClip sfxFallLandPushable;
    [Range(0, 1)] public float sfxFallLandPushableVolume = 1;

    public AudioClip sfxFallStartPlayer;
    [Range(0, 1)] public float sfxFallStartPlayerVolume = 1;

    public AudioClip sfxKeyDoorFail;
    [Range(0, 1)] public float sfxKeyDoorFailVolume = 1;

    public AudioClip sfxKeyDoorOpen;
    [Range(0, 1)] public float sfxKeyDoorOpenVolume = 1;

    public AudioClip sfxKeyPickup;
    [Range(0, 1)] public float sfxKeyPickupVolume = 1;

    public AudioClip sfxKeyUnlock;
    [Range(0, 1)] public float sfxKeyUnlockVolume = 1;

    public AudioClip sfxLevelEntrance;
    [Range(0, 1)] public float sfxLevelEntranceVolume = 1;

    public AudioClip sfxLevelFail;
    [Range(0, 1)] public float sfxLevelFailVolume = 1;

    public AudioClip sfxLevelSuccessFanfare;
    [Range(0, 1)] public float sfxLevelSuccessFanfareVolume = 1;

    public AudioClip sfxLevelUnlockFail;
    [Range(0, 1)] public float sfxLevelUnlockFailVolume = 1;

    public AudioClip sfxLevelUnlockSuccessA;
    [Range(0, 1)] public float sfxLevelUnlockSuccessAVolume = 1;

    public AudioClip sfxLevelUnlockSuccessB;
    [Range(0, 1)] public float sfxLevelUnlockSuccessBVolume = 1;

    public AudioClip sfxLogSkip;
    [Range(0, 1)] public float sfxLogSkipVolume = 1;

    public AudioClip sfxLogTyping;
    [Range(0, 1)] public float sfxLogTypingVolume = 1;

	/// <summary>
	/// When adding a sound, add the clip and its Volume float together so the pairing every other
	/// entry follows stays intact.
	/// </summary>
	public AudioClip sfxMagnetRay;
    [Range(0, 1)] public float sfxMagnetRayVolume = 1;

	public AudioClip sfxProbe;
    [Range(0, 1)] public float sfxProbeVolume = 1;

	public AudioClip sfxPushStart;
    [Range(0, 1)] public float sfxPushStartVolume = 1;

    public AudioClip sfxRemoteDoorClose;
    [Range(0, 1)] public float sfxRemoteDoorCloseVolume = 1;

    public AudioClip sfxRemoteDoorOpen;
    [Range(0, 1)] public float sfxRemoteDoorOpenVolume = 1;

    public AudioClip sfxSettingCancel;
    [Range(0, 1)] public float sfxSettingCancelVolume = 1;

    public AudioClip sfxSettingCommit;
    [Range(0, 1)] public float sfxSettingCommitVolume = 1;

    public AudioClip sfxSettingOpen;
    [Range(0, 1)] public float sfxSettingOpenVolume = 1;

    public AudioClip sfxTeleportDual;
    [Range(0, 1)] public float sfxTeleportDualVolume = 1;

    public AudioClip sfxTeleportFailure;
    [Range(0, 1)] public float sfxTeleportFailureVolume = 1;

    public AudioClip sfxTeleportSuccess;
    [Range(0, 1)] public float sfxTeleportSuccessVolume = 1;

    public AudioClip sfxUIBack;
    [Range(0, 1)] public float sfxUIBackVolume = 1;

    public AudioClip sfxUIButtonSelect;
    [Range(0, 1)] public float sfxUIButtonSelectVolume = 1;

    public AudioClip sfxUIButtonSubmit;
    [Range(0, 1)] public float sfxUIButtonSubmitVolume = 1;

    public AudioClip sfxUIChangePage;
    [Range(0, 1)] public float sfxUIChangePageVolume = 1;
}
