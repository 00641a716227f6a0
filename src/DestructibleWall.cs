/*
 * Shows the one wall mesh that matches the health left after a hit, or none at all.
 */
using UnityEngine;

public class DestructibleWall : MonoBehaviour
{
    public MeshRenderer health3;
    public MeshRenderer health2;
    public MeshRenderer health1;

    public void OnTakeDamage(int _prevHealth, int curHealth, float _invicibilityTime)
    {
        // Every mesh is hidden first, so a health of 3 or more, or 0 and below, leaves none
        // visible.
        health3.enabled = false;
        health2.enabled = false;
        health1.enabled = false;
        
        if (curHealth == 2)
        {
            health2.enabled = true;
            return;
        }

        if (curHealth == 1)
            health1.enabled = true;
    }
}
