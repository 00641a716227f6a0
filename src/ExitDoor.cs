/*
 * Keeps enabled doors in the scene-wide door list, removing them on disable, and reports triggers
 * to the level manager.
 */
using UnityEngine;

public class ExitDoor : MonoBehaviour
{
    void OnEnable()
    {
        SceneComponentList<ExitDoorList, ExitDoor>.Get().Add(this);
    }

    void OnDisable()
    {
        SceneComponentList<ExitDoorList, ExitDoor>.TryRemove(this);
    }

    public void OnTriggered()
    {
        LevelManager.Get().OnExitTrigger();
    }
}
