/*
 * Fills one search result row from a Company with its badge, name, score and member count, shown
 * against a fixed 50. It also hands the company to the row's info button so that button opens this
 * company.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanySearchItem : MonoBehaviour
    {
        internal void SetData(Company company)
        {
            _icon.spriteName = company._icon;

            _name.text = company._name;
            _score.text = company._score.ToString();
            _members.text = "Members " + company._members.Count +"/50";

            if(_infoButton)
            {
                _infoButton._company = company;
            }

            // Players without a clan id see JOIN on the button label, and players in a clan see
            // INFO.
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
