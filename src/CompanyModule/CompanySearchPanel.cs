/*
 * Shows company search results as a reusable list of CompanySearchItem rows in a UIGrid, reading
 * CompanyManager._companySearchResult. The list refreshes when CompanyManager.OnSearchLoaded
 * fires, or on enable while the player has no company. Rows are reused, added or destroyed to
 * match the result count, and then the grid's box collider is resized to cover them.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CompanyModule
{
    public class CompanySearchPanel : MonoBehaviour
    {
        public List<CompanySearchItem> _searchItems;

        public CompanyMenuBar _bar;

        public UIGrid _grid;
        public UIScrollView _scrollView;
        public UILabel _topLabel;
        public BoxCollider _gridCollider;
        public GameObject _searchItemRes;

		private void Start()
		{
			if(_topLabel != null && string.IsNullOrEmpty(ProfileManager.m_clanId))
			{
				_topLabel.text = "SUGGESTED COMPANIES";
			}else if(_topLabel != null){
				_topLabel.text = string.Empty;
			}

            // Subscribed in Start and removed in OnDestroy, so the panel keeps listening while it
            // is disabled.
            CompanyManager.OnSearchLoaded += DisplayFoundCompanies;
		}

        private void OnDestroy()
        {
            CompanyManager.OnSearchLoaded -= DisplayFoundCompanies;
        }

        private void OnEnable()
        {
            if (_bar)
            {
                _bar.SetButton(GUIManager.Panel.CompanySearchPanel);
            }

            // Players without a company see the current results as suggestions on enable; players
            // in a company get no refresh here.
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                DisplayFoundCompanies();
            }
        }

        internal void OnCompanySearchClicked(string searchString)
        {
			if(_topLabel)
            	_topLabel.text = "SEARCH RESULT";

            // The reply is handled by CompanyManager.OnCompanySearched, not by this panel.
            CompanyModuleRequests.SearchCompany(NetworkRequestManager.Instance, searchString, CompanyManager.OnCompanySearched);
        }

        void DisplayFoundCompanies()
        {
            for (int i = 0; i < CompanyManager._companySearchResult.Count; i++)
            {
                if (i < _searchItems.Count)
                {
                    _searchItems[i].SetData(CompanyManager._companySearchResult[i]);
                }
                else
                {
                    GameObject newItem = GameObject.Instantiate(_searchItemRes);
                    if (newItem)
                    {
                        CompanySearchItem visItem = newItem.GetComponent<CompanySearchItem>();
                        _grid.AddChild(visItem.transform);
                        visItem.transform.localScale = Vector3.one;
                        visItem.SetData(CompanyManager._companySearchResult[i]);
                        _searchItems.Add(visItem);
                    }
                }
            }

            // Spare items are removed from the first unused index onward; RemoveAt at that same
            // index shifts the next spare into place until the list length matches the results.
            int firstUnused = CompanyManager._companySearchResult.Count;
            while (firstUnused < _searchItems.Count)
            {
                _grid.RemoveChild(_searchItems[firstUnused].transform);
                Object.DestroyImmediate(_searchItems[firstUnused].gameObject);
                _searchItems.RemoveAt(firstUnused);
            }

            Vector3 pos = _gridCollider.center;
            Vector3 scale = _gridCollider.size;
            // The collider height is the result count times the cell height, centred half that
            // height below 75. With 4 results and a cell height of 100, the size is 400 and the
            // centre y is -125.
            scale.y = CompanyManager._companySearchResult.Count * _grid.cellHeight;
            pos.y = (-scale.y/2) + 75f;

            if (_scrollView)
            {
                _scrollView.ResetPosition();
            }

            _gridCollider.center = pos;
            _gridCollider.size = scale;
        }
    }
}
