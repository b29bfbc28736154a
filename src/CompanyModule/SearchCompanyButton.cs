/*
 * On click, reads the input field's current value and passes it to the search panel. Without an
 * input field, an empty query is sent.
 */
using UnityEngine;

namespace CompanyModule
{
    public class SearchCompanyButton : MonoBehaviour
    {
        public CompanySearchPanel _parent;
        public UIInput _input;

        private void OnClick()
        {
            string query = string.Empty;
            if(_input)
            {
                query = _input.value;
            }

            if(_parent)
            {
                _parent.OnCompanySearchClicked(query);
            }
        }
    }
}
