/*
 * Shows the company bottom menu and highlights the tab for the panel being displayed. SetButton
 * first resets every tab to its normal look. It then shows either the chat tab or the create tab
 * depending on whether the player has a clan id. Finally it activates the tab that matches the
 * given panel.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyMenuBar : MonoBehaviour
    {
        internal void SetButton(GUIManager.Panel panelType)
        {
            NGUITools.SetActive(this.gameObject, true);

            // Resetting first means only the tab chosen below ends up highlighted, whichever tab
            // was active before.
            DeactivateAllItems();

            // A player without a clan id sees the create tab in place of chat, and a player with
            // one sees chat in place of create. Both buttons must be assigned, because these calls
            // are not null-checked.
            if(string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                NGUITools.SetActive(_ChatButton.gameObject, false);
                NGUITools.SetActive(_CreateButton.gameObject, true);
            }
            else
            {
                NGUITools.SetActive(_ChatButton.gameObject, true);
                NGUITools.SetActive(_CreateButton.gameObject, false);
            }

            // Any panel type not listed here leaves every tab unhighlighted.
            switch(panelType)
            {
                case GUIManager.Panel.CompanyCreatePanel:
                    {
                        if(_CreateButton)
                        {
                            _CreateButton.Activate();
                        }
                    }
                    break;
                case GUIManager.Panel.CompanyChatPanel:
                    {
                        if (_ChatButton)
                        {
                            _ChatButton.Activate();
                        }
                    }
                    break;
                case GUIManager.Panel.CompanyFriendsPanel:
                    {
                        if (_FriendsButton)
                        {
                            _FriendsButton.Activate();
                        }
                    }
                    break;
                // The info panel has no tab among the four, so it highlights the chat tab.
                case GUIManager.Panel.CompanyInfoPanel:
                    {
                        if (_ChatButton)
                        {
                            _ChatButton.Activate();
                        }
                    }
                    break;
                case GUIManager.Panel.CompanySearchPanel:
                    {
                        if (_SearchButton)
                        {
                            _SearchButton.Activate();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns each assigned tab to the normal font and hides its highlight line.
        /// </summary>
        private void DeactivateAllItems()
        {
            if(_CreateButton)
            {
                _CreateButton.Deactivate();
            }
            if (_ChatButton)
            {
                _ChatButton.Deactivate();
            }
            if (_SearchButton)
            {
                _SearchButton.Deactivate();
            }
            if (_FriendsButton)
            {
                _FriendsButton.Deactivate();
            }
        }
		
        public CompanyBottomMenuButton _CreateButton;
        public CompanyBottomMenuButton _ChatButton;
        public CompanyBottomMenuButton _SearchButton;
        public CompanyBottomMenuButton _FriendsButton;
    }
}
