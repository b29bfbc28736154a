using UnityEngine;

/// <summary>
/// The battle HUD part of GUIManager: the two players' health widgets and the factories for the
/// floating bars (health, capture progress) and the 3D range circles.
/// </summary>
public partial class GUIManager
{
    [Header("Battle HUD")]
    public HealthBar[] playerHealth = new HealthBar[2];
    public Transform barRoot;
    public Transform minimap;
    public HealthBar healthBarPrefab;
    public HealthBar captureBarPrefab;
    public HealthBar circularBarPrefab;
    public RangeIndicator3D rangeIndicatorPrefab;
    public MinimapDot minimapDotPrefab;

    public HealthBar AddHealthBar(IHealth target, Vector3 offset)
    {
        Squad squad = target as Squad;
        HealthBar bar = AddBar(healthBarPrefab, "HealthBar " + (squad ? squad.Type + " " + squad.netId : ((Component)target).name), offset);
        bar.targetHealth = target;
        return bar;
    }

    public GameObject AddCaptureBar(CaptureAreaComponent area, Vector3 offset)
    {
        HealthBar bar = AddBar(captureBarPrefab, "CaptureBar", offset);
        bar.captureArea = area;
        return bar.gameObject;
    }

    public GameObject AddCircularBar(CaptureAreaComponent area, Vector3 offset)
    {
        HealthBar bar = AddBar(circularBarPrefab, "CircularBar", offset);
        bar.captureArea = area;
        return bar.gameObject;
    }

    HealthBar AddBar(HealthBar prefab, string name, Vector3 offset)
    {
        HealthBar bar = NGUITools.AddChild(barRoot.gameObject, prefab.gameObject).GetComponent<HealthBar>();
        bar.name = name;
        bar.floating = true;
        bar.offset = offset;
        return bar;
    }

    /// <summary>
    /// The circle under a dragged card, tinted with the team colour; RangeIndicator3D moves it
    /// with the touch.
    /// </summary>
    public RangeIndicator3D AddRangeIndicator3D(UIWidget widget, Vector3 offset, Color color)
    {
        RangeIndicator3D indicator = NGUITools.AddChild(RangeIndicator3D.GetRangeContainer().gameObject, rangeIndicatorPrefab.gameObject).GetComponent<RangeIndicator3D>();
        indicator.targetWidget = widget;
        indicator.targetOffset = offset;
        indicator.SetColor(color);
        return indicator;
    }

    /// <summary>
    /// A character's range circle: it rides on the character in its team's colour.
    /// </summary>
    public GameObject AddNewRangeIndicator3D(Transform target, int team)
    {
        GameObject indicator = NGUITools.AddChild(target.gameObject, rangeIndicatorPrefab.gameObject);
        indicator.name = "RangeIndicator";
        indicator.GetComponent<RangeIndicator3D>().SetColor(MatchManager.GetTeamColor(team));
        return indicator;
    }
}
