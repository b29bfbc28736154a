/*
 * Enables or disables the kick, demote and promote buttons for the member shown by the parent
 * VisualMemberInfoItem. It compares the viewer's rank info in CompanyManager with that member's
 * rank. Each action needs its permission flag, and the viewer's rank number must be strictly below
 * the member's.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyMemberActions : MonoBehaviour
    {
        /// <summary>
        /// Called from VisualMemberInfoItem.OnClick. It reads _parent._member, so that member must
        /// be set first.
        /// </summary>
        internal void SetButtons()
        {
            SetKickButton();
            SetDemoteButton();
            SetPromoteButton();
        }

        private void SetKickButton()
        {
            // Check if we can do this at all
            if(CompanyManager._myRankInfo._canKick &&
                CompanyManager._myRankInfo._rank < _parent._member._rank)
            {
                _kickButton.ActivateButton();
            }
            // Disable
            else
            {
                _kickButton.DeactivateButton();
            }
        }

        private void SetDemoteButton()
        {
            // Check if we can do this at all
            if (CompanyManager._myRankInfo._canDemote &&
                CompanyManager._myRankInfo._rank < _parent._member._rank &&
                _parent._member._rank < 6)
            {
                _demoteButton.ActivateButton();
            }
            // Disable
            else
            {
                _demoteButton.DeactivateButton();
            }
        }

        private void SetPromoteButton()
        {
            // Check if we can do this at all
            if (CompanyManager._myRankInfo._canPromote &&
                CompanyManager._myRankInfo._rank < _parent._member._rank &&
                _parent._member._rank - CompanyManager._myRankInfo._rank > 1)
            {
                _promoteButton.ActivateButton();
            }
            // Disable
            else
            {
                _promoteButton.DeactivateButton();
            }
        }

        public CompanyMemberInteractionButton _kickButton;
        public CompanyMemberInteractionButton _demoteButton;
        public CompanyMemberInteractionButton _promoteButton;
        public VisualMemberInfoItem _parent;
    }
}
