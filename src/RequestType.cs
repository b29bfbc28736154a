/// <summary>
/// Kind of leaderboard request.
/// </summary>
public enum RequestType
{
    NONE,
    PLAYER,
    COMPANIES
}
