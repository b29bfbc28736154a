/*
 * Fills a company detail view from a Company, or from a JSON string that carries one under "clan".
 * It builds one member row per member under _list and stacks those rows vertically, giving the
 * selected row more space. SetUpCompany uses ProfileManager.m_clanId to decide whether the player
 * is viewing their own company. That choice switches between the leave button and the join/apply
 * button and gates the settings button. Rows call back into OnItemSelected, which lays the list
 * out again through DrawItemList. Join, apply and leave send requests through
 * CompanyModuleRequests; the replies update CompanyManager or ProfileManager state and switch
 * panels through GUIManager and the menu bar.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CompanyModule
{
    public class CompanyInfoPanel : MonoBehaviour
    {
        public UISprite _companyIcon;
        public UILabel _companyName;
        public UILabel _companyDescription;
        public UILabel _companyScore;
        public UILabel _companyMembers;
        public UILabel _joinLabel;
        public CompanyMenuBar _bar;

        private Company _company;

        public GameObject _list;

        public GameObject _settingsButton;
        public GameObject _memberItemRes;
        public GameObject _joinButton;
        public GameObject _leaveButton;

        /// <summary>
        /// Vertical spacing in local units that DrawItemList subtracts for each row; _itemHeight is
        /// the running offset it rebuilds from zero on every layout.
        /// </summary>
        private int _unselectedHeight = 100;
        private int _selectedHeight = 175;
        private int _itemHeight = 0;

        /// <summary>
        /// Rows created by SetUpCompany, in member order; this order drives both the layout and the
        /// shown positions.
        /// </summary>
        List<VisualMemberInfoItem> _visualItems;

        void Awake()
        {
            _visualItems = new List<VisualMemberInfoItem>();
        }

        internal void SetUpCompany(string data)
        {
            // Null or empty input does nothing and leaves the previously shown company in place; a
            // reply without a "clan" key also leaves the panel untouched.
            if (string.IsNullOrEmpty(data)) return;

            JSONObject json = new JSONObject(data);
            if(json.keys.Contains("clan"))
            {
                Company company = CompanyManager.CreateCompanyFromJson(json["clan"]);
                SetUpCompany(company);
            }
        }

        internal void SetUpCompany(Company company)
        {
            _company = company;
            _itemHeight = 0;

            // Old rows are destroyed before new ones are made, so calling this again for another
            // company leaves no rows from the previous one.
            while (_visualItems.Count > 0)
            {
                Object.DestroyImmediate(_visualItems[0].gameObject);
                _visualItems.RemoveAt(0);
            }

            if (_settingsButton)
            {
                // The settings button appears only for the player's own company, and then only if
                // the player's rank info allows settings changes.
                if (ProfileManager.m_clanId != company._id)
                {
                    NGUITools.SetActive(_settingsButton, false);
                }
                else
                {
                    NGUITools.SetActive(_settingsButton, CompanyManager._myRankInfo._canChangeSettings);
                }
            }

            // The empty check stops a player with no company from counting as a member of a
            // company whose id is also empty.
            if (ProfileManager.m_clanId == company._id && !string.IsNullOrEmpty(ProfileManager.m_clanId)) //we are viewing our own company
            {
                NGUITools.SetActive(_joinButton, false);
                NGUITools.SetActive(_leaveButton, true);
            }
            else
            {
                NGUITools.SetActive(_joinButton, true);
                NGUITools.SetActive(_leaveButton, false);

				if(_joinLabel != null)
					_joinLabel.GetComponent<UIButton>().isEnabled = string.IsNullOrEmpty(ProfileManager.m_clanId);
            }

            if (_companyName) _companyName.text = company._name;
            if (_companyIcon) _companyIcon.spriteName = company._icon;
            if (_companyDescription) _companyDescription.text = company._description;
            if (_companyScore) _companyScore.text = company._score.ToString();
            // The member count is shown against a fixed 50.
            if (_companyMembers) _companyMembers.text = "Members " + company._members.Count + "/50";

            if (_memberItemRes)
            {
                for (int i = 0; i < company._members.Count; i++)
                {
                    GameObject newItem = GameObject.Instantiate(_memberItemRes);
                    if (newItem)
                    {
                        newItem.transform.SetParent(_list.transform, false);
                        newItem.transform.localScale = Vector3.one;
                        newItem.transform.localPosition = Vector3.zero;
                        VisualMemberInfoItem visItem = newItem.GetComponent<VisualMemberInfoItem>();
                        if (visItem)
                        {
                            if (visItem._memberName) visItem._memberName.text = company._members[i]._name;
                            if (visItem._memberRank) visItem._memberRank.text = CompanyManager.GetCompanyRankName(company._members[i]._rank);
                            if (visItem._memberScore) visItem._memberScore.text = company._members[i]._score.ToString();
                            // Positions are one-based, so the first member shows "1.".
                            if (visItem._memberPosition) visItem._memberPosition.text = (i + 1).ToString() + ".";
                            if (visItem._rankIcon) visItem._rankIcon.spriteName = ProfileManager.GetRankIconNameForXP(company._members[i]._experience);

                            // The back reference lets the row report clicks to OnItemSelected, and
                            // _member keeps the source member with its row.
                            visItem._parent = this;
                            visItem._member = company._members[i];
                            _visualItems.Add(visItem);
                        }
                    }
                }
            }

            DrawItemList();

            // Only the types "OPEN" and "CLOSED" change the label; any other type keeps the
            // previous text.
            if (_joinLabel)
            {
                if (company._type == "OPEN")
                {
                    _joinLabel.text = "JOIN";
                }
                if(company._type == "CLOSED")
                {
                    _joinLabel.text = "APPLY";
                }
            }
        }

        /// <summary>
        /// Works as a toggle: clicking the selected row clears every selection, and clicking any
        /// other row makes it the only selected one. The old state is read before the loop clears
        /// it.
        /// </summary>
        internal void OnItemSelected(VisualMemberInfoItem select)
        {
            bool select_state = !select.Selected;

            for (int i = 0; i < _visualItems.Count; i++)
            {
                _visualItems[i].Selected = false;
            }

            if(select_state) select.Selected = true;

            DrawItemList();
        }

        /// <summary>
        /// Places rows top to bottom starting at y 0, moving each row down by the height of the row
        /// above it. With the default heights, three rows and the second one selected land at 0,
        /// -100 and -275.
        /// </summary>
        void DrawItemList()
        {
            _itemHeight = 0;

            for (int i = 0; i < _visualItems.Count; i++)
            {
                _visualItems[i].transform.localPosition = new Vector3(0, _itemHeight, 0);

                if (_visualItems[i].Selected) _itemHeight -= _selectedHeight;
                else _itemHeight -= _unselectedHeight;
            }
        }

        public void OnLeaveClicked()
        {
			if (NetworkRequestManager.Instance)
			{
                CompanyModuleRequests.LeaveCompany(NetworkRequestManager.Instance, OnLeaveExecuted);
			}
        }

        /// <summary>
        /// The reply data is not read. Local membership is cleared and the lobby label updated,
        /// then the create panel is shown because the player no longer has a company.
        /// </summary>
        private void OnLeaveExecuted(string data)
        {
            CompanyManager._myCompany = null;
            ProfileManager.m_clanId = string.Empty;
            ProfileManager.m_clanName = string.Empty;
			
			LobbyMainMenu.instance.UpdateClanNameLabel(ProfileManager.m_clanName);
			
            _bar.SetButton(GUIManager.Panel.CompanyCreatePanel);
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyCreatePanel);
        }

        /// <summary>
        /// Uses _company from the last SetUpCompany. A CLOSED company gets an application and an
        /// OPEN one a direct join; any other type sends nothing. No request goes out without a
        /// NetworkRequestManager instance.
        /// </summary>
        public void OnJoinClicked()
        {
            //if we need to apply, send an application instead of joining
            if (_company._type == "CLOSED" && NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.ApplyForCompany(NetworkRequestManager.Instance, _company, OnApplyExecuted);
            }

            if(_company._type == "OPEN" && NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.JoinForCompany(NetworkRequestManager.Instance, _company, OnJoinExecuted);
            }
        }

        /// <summary>
        /// After applying the player is not yet a member, so the view returns to the search panel.
        /// </summary>
        private void OnApplyExecuted(string data)
        {
            _bar.SetButton(GUIManager.Panel.CompanySearchPanel);
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
        }

        /// <summary>
        /// The join reply is passed to CompanyManager.OnCompanyLoaded before the view switches to
        /// the company chat panel.
        /// </summary>
        private void OnJoinExecuted(string data)
        {
            CompanyManager.OnCompanyLoaded(data);
            _bar.SetButton(GUIManager.Panel.CompanyChatPanel);
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
        }

        /// <summary>
        /// The menu bar is hidden while this panel is active.
        /// </summary>
        void OnEnable()
        {
			if (_bar) NGUITools.SetActive(_bar.gameObject, false);
        }
    }
}
