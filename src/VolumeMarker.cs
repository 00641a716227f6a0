/*
 * Tests points against an inclusive box of `size` cells starting at the object's position cell.
 */
using UnityEngine;

public class VolumeMarker : MonoBehaviour
{
    public Vector3Int size;

    public bool Contains(Vector3 p) {
        Cell3 mn = transform.position.ToCell3();
        Cell3 mx = mn + (size - new Vector3Int(1,1,1));
        CellBounds bounds = new CellBounds() { min = mn, max = mx };
        return bounds.Contains(p);
    }
}
