using System.Collections.Generic;
using CharacterModule;
using PlayerUnitsModule;
using UnityEngine;

/// <summary>
/// A bar in the battle HUD. A floating bar (made by GUIManager) stays over its target on screen: a
/// squad's leader, a building or a capture area. Unfloating, it is one player's health widget. The
/// bar shows the target's health, or the area's capture progress and owner, in the team colour. A
/// squad's bar also carries the LinePath that a drag turns into a path, and keeps a minimap dot for
/// each live character of the squad.
/// </summary>
public class HealthBar : NGBehaviour
{
    public IHealth targetHealth;
    public UILabel playerName;
    public UIWidget healthBarFill;
    public UIProgressBar bar;
    public UISprite typeIcon;
    public CardStars stars;
    public GameObject tutorialHint;

    internal CaptureAreaComponent captureArea;
    internal bool floating;
    internal Vector3 offset;

    List<MinimapDot> dots = new List<MinimapDot>();

    public void SetColor(Color color)
    {
        if (healthBarFill)
            healthBarFill.color = color;
    }

    public void SetStars(int rank)
    {
        if (stars)
            stars.SetStars(rank);
    }

    public void SetCharacterType(CharacterManager.CharacterTypes type)
    {
        if (typeIcon)
            typeIcon.spriteName = PlayerUnitsManager.GetUnitInsigniaSprite(type);
    }

    public void ShowBar()
    {
        if (bar)
            NGUITools.SetActive(bar.gameObject, true);
    }

    public void AddTutorialComponents(bool show)
    {
        if (tutorialHint)
            NGUITools.SetActive(tutorialHint, show);
    }

    void Start()
    {
        if (captureArea)
            name += captureArea.name.Substring(captureArea.name.LastIndexOf(' '));
    }

    /// <summary>
    /// The copy that a drag makes of a squad's bar stays under the finger, not over the squad.
    /// </summary>
    void OnClone(GameObject original)
    {
        floating = false;
        targetHealth = null;
    }

    void LateUpdate()
    {
        Transform follow = null;
        float value = 0f;
        if (captureArea)
        {
            follow = captureArea.cachedTransform;
            value = captureArea.m_totalCaptureAmount;
            int team = captureArea.CurrentTeamOwner >= 0 ? captureArea.CurrentTeamOwner : captureArea.CapturingTeam;
            SetColor(team >= 0 ? MatchManager.GetTeamColor(team) : Color.white);
            if (playerName && MatchManager.instance)
                playerName.text = captureArea.CurrentType + ": " + (captureArea.CurrentTeamOwner >= 0 ? MatchManager.instance.GetTeamName(captureArea.CurrentTeamOwner) : "neutral");
        }
        else if (targetHealth != null && targetHealth as Component)
        {
            Squad squad = targetHealth as Squad;
            follow = squad ? (squad.leaderCharacter ? squad.leaderCharacter.cachedTransform : null) : ((Component)targetHealth).transform;
            value = targetHealth.healthPercentage;
            if (squad && floating)
                UpdateDots(squad);
        }

        if (bar)
            bar.value = float.IsNaN(value) ? 0f : Mathf.Clamp01(value);

        Camera cam = Camera.main;
        if (floating && follow && cam && UICamera.currentCamera)
        {
            cachedTransform.position = UICamera.currentCamera.ScreenToWorldPoint(cam.WorldToScreenPoint(follow.position + offset));
        }
    }

    void UpdateDots(Squad squad)
    {
        GUIManager gm = GUIManager.instance;
        for (int i = dots.Count - 1; i >= 0; i--)
        {
            if (!dots[i] || !dots[i].target || !dots[i].target.isAlive)
            {
                if (dots[i])
                    Destroy(dots[i].cachedGameObject);
                dots.RemoveAt(i);
            }
        }
        if (!gm || !gm.minimapDotPrefab || !gm.minimap)
            return;

        for (int i = 0; i < squad.characters.Count; i++)
        {
            Character c = squad.characters[i];
            if (!c || !c.isAlive || dots.Exists(d => d.target == c))
                continue;

            MinimapDot dot = NGUITools.AddChild(gm.minimap.gameObject, gm.minimapDotPrefab.gameObject).GetComponent<MinimapDot>();
            dot.name = "Dot " + c.name;
            dot.target = c;
            if (dot.sprite)
                dot.sprite.color = MatchManager.GetTeamColor(c.team);
            if (dot.playerSprite)
                NGUITools.SetActive(dot.playerSprite.gameObject, Squad.playerInstance && c.team == Squad.playerInstance.team);
            dots.Add(dot);
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < dots.Count; i++)
        {
            if (dots[i])
                Destroy(dots[i].cachedGameObject);
        }
    }
}
