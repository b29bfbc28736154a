/*
 * Loads the company rank table from game config, then the player's own company, and keeps both in
 * static fields. Init starts the chain, and ranks are parsed once GameConfig is ready. That step
 * then requests the company information, whose reply either fills _myCompany and the player's rank
 * or, when empty, starts a company search instead. Search results land in _companySearchResult and
 * are announced through OnSearchLoaded. Both replies are turned into Company objects by
 * CreateCompanyFromJson.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CompanyModule
{
    public class CompanyManager
    {
        /// <summary>
        /// The medal requirement runs from 0 to 3500 in steps of 100, which gives 36 possible
        /// values, with 1000 as the default.
        /// </summary>
        public static int _minimumMedalReq = 0;
        public static int _defaultMedalReq = 1000;
        public static int _maximumMedalReq = 3500;
        public static int _medalReqStep = 100;

        public static int _companyCreationCost = 5000;

        internal static Company _myCompany = new Company();
        internal static CompanyRank _myRankInfo = new CompanyRank();

        internal static List<Company> _companySearchResult = new List<Company>();
        internal static List<CompanyRank> _allPossibleRanks = new List<CompanyRank>();

        /// <summary>
        /// Starts at 6 and keeps that value when the player is not found among the loaded members.
        /// </summary>
        internal static int _playerRank = 6;

        /// <summary>
        /// Raised after a non-empty search reply has been parsed. An empty reply clears the results
        /// without raising it.
        /// </summary>
        internal static System.Action OnSearchLoaded;

        internal static void Init()
        {
            LoadRanksInfo();
        }

        private static void LoadRanksInfo()
        {
            // If config is not ready yet, the loader is queued on the config event, so the ranks
            // and the company request follow whenever config arrives.
            if (GameConfig._gameConfigLoaded)
            {
                LoadCompanyRanksInfo();
            }
            else
            {
                GameConfig.OnGameConfigLoaded += LoadCompanyRanksInfo;
            }
        }

        private static void LoadCompanyRanksInfo()
        {
            // Unsubscribing first means the handler runs once per subscription even if the config
            // event fires again.
            GameConfig.OnGameConfigLoaded -= LoadCompanyRanksInfo;

            JSONObject ranks = GameConfig.GetConfigValue("COMPANY_RANKS", new JSONObject());
            // _allPossibleRanks is only appended to here, so each run adds a full set of entries.
            // A missing key leaves that rank's default: a null name, rank 0 and false permissions.
            if (ranks.IsArray)
            {
                for (int i = 0; i < ranks.Count; i++)
                {
                    JSONObject rankData = ranks[i];

                    CompanyRank rank = new CompanyRank();
                    if (rankData.keys.Contains("name"))
                    {
                        rank._name = rankData["name"].str;
                    }
                    if (rankData.keys.Contains("rank"))
                    {
                        rank._rank = (int)rankData["rank"].n;
                    }
                    if (rankData.keys.Contains("permission"))
                    {
                        var permissions = rankData["permission"];

                        if (permissions.keys.Contains("invite"))
                        {
                            rank._canInvite = permissions["invite"].b;
                        }
                        if (permissions.keys.Contains("kick"))
                        {
                            rank._canKick = permissions["kick"].b;
                        }
                        if (permissions.keys.Contains("promote"))
                        {
                            rank._canPromote = permissions["promote"].b;
                        }
                        if (permissions.keys.Contains("demote"))
                        {
                            rank._canDemote = permissions["demote"].b;
                        }
                        if (permissions.keys.Contains("settings"))
                        {
                            rank._canChangeSettings = permissions["settings"].b;
                        }
                        if (permissions.keys.Contains("accept_invite"))
                        {
                            rank._canAcceptInvite = permissions["accept_invite"].b;
                        }
                    }

                    _allPossibleRanks.Add(rank);
                }
            }

            // The company request is chained here so that the rank lookups in OnCompanyLoaded find
            // a filled rank table.
            LoadCompanyInfo();
        }

        internal static string GetCompanyRankName(int rank)
        {
            for (int i = 0; i < _allPossibleRanks.Count; i++)
            {
                if (_allPossibleRanks[i]._rank == rank)
                    return _allPossibleRanks[i]._name;
            }

            // Returns the name of the first rank entry with that number, or an empty string when
            // none matches.
            return string.Empty;
        }

        private static void LoadCompanyInfo()
        {
            if (NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.GetCompanyInformation(NetworkRequestManager.Instance, OnCompanyLoaded);
            }
        }

        private static void LoadSuggestedCompanies(string searchTerm)
        {
            if (NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.SearchCompany(NetworkRequestManager.Instance, searchTerm, OnCompanySearched);
            }
        }

        internal static void OnCompanyLoaded(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                // An empty reply is treated as having no company, and a search with an empty term
                // is started instead.
                LoadSuggestedCompanies(string.Empty);
                return;
            }

            JSONObject dataJson = new JSONObject(data);
            if (dataJson != null && dataJson.keys != null)
            {
                if (dataJson.keys.Contains("clan"))
                {
                    JSONObject companyJson = dataJson["clan"];
                    if (companyJson)
                    {
                        _myCompany = CreateCompanyFromJson(companyJson);

                        // Only an empty clan id is replaced. A null id is not equal to
                        // string.Empty and stays null, which then also skips the name update
                        // below.
                        if (ProfileManager.m_clanId == string.Empty)
                        {
                            ProfileManager.m_clanId = _myCompany._id;
                        }

                        if (ProfileManager.m_clanId == _myCompany._id)
                        {
                            ProfileManager.m_clanName = _myCompany._name;
                            LobbyMainMenu.instance.UpdateClanNameLabel(ProfileManager.m_clanName);
                        }

                        // If the player appears more than once, the last matching entry sets the
                        // rank.
                        for (int i = 0; i < _myCompany._members.Count; i++)
                        {
                            if (_myCompany._members[i]._id == ProfileManager.m_PlayerId)
                            {
                                _playerRank = _myCompany._members[i]._rank;
                            }
                        }

                        // The rank lookup likewise keeps the last match. With no match,
                        // _myRankInfo keeps its previous value.
                        for (int i = 0; i < _allPossibleRanks.Count; i++)
                        {
                            if (_allPossibleRanks[i]._rank == _playerRank)
                            {
                                _myRankInfo = _allPossibleRanks[i];
                            }
                        }
                    }
                }
            }
        }

        internal static void OnCompanySearched(string data)
        {
            // Results are cleared first, so an empty reply leaves an empty list.
            _companySearchResult.Clear();

            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            JSONObject dataJson = new JSONObject(data);
            if (dataJson.IsArray)
            {
                for (int i = 0; i < dataJson.Count; i++)
                {
                    _companySearchResult.Add(CreateCompanyFromJson(dataJson[i]));
                }
            }

            if (OnSearchLoaded != null)
            {
                OnSearchLoaded();
            }
        }

        internal static Company CreateCompanyFromJson(JSONObject company)
        {
            Company newCompany = new Company();
            // name, badge, score, score_requirement, type and _id are read without checking that
            // the key exists. description and the member fields player_id, name and xp are
            // optional.
            newCompany._name = company["name"].str;
            newCompany._icon = company["badge"].str;
            if (company.keys.Contains("description"))
            {
                newCompany._description = company["description"].str;
            }
            newCompany._score = (int)company["score"].n;
            newCompany._scoreReq = (int)company["score_requirement"].n;
            newCompany._type = company["type"].str;
            newCompany._id = company["_id"].str;

            if (company.keys.Contains("members") && company["members"].IsArray)
            {
                for (int i = 0; i < company["members"].Count; i++)
                {
                    JSONObject member = company["members"][i];
                    CompanyMember clanMember = new CompanyMember();
                    if (member.keys.Contains("player_id"))
                    {
                        clanMember._id = member["player_id"].str;
                    }
                    if (member.keys.Contains("name"))
                    {
                        clanMember._name = member["name"].str;
                    }
                    if (member.keys.Contains("xp"))
                    {
                        clanMember._experience = (int)member["xp"].n;
                    }
                    // rank and score are read for every member without a presence check.
                    clanMember._rank = (int)member["rank"].n;
                    clanMember._score = (int)member["score"].n;

                    // Each member points back at its company, so the two objects reference each
                    // other.
                    clanMember._company = newCompany;

                    newCompany._members.Add(clanMember);
                }
                // Sorting uses CompanyMember.CompareTo, which puts higher scores first.
                newCompany._members.Sort();
            }

            return newCompany;
        }

        internal static void UpdateCompanyInformation()
        {
            // Only re-requests the company; the rank table is not reloaded.
            LoadCompanyInfo();
        }
    }
}
