/*
 * One row of the company member list. A click counts only for a member of the player's own
 * company: it tells the CompanyInfoPanel the row was selected and refreshes the action buttons.
 * The Selected property shows or hides those actions.
 */
using UnityEngine;

namespace CompanyModule
{
    public class VisualMemberInfoItem : MonoBehaviour
    {
        private bool _selected = false;
        public UILabel _memberName;
        public UILabel _memberPosition;
        public UILabel _memberRank;
        public UILabel _memberScore;
        public UISprite _rankIcon;
        public CompanyInfoPanel _parent;
        public CompanyMemberActions _actions;
        public CompanyMember _member;

        void OnClick()
        {
            // We are not in a company
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
                return;

            // We are trying to view someone that it's not our company
            if (ProfileManager.m_clanId != _member._company._id)
                return;

            // OnItemSelected runs before SetButtons. _member must be set, because the company
            // check above and the button rules both read it.
            if(_parent)
            {
                _parent.OnItemSelected(this);
            }

            if(_actions)
            {
                _actions.SetButtons();
            }
        }

        public bool Selected
        {
            get
            {
                 return _selected;
            }
            set
            {
                NGUITools.SetActive(_actions.gameObject, value);
                _selected = value;
            }
        }
    }
}
