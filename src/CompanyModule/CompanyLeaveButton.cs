/*
 * Click handler that forwards to the assigned CompanyInfoPanel's OnLeaveClicked and ignores clicks
 * when no panel is set.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyLeaveButton : MonoBehaviour
    {
        public CompanyInfoPanel _parent;

        private void OnClick()
        {
            if(_parent)
            {
                _parent.OnLeaveClicked();
            }
        }
    }
}
