  using System;
  using System.Collections;
  using System.Collections.Generic;
  using UnityEngine;
  using CompanyModule;
  #if UNITY_EDITOR
  using UnityEditor;
  #endif

  public class Leaderboard : MonoBehaviour
  {
      private List<LeaderboardPlayer> m_PlayerTopList = new List<LeaderboardPlayer>();
      private List<LeaderboardCompany> m_CompanyTopList = new List<LeaderboardCompany>();

      private List<Company> m_CompanyDataList = new List<Company>();

      public UILabel m_LoadingLabel;
      public UISprite m_LoadingIndicator;
      public UIGrid m_TopGrid;
      public UIGrid m_PlayerGrid;
      public UILabel RankedUnlocksLabel;
      public GameObject _leaderboardItemPrefab;

      public LeaderboardButton _playersListButton;
      public LeaderboardButton _companiesListButton;
      public GameObject _titleCompanies;
      public GameObject _titlePlayers;

      private bool _loadingToplist = false;
      private int _companiesInToplist = 0;
      private int _playersInToplist = 0;

      private int _leaderboardItemOffset = -68;
      private Vector3 _springTargetPosition = new Vector3(0f, 56f, 0f);

      public int _topListLimit = 25;
      
      private RequestType _lastRequestType = RequestType.PLAYER;

      internal static Action OnLeaderboardUpdated;
      
      void Start()
      {

      }

      void OnDestroy()
      {
          OnLeaderboardUpdated = null;
      }

      void OnEnable()
      {
          NGUITools.SetActive(RankedUnlocksLabel.gameObject, false);
          this.Refresh();
      }

      void OnDisable()
      {
          foreach (Transform child in this.m_TopGrid.gameObject.transform)
          {
              UnityEngine.Object.Destroy(child.gameObject);
          }
          foreach (Transform child in this.m_PlayerGrid.gameObject.transform)
          {
              UnityEngine.Object.Destroy(child.gameObject);
          }
          
          _loadingToplist = false;
          ResetScrollViewPosition();
      } // void OnDisable ()

      void Refresh()
      {
          StartCoroutine(RequestLeaderboard(_lastRequestType));
      } // private void Refresh ()

      /* Player Toplist Command */
      public void GetPlayerList()
      {
          if (_loadingToplist || _lastRequestType == RequestType.PLAYER)
          {
              return;
          }

          _loadingToplist = true;

          Reset();

          ActivateButton(RequestType.PLAYER);

          if (NGUITools.GetActive(_titlePlayers) == false)
          {
              NGUITools.SetActive(_titlePlayers, true);
          }

          if (NGUITools.GetActive(_titleCompanies))
          {
              NGUITools.SetActive(_titleCompanies, false);
          }

          StartCoroutine(RequestLeaderboard(RequestType.PLAYER));
      } // public void GetPlayerList ()

      /* Company Toplist Command */
      public void GetCompaniesList()
      {
          if (_loadingToplist || _lastRequestType == RequestType.COMPANIES)
          {
              return;
          }

          _loadingToplist = true;

          Reset();

          ActivateButton(RequestType.COMPANIES);

          if (NGUITools.GetActive(_titlePlayers))
          {
              NGUITools.SetActive(_titlePlayers, false);
          }

          if (NGUITools.GetActive(_titleCompanies) == false)
          {
              NGUITools.SetActive(_titleCompanies, true);
          }

          StartCoroutine(RequestLeaderboard(RequestType.COMPANIES));
      } // public void GetCompaniesList ()

      internal void Reset()
      {
          foreach (Transform child in this.m_TopGrid.gameObject.transform)
          {
              UnityEngine.Object.Destroy(child.gameObject);
          }
          foreach (Transform child in this.m_PlayerGrid.gameObject.transform)
          {
              UnityEngine.Object.Destroy(child.gameObject);
          }

          ResetScrollViewPosition();
      }

      public void ActivateButton(RequestType type)
      {
          switch (type)
          {
              //Not Available
              case RequestType.NONE:
                  {
                      break;
                  }
              case RequestType.PLAYER:
              {
                  _playersListButton.Activate();
                  _companiesListButton.Deactivate();

                  _lastRequestType = type;

                  NGUITools.SetActive(RankedUnlocksLabel.gameObject, false);
                  NGUITools.SetActive(m_PlayerGrid.gameObject, false);
                  break;
              } // case RequestType.PLAYER

              case RequestType.COMPANIES:
              {

                  _playersListButton.Deactivate();
                  _companiesListButton.Activate();

                  _lastRequestType = type;

                  NGUITools.SetActive(RankedUnlocksLabel.gameObject, false);
                  NGUITools.SetActive(m_PlayerGrid.gameObject, false);
                  break;
              } // case RequestType.COMPANIES
          } // switch (type)
      }
      
      private IEnumerator RequestLeaderboard(RequestType type)
      {
          _loadingToplist = true;

          ShowLoadingUI(true);

          Dictionary<string, string> header = ProfileManager.GetWWWHeader();

          _topListLimit = (int)GameConfig.GetConfigValue("TOPLIST_PLAYERS_LIMIT", 25f);

          WWW request = null;
          if (type == RequestType.PLAYER)
          {
              request = new WWW(NetworkRequestManager.SERVER_URL + "/toplist/" + _topListLimit + "/" + ProfileManager.m_PlayerId, null, header);
          }
          else if (type == RequestType.COMPANIES && !string.IsNullOrEmpty(ProfileManager.m_clanId))
          {
              request = new WWW(NetworkRequestManager.SERVER_URL + "/clantoplist/" + _topListLimit + "/" + ProfileManager.m_clanId + "/" + ProfileManager.m_PlayerId, null, header);
          }
          else
          {
              request = new WWW(NetworkRequestManager.SERVER_URL + "/clantoplist/" + _topListLimit + "/" + ProfileManager.m_PlayerId, null, header);
          }
          

          yield return request;

          if (!string.IsNullOrEmpty(request.error))
          {
              Debug.LogError("Player data returned error on saving: " + request.error);
              ShowLoadingUI(false);
              _loadingToplist = false;
          }
          else
          {
              _companiesInToplist = 0;
              _playersInToplist = 0;
              OnDataReceived(request.text, type);
              
              yield return new WaitForSeconds(0.25f);

              ShowLoadingUI(false);

              if (type == RequestType.PLAYER)
              {
                  int playerLevel = ProfileManager.m_PlayerRank;
                  int rankedRequired = (int)GameConfig.GetConfigValue("RANKED_UNLOCKS_AT_LEVEL", 5f);
                  bool showPosition = (playerLevel >= rankedRequired) ? true : false;

                  NGUITools.SetActive(m_PlayerGrid.gameObject, showPosition);
                  NGUITools.SetActive(RankedUnlocksLabel.gameObject, !showPosition);
                      
                  RankedUnlocksLabel.text = "Ranked play unlocked at player level " + rankedRequired;
              }
              else if (type == RequestType.COMPANIES)
              {
                  bool showPosition = (string.IsNullOrEmpty(ProfileManager.m_clanId)) ? false : true;

                  NGUITools.SetActive(m_PlayerGrid.gameObject, showPosition);
                  NGUITools.SetActive(RankedUnlocksLabel.gameObject, !showPosition);
                  RankedUnlocksLabel.text = "You don't belong to a company";
              }

              _loadingToplist = false;   
          }
      } // private IEnumerator RequestLeaderboard ()

      internal void OnDataReceived(string data, RequestType type)
      {
          if (this == null)
              return;

          JSONObject json = new JSONObject(data);

          if (json)
          {
              this.m_CompanyTopList.Clear();
              this.m_PlayerTopList.Clear();
              this.m_CompanyDataList.Clear();

              switch (type)
              {
                  case RequestType.PLAYER:
                      {
                          if (json["toplist"].IsArray)
                          {
                              string playerIdentifier = string.Empty;
                              int playerPosition = -1;
                              string playerName = string.Empty;
                              int playerScore = -1;
                              int playerXp = -1;

                              for (int i = 0; i < json["toplist"].Count; i++)
                              {
                                  playerIdentifier = string.Empty;
                                  playerPosition = -1;
                                  playerName = string.Empty;
                                  playerScore = -1;
                                  playerXp = -1;

                                  if (json["toplist"][i].HasField("id") == false)
                                  {
                                      m_PlayerTopList.Add(new LeaderboardPlayer(playerIdentifier, playerPosition, playerName, playerScore, playerXp));
                                      continue;
                                  }

                                  if (!string.IsNullOrEmpty(json["toplist"][i]["id"].str))
                                      playerIdentifier = json["toplist"][i]["id"].str;

                                  if (json["toplist"][i]["position"])
                                      playerPosition = (int)json["toplist"][i]["position"].n;

                                  if (!string.IsNullOrEmpty(json["toplist"][i]["name"].str))
                                      playerName = json["toplist"][i]["name"].str;

                                  if (json["toplist"][i]["position"])
                                      playerScore = (int)json["toplist"][i]["score"].n;

                                  if (json["toplist"][i]["position"])
                                      playerXp = (int)json["toplist"][i]["xp"].n;

                                  m_PlayerTopList.Add(new LeaderboardPlayer(playerIdentifier, playerPosition, playerName, playerScore, playerXp));

                                  AddToplistItem(playerPosition, i, type);
                              } // for (int i = 0; i < json["toplist"].Count; i++)

                              _playersInToplist = m_PlayerTopList.Count;
                          } // if (json["toplist"].IsArray)
                          break;
                      } // case "player":

                  case RequestType.COMPANIES:
                      {
                          if (json["toplist"])
                          {
                              if (json["toplist"].IsArray)
                              {
                                  string companyIdentifier = string.Empty;
                                  int companyPosition = 1;
                                  string companyName = string.Empty;
                                  int companyScore = -1;
                                  int companyScoreReq = -1;
                                  string companyIconName = string.Empty;
                                  string companyDescription = string.Empty;
                                  string companyType = string.Empty;

                                  for (int i = 0; i < ((json["toplist"].Count > _topListLimit) ? _topListLimit : json["toplist"].Count); i++)
                                  {
                                      companyIdentifier = string.Empty;
                                      companyPosition = 1;
                                      companyName = string.Empty;
                                      companyScore = -1;
                                      companyScoreReq = -1;
                                      companyIconName = string.Empty;
                                      companyDescription = string.Empty;
                                      companyType = string.Empty;

                                      if (json["toplist"][i].HasField("id") == false)
                                      {
                                          m_CompanyTopList.Add(new LeaderboardCompany(companyIdentifier,
                                          companyPosition, companyName, companyScore, companyIconName));

                                          m_CompanyDataList.Add(new Company());
                                          continue;
                                      }

                                      if (!string.IsNullOrEmpty(json["toplist"][i]["id"].str))
                                          companyIdentifier = json["toplist"][i]["id"].str;

                                      if (json["toplist"][i]["position"])
                                          companyPosition = (int)json["toplist"][i]["position"].n;

                                      if (!string.IsNullOrEmpty(json["toplist"][i]["name"].str))
                                          companyName = json["toplist"][i]["name"].str;

                                      if (json["toplist"][i]["score"])
                                          companyScore = (int)json["toplist"][i]["score"].n;

                                      if (json["toplist"][i]["score_requirement"])
                                          companyScoreReq = (int)json["toplist"][i]["score_requirement"].n;

                                      if (!string.IsNullOrEmpty(json["toplist"][i]["badge"].str))
                                          companyIconName = json["toplist"][i]["badge"].str;

                                      if (!string.IsNullOrEmpty(json["toplist"][i]["description"].str))
                                          companyDescription = json["toplist"][i]["description"].str;

                                      if (!string.IsNullOrEmpty(json["toplist"][i]["type"].str))
                                          companyType = json["toplist"][i]["type"].str;

                                      m_CompanyTopList.Add(new LeaderboardCompany(companyIdentifier,
                                       companyPosition, companyName, companyScore, companyIconName));

                                      Company company = new Company();
                                      company._id = companyIdentifier;
                                      company._name = companyName;
                                      company._score = companyScore;
                                      company._scoreReq = companyScoreReq;
                                      company._description = companyDescription;
                                      company._icon = companyIconName;
                                      company._type = companyType;

                                      if (json["toplist"][i]["members"])
                                      {
                                          if (json["toplist"][i]["members"].IsArray)
                                          {
                                              for (int j = 0; j < json["toplist"][i]["members"].Count; j++)
                                              {
                                                  CompanyMember member = new CompanyMember();

                                                  if (!string.IsNullOrEmpty(json["toplist"][i]["members"][j]["player_id"].str))
                                                      member._id = json["toplist"][i]["members"][j]["player_id"].str;

                                                  if (!string.IsNullOrEmpty(json["toplist"][i]["members"][j]["name"].str))
                                                      member._name = json["toplist"][i]["members"][j]["name"].str;

                                                  if (json["toplist"][i]["members"][j]["rank"])
                                                      member._rank = (int)json["toplist"][i]["members"][j]["rank"].n;

                                                  if (json["toplist"][i]["members"][j]["score"])
                                                      member._score = (int)json["toplist"][i]["members"][j]["score"].n;

                                                  if (json["toplist"][i]["members"][j]["xp"])
                                                      member._experience = (int)json["toplist"][i]["members"][j]["xp"].n;

                                                  member._company = company;

                                                  company._members.Add(member);
                                              }

                                              company._members.Sort();
                                          }
                                      }
                                      //add to grid
                                      m_CompanyDataList.Add(company);
                                      AddToplistItem(companyPosition, i, type);
                                  }

                                  _companiesInToplist = m_CompanyTopList.Count;
                              }
                          }

                      }
                      break;
              }

              m_TopGrid.onCustomSort = Leaderboard.LeaderboardSortByPosition;
              m_TopGrid.Reposition();
              ResetScrollViewPosition();

              UpdateToplistScrollCollider();
          }
          
          // placement in toplist
          if (type == RequestType.PLAYER)
          {
              if (json && json["position"].IsArray)
              {
                  for (int i = 0; i < json["position"].Count; i++)
                  {
                      if (json["position"][i].HasField("id") == false)
                      {
                          m_PlayerTopList.Add(new LeaderboardPlayer(string.Empty, -1, string.Empty, -1, -1));
                          continue;
                      }

                      JSONObject entry = json["position"][i];

                      string playerIdentifier = entry["id"].str;
                      int playerPosition = (int)entry["position"].n;
                      string playerName = entry["name"].str;
                      int playerScore = (int)entry["score"].n;
                      int playerxp = (int)entry["xp"].n;

                      m_PlayerTopList.Add(new LeaderboardPlayer(playerIdentifier, playerPosition, playerName, playerScore, playerxp));
                      if (json["toplist"].Count == _topListLimit)
                      {
                          //this means the players position is in the list, so we need to start creating this list from the end of list
                          AddPlayerPositionItem(playerPosition, (i + _topListLimit), type);
                      }
                      else
                      {
                          AddPlayerPositionItem(playerPosition, (i + _playersInToplist), type);
                      }
                  }

                  m_PlayerGrid.onCustomSort = Leaderboard.LeaderboardSortByPosition;
                  m_PlayerGrid.Reposition();
              }
          }//player
          else if (type == RequestType.COMPANIES)
          {
              if (json && json["position"])
              {
                  if (json && json["position"].IsArray)
                  {
                      string companyIdentifier = string.Empty;
                      int companyPosition = 1;
                      string companyName = string.Empty;
                      int companyScore = -1;
                      int companyScoreReq = -1;
                      string companyIconName = string.Empty;
                      string companyDescription = string.Empty;
                      string companyType = string.Empty;

                      for (int i = 0; i < json["position"].Count; i++)
                      {
                          companyIdentifier = string.Empty;
                          companyPosition = 1;
                          companyName = string.Empty;
                          companyScore = -1;
                          companyScoreReq = -1;
                          companyIconName = string.Empty;
                          companyDescription = string.Empty;
                          companyType = string.Empty;

                          if (json["position"][i].HasField("id") == false)
                          {
                              m_CompanyTopList.Add(new LeaderboardCompany(companyIdentifier,
                              companyPosition, companyName, companyScore, companyIconName));

                              m_CompanyDataList.Add(new Company());
                              continue;
                          }

                          if (!string.IsNullOrEmpty(json["position"][i]["id"].str))
                              companyIdentifier = json["position"][i]["id"].str;

                          if (json["position"][i]["position"])
                              companyPosition = (int)json["position"][i]["position"].n;

                          if (!string.IsNullOrEmpty(json["position"][i]["name"].str))
                              companyName = json["position"][i]["name"].str;

                          if (json["position"][i]["score"])
                              companyScore = (int)json["position"][i]["score"].n;

                          if (json["position"][i]["score_requirement"])
                              companyScoreReq = (int)json["position"][i]["score_requirement"].n;

                          if (!string.IsNullOrEmpty(json["position"][i]["badge"].str))
                              companyIconName = json["position"][i]["badge"].str;

                          if (!string.IsNullOrEmpty(json["position"][i]["description"].str))
                              companyDescription = json["position"][i]["description"].str;

                          if (!string.IsNullOrEmpty(json["position"][i]["type"].str))
                              companyType = json["position"][i]["type"].str;

                          m_CompanyTopList.Add(new LeaderboardCompany(companyIdentifier,
                           companyPosition, companyName, companyScore, companyIconName));

                          Company company = new Company();
                          company._id = companyIdentifier;
                          company._name = companyName;
                          company._score = companyScore;
                          company._scoreReq = companyScoreReq;
                          company._description = companyDescription;
                          company._icon = companyIconName;
                          company._type = companyType;

                          if (json["position"][i]["members"])
                          {
                              if (json["position"][i]["members"].IsArray)
                              {
                                  for (int j = 0; j < json["position"][i]["members"].Count; j++)
                                  {
                                      CompanyMember member = new CompanyMember();

                                      if (!string.IsNullOrEmpty(json["position"][i]["members"][j]["player_id"].str))
                                          member._id = json["position"][i]["members"][j]["player_id"].str;

                                      if (!string.IsNullOrEmpty(json["position"][i]["members"][j]["name"].str))
                                          member._name = json["position"][i]["members"][j]["name"].str;

                                      if (json["position"][i]["members"][j]["rank"])
                                          member._rank = (int)json["position"][i]["members"][j]["rank"].n;

                                      if (json["position"][i]["members"][j]["score"])
                                          member._score = (int)json["position"][i]["members"][j]["score"].n;

                                      if (json["position"][i]["members"][j]["xp"])
                                          member._experience = (int)json["position"][i]["members"][j]["xp"].n;

                                      member._company = company;

                                      company._members.Add(member);
                                  }

                                  company._members.Sort();
                              }
                          }

                          m_CompanyDataList.Add(company);
                          //this means the players position is in the list, so we need to start creating this list from the end of list

                          if (json["toplist"].Count == _topListLimit)
                          {
                              AddPlayerPositionItem(companyPosition, (i + _topListLimit), type);
                          }
                          else
                          {
                              AddPlayerPositionItem(companyPosition, (i + _companiesInToplist), type);
                          }
                      }

                      m_PlayerGrid.onCustomSort = Leaderboard.LeaderboardSortByPosition;
                      m_PlayerGrid.Reposition();
                      
                  }
              }
          }

          if (OnLeaderboardUpdated != null)
          {
              OnLeaderboardUpdated();
          }
      } // internal void OnDataReceived ()

      private void UpdateToplistScrollCollider()
      {
          // Update collider for player and company list
          BoxCollider collider = m_TopGrid.gameObject.GetComponent<BoxCollider>();
          if (collider)
          {
              Vector3 size = collider.size;
              float height = _leaderboardItemOffset * _topListLimit;
              collider.size = new Vector3(size.x, height, size.z);

              Vector3 colliderCenter = collider.center;
              collider.center = new Vector3(colliderCenter.x, height / 2f, colliderCenter.z);
          }
      }

      private void ResetScrollViewPosition()
      {
          UIDragScrollView dragScrollView = m_TopGrid.GetComponent<UIDragScrollView>();
          if (dragScrollView && dragScrollView.scrollView)
          {
              SpringPanel springPanel = dragScrollView.scrollView.gameObject.GetComponent<SpringPanel>();
              if (springPanel)
              {
                  springPanel.target = _springTargetPosition;
                  springPanel.enabled = true;
              }
          }
      }

      private void AddToplistItem(int position, int index, RequestType type)
      {
          GameObject item = UnityEngine.Object.Instantiate(_leaderboardItemPrefab);
          item.transform.SetParent(m_TopGrid.gameObject.transform);
          item.transform.localScale = new Vector3(1f, 1f, 1f);
          item.transform.localPosition = new Vector3(0f, _leaderboardItemOffset * index, 0f);
          item.name = "Item_" + position;

          LeaderboardItem leaderItem = item.GetComponent<LeaderboardItem>();
          if (leaderItem)
          {
              leaderItem.m_Position = index;
              if (type != RequestType.COMPANIES)
              {
                  leaderItem._companyInfoButton = null;
              }
              else
              {
                  leaderItem.SetCompanyData(m_CompanyDataList[index]);
              }
          }
      }

      private void AddPlayerPositionItem(int position, int index, RequestType type)
      {
          GameObject item = UnityEngine.Object.Instantiate(_leaderboardItemPrefab);
          item.transform.SetParent(m_PlayerGrid.gameObject.transform);
          item.transform.localScale = new Vector3(1f, 1f, 1f);
          item.transform.localPosition = new Vector3(0f, _leaderboardItemOffset * index, 0f);
          item.name = "Item_" + position;

          LeaderboardItem leaderItem = item.GetComponent<LeaderboardItem>();
          if (leaderItem)
          {
              leaderItem.m_Position = index;
              if (type != RequestType.COMPANIES)
              {
                  leaderItem._companyInfoButton = null;
              }
              else
              {
                  leaderItem.SetCompanyData(m_CompanyDataList[index]);
              }
          }
      }

      public static int LeaderboardSortByPosition(Transform a, Transform b)
      {
          LeaderboardItem itemA = a.GetComponent<LeaderboardItem>();
          LeaderboardItem itemB = b.GetComponent<LeaderboardItem>();

          if (itemA.m_Position < itemB.m_Position)
              return -1;

          if (itemA.m_Position > itemB.m_Position)
              return 1;

          return 0;
      } // public int LeaderboardSortByPosition ()

      internal LeaderboardPlayer GetLeaderboardPlayerAt(int idx)
      {
          if (m_PlayerTopList == null || idx < 0 || idx >= m_PlayerTopList.Count)
              return null;

          return m_PlayerTopList[idx];
      } // internal LeaderboardPlayer GetLeaderboardPlayerAt ()

      internal LeaderboardCompany GetLeaderboardCompanyAt(int idx)
      {
          if (m_CompanyTopList == null || idx < 0 || idx >= m_CompanyTopList.Count)
              return null;

          return m_CompanyTopList[idx];
      } // private LeaderboardCompany GetLeaderboardCompanyAt()

      internal bool IsInitialized()
      {
          return (m_PlayerTopList.Count > 0 || m_CompanyTopList.Count > 0);
      }

      internal bool isCompanyToplist()
      {
          return (m_CompanyTopList.Count > 0);
      }

      internal bool isPlayerToplist()
      {
          return (m_PlayerTopList.Count > 0);
      }

      private void ShowLoadingUI(bool show)
      {
          NGUITools.SetActive(m_LoadingLabel, show);
          NGUITools.SetActive(m_LoadingIndicator, show);
          NGUITools.SetActive(m_TopGrid.gameObject, !show);
          NGUITools.SetActive(m_PlayerGrid.gameObject, !show);
      }
  } // public class Leaderboard : MonoBehaviour
