/*
 * Deactivates its GameObject once play starts, so the object shows only while editing.
 */
using UnityEngine;

public class DisableInPlay : MonoBehaviour
{
    private void Start()
    {
        if (Application.isPlaying)
        {
            gameObject.SetActive(false);
        }
    }
}
