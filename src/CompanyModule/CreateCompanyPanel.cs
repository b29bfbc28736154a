/*
 * Drives a form that either creates a new company or edits the player's own, chosen on each enable
 * by whether ProfileManager.m_clanId is set. The medal requirement, open/closed type, badge, name
 * and description stay in fields and UI inputs until submit. At submit, FillInCompanyData copies
 * them into CompanyManager._myCompany and a create or update request is sent. Cost and name checks
 * gate both the submit buttons and the submit handlers. SelectBadgePanel is opened from here,
 * keeps a reference back, and returns the chosen sprite through SetBadge.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CreateCompanyPanel : MonoBehaviour
    {
        public UIInput _companyName;
        public UIInput _companyDescription;
        public UILabel _companyCost;
        public UILabel _companyType;
        public UILabel _medalsRequired;
        public UILabel _createLabel;
        public UISprite _badgeSprite;

        public GameObject _badgeSelectionPanel;
        public GameObject _mainCompanyPage;
        public GameObject _createButton;
        public GameObject _updateButton;
        public GameObject _backButton;
        public GameObject _costPrefab;

        public CompanyMenuBar _bar;

        /// <summary>
        /// Starts at the manager's default value and is replaced by the company's own requirement
        /// in edit mode.
        /// </summary>
        private int _requiredMedals = CompanyManager._defaultMedalReq;
        private bool _openCompany = true;

        /// <summary>
        /// Edit mode hides the create button, the cost display and the menu bar and loads the
        /// company's values. Create mode shows the cost and the bar instead, and each mode shows or
        /// hides the submenu and bottom menu to match.
        /// </summary>
        private void OnEnable()
        {
            if (!string.IsNullOrEmpty(ProfileManager.m_clanId)) //this is for updating/reviewing your own company
            {
                NGUITools.SetActive(_createButton, false);
                NGUITools.SetActive(_costPrefab, false);
                NGUITools.SetActive(_updateButton, true);
                NGUITools.SetActive(_backButton, true);
                NGUITools.SetActive(_bar.gameObject, false);
                LoadDataFromCompany();
                GUIManager.instance.HideCompanySubMenu();
                GUIManager.instance.HideBottomMenu();
            }
            else
            {
                NGUITools.SetActive(_createButton, true);
                NGUITools.SetActive(_costPrefab, true);
                NGUITools.SetActive(_updateButton, false);
                NGUITools.SetActive(_backButton, false);
                GUIManager.instance.ShowCompanySubMenu();
                GUIManager.instance.ShowBottomMenu();
                if (_bar)
                {
                    _bar.SetButton(GUIManager.Panel.CompanyCreatePanel);
                }
            }

            // Labels and button states are refreshed after the mode's data is loaded, so they show
            // the loaded values.
            SetReqMedalLabel();
            SetTypeLabel();
            SetCostLabel();
            OnNameChange();
        }

        private void LoadDataFromCompany()
        {
            // Only fields and inputs are set here; the caller refreshes the medal and type labels
            // afterwards. Any type other than "OPEN" is treated as closed.
            _requiredMedals = CompanyManager._myCompany._scoreReq;
            SetBadge(CompanyManager._myCompany._icon);
            if (_companyName)
            {
                _companyName.value = CompanyManager._myCompany._name;
            }
            if (_companyDescription)
            {
                _companyDescription.value = CompanyManager._myCompany._description;
            }
            if (CompanyManager._myCompany._type == "OPEN")
            {
                _openCompany = true;
            }
            else
            {
                _openCompany = false;
            }
        }

        /// <summary>
        /// From any value under the minimum, such as 0, one increase jumps straight to the minimum;
        /// otherwise one step is added. Nothing changes once the value is at or above the maximum,
        /// though the label is still refreshed.
        /// </summary>
        internal void IncreaseRequiredMedals()
        {
            if (_requiredMedals < CompanyManager._maximumMedalReq)
            {
                if (_requiredMedals < CompanyManager._minimumMedalReq)
                {
                    _requiredMedals = CompanyManager._minimumMedalReq;
                }
                else
                {
                    _requiredMedals += CompanyManager._medalReqStep;
                }
            }

            SetReqMedalLabel();
        }

        /// <summary>
        /// Any value at or below the minimum drops to 0 instead of stepping lower. With minimum M
        /// and step S, M+S decreases to M, and M decreases to 0.
        /// </summary>
        internal void DecreaseRequiredMedals()
        {
            if (_requiredMedals > CompanyManager._minimumMedalReq)
            {
                _requiredMedals -= CompanyManager._medalReqStep;
            }
            else
            {
                _requiredMedals = 0;
            }

            SetReqMedalLabel();
        }

        internal void ChangeCompanyType()
        {
			_openCompany = !_openCompany;
            SetTypeLabel();
        }

        /// <summary>
        /// The badge panel gets a reference to this panel so it can set the badge and reactivate
        /// this panel when it closes; this panel and the bar are hidden in the meantime.
        /// </summary>
        internal void OpenBadgeSelection()
        {
            if (_badgeSelectionPanel)
            {
                SelectBadgePanel p = _badgeSelectionPanel.GetComponent<SelectBadgePanel>();
                p._createCompanyPanel = this;

                NGUITools.SetActive(_bar.gameObject, false);
                NGUITools.SetActive(_badgeSelectionPanel, true);
                NGUITools.SetActive(this.gameObject, false);
            }
        }

        internal void CreateNewCompany()
        {
            // Without enough gold nothing is sent.
            if (ProfileManager.m_PlayerGold < CompanyManager._companyCreationCost)
            {
                return;
            }

            FillInCompanyData();
            CompanyModuleRequests.CreateCompany(NetworkRequestManager.Instance, OnCompanyCreated);
        }

        internal void UpdateCompany()
        {
            FillInCompanyData();
            CompanyModuleRequests.UpdateCompany(NetworkRequestManager.Instance, OnCompanyUpdated);
        }

        /// <summary>
        /// Creates _myCompany if none exists, then copies each form value whose widget is assigned.
        /// The request calls receive only the manager and a callback.
        /// </summary>
        private void FillInCompanyData()
        {
            if (CompanyManager._myCompany == null) CompanyManager._myCompany = new Company();
            if (_companyName)
            {
                CompanyManager._myCompany._name = _companyName.value;
            }
            if (_companyDescription)
            {
                CompanyManager._myCompany._description = _companyDescription.value;
            }
            if (_badgeSprite)
            {
                CompanyManager._myCompany._icon = _badgeSprite.spriteName;
            }

            if (_companyType)
            {
                // The type is taken from the label text that SetTypeLabel writes, "OPEN" or
                // "CLOSED"; without the label the type is left unchanged.
                CompanyManager._myCompany._type = _companyType.text;
            }

            CompanyManager._myCompany._scoreReq = _requiredMedals;
        }

        internal void OnCompanyCreated(string data)
        {
            CompanyManager.OnCompanyLoaded(data);
            // Gold is deducted locally only after the create reply arrives, and the profile is
            // saved afterwards.
            ProfileManager.m_PlayerGold -= CompanyManager._companyCreationCost;
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
            ProfileManager.Instance.SavePlayer();
        }

        internal void OnCompanyUpdated(string data)
        {
            CompanyManager.OnCompanyLoaded(data);
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
        }

        private void SetReqMedalLabel()
        {
            if (_medalsRequired != null)
            {
                _medalsRequired.text = _requiredMedals.ToString();
            }
        }

        private void SetTypeLabel()
        {
            if (_companyType)
            {
                if (_openCompany)
                {
                    _companyType.text = "OPEN";
                }
                else
                {
                    _companyType.text = "CLOSED";
                }
            }
        }

        private void SetCostLabel()
        {
            if (_companyCost)
            {
                // The cost turns red and the create label grey when the player cannot afford
                // creation; otherwise they are green and white.
                if (!CheckCost())
                {
                    _companyCost.color = Color.red;
                    if (_createLabel)
                    {
                        _createLabel.color = Color.gray;
                    }
                }
                else
                {
                    _companyCost.color = Color.green;
                    if (_createLabel)
                    {
                        _createLabel.color = Color.white;
                    }
                }
                _companyCost.text = CompanyManager._companyCreationCost.ToString();
            }
        }

        internal void SetBadge(string badgeName)
        {
            if (_badgeSprite)
            {
                //we need to change the sprite and then reinable the game object since for some reason ngui breaks on sprite change
                NGUITools.SetActive(_badgeSprite.gameObject, false);
                _badgeSprite.spriteName = badgeName;
                NGUITools.SetActive(_badgeSprite.gameObject, true);
                // Storing the icon on _myCompany as well keeps the choice when LoadDataFromCompany
                // runs again on re-enable in edit mode.
                if (CompanyManager._myCompany != null)
                {
                    CompanyManager._myCompany._icon = badgeName;
                }
            }
        }

        /// <summary>
        /// Both buttons follow the same rule. In edit mode the cost check already passes through
        /// m_clanId, so only the name decides.
        /// </summary>
        public void OnNameChange()
        {
            bool canSubmit = CheckName() && CheckCost();

            if(_createButton != null)
            {
                _createButton.GetComponent<UIButton>().isEnabled = canSubmit;
            }

            if(_updateButton != null)
            {
                _updateButton.GetComponent<UIButton>().isEnabled = canSubmit;
            }
        }

        private bool CheckName()
        {
            // Rejects a missing input, blank or whitespace-only text, and the literal text
            // "CompanyName".
            return _companyName != null && !string.IsNullOrEmpty(_companyName.value.Trim()) && _companyName.value.Trim() != "CompanyName";
        }

        private bool CheckCost()
        {
            // A player already in a company passes whatever their gold, so editing carries no gold
            // check.
            return (!string.IsNullOrEmpty(ProfileManager.m_clanId) || ProfileManager.m_PlayerGold >= CompanyManager._companyCreationCost);
        }

        public void OnCreateClicked()
        {
            if (CheckName() && CheckCost())
            {
                CreateNewCompany();
            }
        }

        /// <summary>
        /// Updating checks only the name, with no gold requirement.
        /// </summary>
        public void OnUpdateClicked()
        {
            if (CheckName())
            {
                UpdateCompany();
            }
        }
    }
}
