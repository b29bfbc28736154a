  /*
   * Shows one leaderboard row by reading the entry at index m_Position from the parent
   * Leaderboard's player or company list and filling its labels, sprites and colours. On enable,
   * Refresh finds the Leaderboard among the parents and polls until it holds data, then populates
   * the row. Every item also listens on the static OnLeaderboardUpdated event so rows refill after
   * each new response. The player list is checked before the company list, and rows belonging to
   * the local player or their company are tinted with m_MyColor.
   */
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using CompanyModule;

  public class LeaderboardItem : MonoBehaviour
  {
      /// <summary>
      /// Index into the Leaderboard's lists, set by Leaderboard when it creates the item; it is
      /// also the key LeaderboardSortByPosition orders the grid by.
      /// </summary>
      public int m_Position;
      public UILabel m_PositionLabel;
      public UILabel m_NameLabel;
      public UILabel m_ScoreLabel;
      public UISprite m_IconSprite;
      public UISprite m_RankSprite;
      public UISprite m_BadgeSprite;

      /// <summary>
      /// Null until Refresh finds it by searching up the parent chain; the inactive branch of
      /// OnLeaderboardUpdated can only populate once this is set.
      /// </summary>
      private Leaderboard m_Leaderboard;

      public CheckCompanyInfoButton _companyInfoButton;

      public Color m_MyColor = new Color(0, 255, 0);
      public Color m_OtherColor = new Color(255, 255, 255);

      /// <summary>
      /// Cached once and reused on every poll in Refresh, so waiting does not allocate a new object
      /// each tick.
      /// </summary>
      WaitForSeconds m_Wait = new WaitForSeconds(0.1f);

      void Start()
      {
          // Removing first keeps the handler registered at most once on the shared static event.
          Leaderboard.OnLeaderboardUpdated -= OnLeaderboardUpdated;
          Leaderboard.OnLeaderboardUpdated += OnLeaderboardUpdated;
      }

      private void OnDestroy()
      {
          // Without this, the static delegate would keep calling into a destroyed item.
          Leaderboard.OnLeaderboardUpdated -= OnLeaderboardUpdated;
      }

      void OnEnable()
      {
          // Cleared on each enable so an old badge or rank icon is not shown before Refresh fills
          // the row.
          if (m_BadgeSprite)
          {
              m_BadgeSprite.spriteName = string.Empty;
          }

          if (m_RankSprite)
          {
              m_RankSprite.spriteName = string.Empty;
          }

          StartCoroutine(Refresh());
      } // void OnEnable()

      /// <summary>
      /// Leaderboard nulls _companyInfoButton on player rows, so there the company is simply
      /// dropped.
      /// </summary>
      public void SetCompanyData(Company company)
      {
          if (_companyInfoButton)
          {
              _companyInfoButton._company = company;
          }
      }

      /// <summary>
      /// An active item re-reads its row through Refresh; an inactive one reads the same row,
      /// m_Position, at once.
      /// </summary>
      private void OnLeaderboardUpdated()
      {
          // Coroutines cannot be started on an inactive GameObject, so hidden rows read their
          // entry directly instead.
          if (gameObject && NGUITools.GetActive(gameObject))
          {
              StartCoroutine(Refresh());
          }
          else if (m_Leaderboard != null && m_Leaderboard.IsInitialized())
          {
              if (m_Leaderboard.isPlayerToplist())
              {
                  LeaderboardPlayer player = m_Leaderboard.GetLeaderboardPlayerAt(m_Position);
                  PopulateFromPlayerItem(player);
              }
              else if (m_Leaderboard.isCompanyToplist())
              {
                  LeaderboardCompany company = m_Leaderboard.GetLeaderboardCompanyAt(m_Position);
                  PopulateFromCompanyItem(company);
              }
          }

      }//OnLeaderboardUpdated

      private IEnumerator Refresh()
      {
          // Waits in 0.1 s steps; if no Leaderboard ancestor exists or it never receives data,
          // this loop never ends.
          while (m_Leaderboard == null || !m_Leaderboard.IsInitialized())
          {
              if (!m_Leaderboard)
              {
                  m_Leaderboard = NGUITools.FindInParents<Leaderboard>(gameObject);
              }

              yield return m_Wait;
          }


          if (m_Leaderboard)
          {
              if (m_Leaderboard.isPlayerToplist())
              {
                  LeaderboardPlayer player = m_Leaderboard.GetLeaderboardPlayerAt(m_Position);
                  PopulateFromPlayerItem(player);
              }
              else if (m_Leaderboard.isCompanyToplist())
              {
                  LeaderboardCompany company = m_Leaderboard.GetLeaderboardCompanyAt(m_Position);
                  PopulateFromCompanyItem(company);
              }
          }
      } // private IEnumerator Refresh ()

      private void PopulateFromPlayerItem(LeaderboardPlayer player)
      {
          // An empty id marks the placeholder Leaderboard stores for entries without an "id"
          // field; such rows, and indexes past the list end (which return null), hide every child
          // instead of showing blanks.
          if (player == null || m_PositionLabel == null || player.id == string.Empty)
          {
              NGUITools.SetActiveChildren(gameObject, false);
              return;
          }

          NGUITools.SetActiveChildren(gameObject, true);

          NGUITools.SetActive(m_BadgeSprite.gameObject, false);

          // A position of 3 is shown as "3.".
          m_PositionLabel.text = (player.position).ToString() + ".";
          m_NameLabel.text = player.name;
          m_ScoreLabel.text = player.score.ToString();

          //is not a company, then destory button
          UnityEngine.Object.Destroy(m_NameLabel.gameObject.GetComponent<CheckCompanyInfoButton>());

          if (m_RankSprite)
          {
              // The rank icon is chosen from the player's XP, not from their position.
              m_RankSprite.spriteName = ProfileManager.GetRankIconNameForXP(player.xp);
          }

          // Only the local player's own row gets m_MyColor; every other row is reset to
          // m_OtherColor, which matters because items can be repopulated.
          if (IsMe(player))
          {
              m_PositionLabel.color = m_MyColor;
              m_NameLabel.color = m_MyColor;
              m_ScoreLabel.color = m_MyColor;
          }
          else
          {
              m_PositionLabel.color = m_OtherColor;
              m_NameLabel.color = m_OtherColor;
              m_ScoreLabel.color = m_OtherColor;
          }
      } // private void PopulateFromPlayerItem (LeaderboardPlayer player)

      private void PopulateFromCompanyItem(LeaderboardCompany company)
      {
          if (company == null || !m_PositionLabel || company._id == string.Empty)
          {
              NGUITools.SetActiveChildren(gameObject, false);
              return;
          }

          NGUITools.SetActiveChildren(gameObject, true);

          // Company rows hide the rank sprite, while player rows hide the badge sprite.
          NGUITools.SetActive(m_RankSprite.gameObject, false);

          m_PositionLabel.text = (company._position).ToString() + ".";
          m_NameLabel.text = company._name;
          m_ScoreLabel.text = company._score.ToString();

          if (m_BadgeSprite)
          {
              m_BadgeSprite.spriteName = company._badge;
          }

          if (IsPlayersCompany(company))
          {
              m_PositionLabel.color = m_MyColor;
              m_NameLabel.color = m_MyColor;
              m_ScoreLabel.color = m_MyColor;
          }
          else
          {
              m_PositionLabel.color = m_OtherColor;
              m_NameLabel.color = m_OtherColor;
              m_ScoreLabel.color = m_OtherColor;
          }
      } // private void PopulateFromCompanyItem ()

      private bool IsMe(LeaderboardPlayer player)
      {
          return (player != null && player.id == ProfileManager.m_PlayerId);
      }

      private bool IsPlayersCompany(LeaderboardCompany company)
      {
          // Matches against the local player's clan id, so when that id is empty no real company
          // row is highlighted.
          return (company != null && company._id == ProfileManager.m_clanId);
      }

  } // public class LeaderboardItem : MonoBehaviour
