/*
 * Builds a selectable grid with one BadgeListItem per sprite in _badgeAtlasRef and tracks a single
 * selected badge. The chosen badge's sprite name is handed back to the CreateCompanyPanel that
 * opened this panel. Closing, by select or by back, clears the selection, shows the bottom menu
 * and reactivates the create panel.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CompanyModule
{
    public class SelectBadgePanel : MonoBehaviour
    {
        public UIGrid _grid;
        public GameObject _badgeListItemRes;
        public CreateCompanyPanel _createCompanyPanel;
        public UIAtlas _badgeAtlasRef;
        public List<BadgeListItem> _itemList;

        private BadgeListItem _selectedBadge;

        private void Start()
        {
            // Items are built once, in Start. An item without a BadgeListItem or a sprite is still
            // added to the grid but left out of _itemList.
            if (_badgeAtlasRef != null && _badgeListItemRes != null && _grid != null)
            {
                _itemList = new List<BadgeListItem>();
                for (int i = 0; i < _badgeAtlasRef.spriteList.Count; i++)
                {
                    GameObject go = Instantiate(_badgeListItemRes);
                    BadgeListItem item = go.GetComponent<BadgeListItem>();
                    _grid.AddChild(go.transform);
                    go.transform.localScale = Vector3.one;

                    if (item != null && item._sprite != null)
                    {
                        item._sprite.spriteName = _badgeAtlasRef.spriteList[i].name;
                        item._parentPanel = this;
                        _itemList.Add(item);
                    }
                }
            }

            GUIManager.instance.HideBottomMenu();
        }

        internal void SetSelectedBadge(BadgeListItem badge)
        {
            // Null and the already-selected badge are ignored. Otherwise the previous highlight is
            // cleared before the new one is set, so at most one badge is highlighted.
            if (badge == null) return;
            if (badge == _selectedBadge) return;
            if (_selectedBadge != null)
            {
                _selectedBadge.SetSelected(false);
            }
            badge.SetSelected(true);
            _selectedBadge = badge;
        }

        internal void OnSelectButtonClicked()
        {
            // With no badge chosen the button does nothing, and without a create panel nothing is
            // applied or closed.
            if (_selectedBadge == null) return;

            if (_createCompanyPanel)
            {
                _createCompanyPanel.SetBadge(_selectedBadge._sprite.spriteName);
                CloseBadgePanel();
            }
        }

        public void OnBackClicked()
        {
            CloseBadgePanel();
        }

        private void CloseBadgePanel()
        {
            // The highlight and the selection are cleared on close, so a badge is picked again
            // next time.
            if (_selectedBadge != null)
            {
                _selectedBadge.SetSelected(false);
                _selectedBadge = null;
            }

            GUIManager.instance.ShowBottomMenu();
            // Reactivating the create panel runs its OnEnable, which applies its own mode's menu
            // visibility after the bottom menu is shown here.
            NGUITools.SetActive(_createCompanyPanel.gameObject, true);
            NGUITools.SetActive(this.gameObject, false);

        }
    }
}
