/*
 * Click handler that asks the assigned SelectBadgePanel to handle its select button. Without a
 * panel, clicks are ignored.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyBadgeSelection : MonoBehaviour
    {
        public SelectBadgePanel _parent;

        private void OnClick()
        {
            if(_parent)
            {
                _parent.OnSelectButtonClicked();
            }
        }
    }
}
