/*
 * Click handler that forwards to CreateCompanyPanel.UpdateCompany and ignores clicks when no panel
 * is assigned.
 */
using UnityEngine;

namespace CompanyModule
{
    public class UpdateCompany : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        private void OnClick()
        {
            if (_parent)
            {
                _parent.UpdateCompany();
            }
        }
    }
}
