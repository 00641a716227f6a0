/*
 * Tells whether any registered exit door sits in a given cell.
 */
using System.Linq;

public class ExitDoorList : SceneComponentList<ExitDoorList, ExitDoor>
{
    public bool Exists(Cell3 pos)
    {
        return Items().Any(item => item.transform.position.ToCell3() == pos);
    }
}
