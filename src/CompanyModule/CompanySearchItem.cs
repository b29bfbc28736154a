using UnityEngine;

namespace CompanyModule
{
    public class CompanySearchItem : MonoBehaviour
    {
        internal void SetData(Company c)
        {
            // Member count is shown against a fixed 50, as in "Members 12/50".
            _icon.spriteName = c._icon;

            _name.text = c._name;
            _score.text = c._score.ToString();
            _members.text = "Members " + c._members.Count +"/50";

            if(_infoButton)
            {
                _infoButton._company = c;
            }

            // The label depends on the local player's group state, not on the listed group.
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                _joinButton.text = "JOIN";
            }
            else
            {
                _joinButton.text = "INFO";
            }
        }

        public UISprite _icon;
        public UILabel _name;
        public UILabel _score;
        public UILabel _members;
        public UILabel _joinButton;
        public CheckCompanyInfoButton _infoButton;
    }
}
