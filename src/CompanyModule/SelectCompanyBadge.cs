/*
 * Click handler that asks the assigned CreateCompanyPanel to open badge selection and does nothing
 * without a panel.
 */
using UnityEngine;

namespace CompanyModule
{
    public class SelectCompanyBadge : MonoBehaviour
    {
        public CreateCompanyPanel _parent;
        private void OnClick()
        {
            if(_parent)
            {
                _parent.OpenBadgeSelection();
            }
        }
    }
}
