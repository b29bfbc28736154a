/*
 * Click handler that forwards to the assigned CompanyInfoPanel's OnJoinClicked and ignores clicks
 * when none is set.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyJoinButton : MonoBehaviour
    {
        public CompanyInfoPanel _parent;

        private void OnClick()
        {
            if(_parent)
            {
                _parent.OnJoinClicked();
            }
        }
    }
}
