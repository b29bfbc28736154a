/*
 * Lists one row per friend reported by SocialManager in a UIGrid. The rows are rebuilt on enable
 * and whenever SocialManager.OnFriendsReceived fires. A Facebook connect button is shown only
 * while the player is not connected.
 */
using UnityEngine;

namespace CompanyModule
{
    public class FriendsPanel : MonoBehaviour
    {
        public CompanyMenuBar Bar;
        public GameObject TopListItemObject;
        public UIGrid Grid;
        public GameObject FacebookButton;

        void OnEnable()
        {
            if (Bar)
            {
                Bar.SetButton(GUIManager.Panel.CompanyFriendsPanel);
            }
            // The template row is hidden, so only the activated clones appear.
            NGUITools.SetActive(TopListItemObject, false);

            PopulateFriends();

            NGUITools.SetActive(FacebookButton, !SocialManager.Instance.IsConnectedToFacebook());
            // Subscribed on enable and removed on disable, so friend updates rebuild the list only
            // while the panel is active.
            SocialManager.OnFriendsReceived += FriendListReceived;
        }

        private void OnDisable()
        {
            SocialManager.OnFriendsReceived -= FriendListReceived;
        }

        private void FriendListReceived()
        {
            PopulateFriends();
        }

        public void OnFacebookConnectClicked()
        {
            SocialManager.Instance.ConnectToFacebook();
            NGUITools.SetActive(FacebookButton, false);
        }

        private void PopulateFriends()
        {
            // Destroy all children
            for (int i = Grid.transform.childCount - 1; i >= 0; --i)
            {
                // Children are destroyed from the last index down, because each immediate destroy
                // shifts the indices of the children after it.
                Object.DestroyImmediate(Grid.transform.GetChild(i).gameObject);
            }

            // Add all friends again
            int FriendAmount = SocialManager.Instance.GetFriendAmount();
            for (int i = 0; i < FriendAmount; ++i)
            {
                // Rows are plain copies of the template; no friend data is written to them here.
                GameObject NewItem = NGUITools.AddChild(Grid.gameObject, TopListItemObject);
                NGUITools.SetActive(NewItem, true);
            }

            // Asks the grid to lay out the new rows.
            Grid.repositionNow = true;
        }
    }
}
