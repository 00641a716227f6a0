/// <summary>
/// Scene registry that each enabled Switch adds itself to.
/// </summary>
public class SwitchList : SceneComponentList<SwitchList, Switch>
{
}
