/*
 * Each time the panel is enabled, it copies the player's own company name, badge, description and
 * score from CompanyManager into its widgets and marks the chat tab in the menu bar.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyChatPanel : MonoBehaviour
    {
        private void OnEnable()
        {
            if(_companyName)
            {
                // Assumes CompanyManager._myCompany is set. Any widget left unassigned is skipped.
                _companyName.text = CompanyManager._myCompany._name;
            }
            if(_companyIcon)
            {
                _companyIcon.spriteName = CompanyManager._myCompany._icon;
            }
            if(_companyDescription)
            {
                _companyDescription.text = CompanyManager._myCompany._description;
            }
            if(_companyScore)
            {
                _companyScore.text = CompanyManager._myCompany._score.ToString();
            }
            if(_bar)
            {
                // Passing CompanyChatPanel makes the menu bar highlight its chat button.
                _bar.SetButton(GUIManager.Panel.CompanyChatPanel);
            }
        }

        public UISprite _companyIcon;
        public UILabel _companyName;
        public UILabel _companyDescription;
        public UILabel _companyScore;
        public UILabel _companyMembers;
        public CompanyMenuBar _bar;
    }
}
