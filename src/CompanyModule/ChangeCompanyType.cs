/*
 * Forwards a click to the assigned CreateCompanyPanel's ChangeCompanyType and ignores clicks when
 * no panel is set.
 */
using UnityEngine;

namespace CompanyModule
{
    public class ChangeCompanyType : MonoBehaviour
    {
        private void OnClick()
        {
            if(_parent)
            {
                _parent.ChangeCompanyType();
            }
        }

        public CreateCompanyPanel _parent;
    }
}
