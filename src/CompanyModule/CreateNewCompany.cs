/*
 * Click handler that calls CreateNewCompany on the assigned CreateCompanyPanel and ignores clicks
 * if none is set.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CreateNewCompany : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        private void OnClick()
        {
            if (_parent)
            {
                _parent.CreateNewCompany();
            }
        }
    }
}
