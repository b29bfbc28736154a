/*
 * A badge entry that passes its clicks to the owning SelectBadgePanel. The panel then calls
 * SetSelected to show or hide this entry's selection sprite.
 */
using UnityEngine;

namespace CompanyModule
{
    public class BadgeListItem : MonoBehaviour
    {
        private void OnClick()
        {
            _parentPanel.SetSelectedBadge(this);
        }

        internal void SetSelected(bool selected)
        {
            if(_selectedSprite)
            {
                // An entry with no selection sprite assigned is skipped.
                NGUITools.SetActive(_selectedSprite.gameObject, selected);
            }
        }

        public UISprite _selectedSprite;
        public UISprite _sprite;
        public SelectBadgePanel _parentPanel;
    }
}
