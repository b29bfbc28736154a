/*
 * On click, opens the company info panel and fills it with the assigned company, or with the
 * player's own company when none is assigned.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CheckCompanyInfoButton : MonoBehaviour
    {
        private void OnClick()
        {
            CompanyInfoPanel panel = GUIManager.instance._companyInfoPanel.GetComponent<CompanyInfoPanel>();
            if(panel)
            {
                // The view is switched before SetUpCompany runs. Nothing happens if the info panel
                // object has no CompanyInfoPanel component.
                GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyInfoPanel);
                if (_company != null)
                {
                    panel.SetUpCompany(_company);
                }
                else
                {
                    panel.SetUpCompany(CompanyManager._myCompany);
                }
            }
        }

        public Company _company;
    }
}
