/*
 * Marks an object that can move with the player's teleport and shows whether it currently can.
 * Each frame it places a shadow at the mirrored position on the other world half. It then runs a
 * small visual state machine: a change chosen in one Update is applied on the next one, and no
 * change is applied while its Pushable is sliding. It stays registered in the scene's
 * TeleportFollowerList while enabled.
 */
using System;
using MoreMountains.Feedbacks;
using UnityEngine;

public class TeleportFollower : MonoBehaviour
{
    public MeshRenderer mesh;
    public GameObject chargeEffect;
    public GameObject shadow;

    public MMF_Player teleportFeedback;

    private Pushable _pushable;
    private VisualState _visualState;
    private VisualState? _nextVisualState;

    private void Awake()
    {
        TryGetComponent(out _pushable);
    }

    private void OnEnable()
    {
        SceneComponentList<TeleportFollowerList, TeleportFollower>.Get().Add(this);
        // Starts with the charge particles stopped; the visual state machine turns them on once
        // CanTeleport is true.
        Util.StopParticles(chargeEffect);
    }

    private void OnDisable()
    {
        SceneComponentList<TeleportFollowerList, TeleportFollower>.TryRemove(this);
    }

    private void Update()
    {
        var p = transform.position;
        // Shifts X by twice worldhalfOffsetX toward the other side. With an offset of 10, x = 3
        // gives -17. Mathf.Sign returns 1 for 0, so x = 0 goes to -20.
        p.x -= CameraController.Get().worldhalfOffsetX * 2 * Mathf.Sign(p.x);
        shadow.transform.position = p;

        UpdateVisuals();
    }

    private void UpdateVisuals()
    {
        // don't mess with visual state while pushing
        if (_pushable != null && _pushable.moving && !_pushable.falling) return;

        // Unknown is never queued by the decision switch below, so the throw can only be reached
        // if that changes.
        if (_nextVisualState != null)
        {
            _visualState = _nextVisualState.Value;
            _nextVisualState = null;

            switch (_visualState)
            {
                case VisualState.Unknown:
                    throw new Exception("Should not switch to Unknown state");
                case VisualState.On:
                    mesh.material.EnableKeyword("_EMISSION");
                    Util.PlayParticles(chargeEffect);
                    shadow.SetActive(true);
                    break;
                case VisualState.Off:
                    mesh.material.DisableKeyword("_EMISSION");
                    shadow.SetActive(false);
                    Util.StopParticles(chargeEffect);
                    break;
            }
        }

        // Decides the next state from CanTeleport; the change is applied at the start of a later
        // pass.
        switch (_visualState)
        {
            case VisualState.Unknown:
                _nextVisualState = CanTeleport() ? VisualState.On : VisualState.Off;
                break;
            case VisualState.On:
            {
                if (!CanTeleport()) _nextVisualState = VisualState.Off;
                break;
            }
            case VisualState.Off:
            {
                if (CanTeleport()) _nextVisualState = VisualState.On;
                break;
            }
        }
    }

    public bool CanTeleport()
    {
        // A moving pushable, falling or not, always reports false.
        if (_pushable != null && _pushable.moving) return false;
        return Util.TerrainCanTeleport(transform.position.ToCell3(), telefollow: true, isRamp: false);
    }

    private enum VisualState
    {
        Unknown,
        On,
        Off
    }
}
