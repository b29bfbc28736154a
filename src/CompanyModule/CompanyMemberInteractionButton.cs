/*
 * A member action button that only acts when clicked while active. It sends a promote, demote or
 * kick request for the member in its CompanyMemberActions parent and passes the CompanyInfoPanel's
 * SetUpCompany as the callback, so the server's reply text goes to SetUpCompany.
 * CompanyMemberActions toggles the active flag through ActivateButton and DeactivateButton.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyMemberInteractionButton : MonoBehaviour
    {
        public enum ActionType
        {
            KICK,
            DEMOTE,
            PROMOTE
        }

        /*------------------------------------------------------------------------------*/

        private void OnClick()
        {
            // _active starts false, so the button ignores clicks until ActivateButton has run.
            if(!_active)
            {
                return;
            }

            if(_parent)
            {
                switch(_action)
                {
                    case ActionType.PROMOTE:
                        // _parent._parent is the VisualMemberInfoItem and its _parent is the
                        // CompanyInfoPanel. Both must be assigned, or this chain throws.
                        CompanyModuleRequests.PromoteCompanyMember(NetworkRequestManager.Instance,
                            _parent._parent._member, _parent._parent._parent.SetUpCompany);
                        break;
                    case ActionType.DEMOTE:
                        CompanyModuleRequests.DemoteCompanyMember(NetworkRequestManager.Instance,
                            _parent._parent._member, _parent._parent._parent.SetUpCompany);
                        break;
                    case ActionType.KICK:
                        CompanyModuleRequests.KickCompanyMember(NetworkRequestManager.Instance,
                            _parent._parent._member, _parent._parent._parent.SetUpCompany);
                        break;
                }
            }
        }

        internal void ActivateButton()
        {
            if(_underline)
            {
                // White marks the button as usable, and DeactivateButton greys the same two
                // widgets.
                _underline.color = Color.white;
            }
            if(_label)
            {
                _label.color = Color.white;
            }

            _active = true;
        }

        internal void DeactivateButton()
        {
            if (_underline)
            {
                _underline.color = Color.grey;
            }
            if (_label)
            {
                _label.color = Color.grey;
            }

            _active = false;
        }

		/*------------------------------------------------------------------------------*/
        public UILabel _label;
        public UISprite _underline;
        public ActionType _action;
        private bool _active;
        public CompanyMemberActions _parent;
    }
}
