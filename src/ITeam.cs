/// <summary>
/// Something that belongs to one side of a battle.
/// </summary>
public interface ITeam
{
    int team { get; }
}
