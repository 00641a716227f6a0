/// <summary>
/// Scene-wide registry of enabled Damageable components, built on SceneComponentList.
/// </summary>
public class DamageableList : SceneComponentList<DamageableList, Damageable>
{
}
