/// <summary>
/// Kind of battle, by the condition that wins it.
/// </summary>
public enum MatchType
{
    None,
    DestroyHQ,
    VictoryPointControl
}
