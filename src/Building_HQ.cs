/*
 * Records each team's headquarters in a static slot, team 0 or team 1, when Start runs and clears
 * it on destroy; other team numbers are not recorded.
 */
using UnityEngine;

public class Building_HQ : Building
{
    public static Building_HQ team0;
    public static Building_HQ team1;

    protected override void Start()
    {
        base.Start();
        if (team == 0)
            team0 = this;
        else if(team == 1)
            team1 = this;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (team == 0)
            team0 = null;
        else if (team == 1)
            team1 = null;
    }
}
