/*
 * Click handler that calls IncreaseRequiredMedals on the assigned CreateCompanyPanel and ignores
 * clicks if none is set.
 */
using UnityEngine;

namespace CompanyModule
{
    public class IncreaseRequiredMedals : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        private void OnClick()
        {
            if (_parent)
            {
                _parent.IncreaseRequiredMedals();
            }
        }
    }
}
