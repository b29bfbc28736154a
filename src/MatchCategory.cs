/// <summary>
/// Where a battle comes from.
/// </summary>
public enum MatchCategory
{
    RankedMatch,
    CampaignMatch,
    Tutorial
}
