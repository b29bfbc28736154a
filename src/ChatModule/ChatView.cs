/*
 * Shows a clan chat that polls the server on a fixed interval while the view is active and appends
 * new messages as ChatItem rows in a grid. A cursor, _lastReceivedId, is sent with each poll and
 * advances as rows are added. Messages the player sends are added at once, and their ids are
 * remembered so the next poll does not show them twice. The _loading and _sending flags keep at
 * most one fetch and one send in flight. Switching clans clears the rows and the cursor, and any
 * event message triggers one company data refresh.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CompanyModule;

namespace ChatModule
{
    public class ChatView : MonoBehaviour
    {
        public UIGrid _chatGrid;
        public GameObject _chatItemPrefab;
        public SpringPanel _springPanel;
        public UIInput _chatInput;
        /// <summary>
        /// _loading is set before a fetch and cleared in OnChatReceived; while it is set, polls are
        /// skipped.
        /// </summary>
        private bool _loading = false;
        private bool _sending = false;

        private string _lastReceivedId = string.Empty;
        /// <summary>
        /// Holds the ids of messages added from OnChatSent; each id is removed once a poll returns
        /// it.
        /// </summary>
        private List<string> _sentIds = new List<string>();
        private string _lastClanId = string.Empty;
        private Coroutine _updateRoutine;
        private float _refreshInterval = 6.0f;

        void Start()
        {

        }

        void OnEnable()
        {
            if (_updateRoutine == null)
            {
                _updateRoutine = StartCoroutine(UpdateChatRoutine());
            }
        }

        void OnDisable()
        {
            if (_updateRoutine != null)
            {
                StopCoroutine(_updateRoutine);
            }
            _updateRoutine = null;
        }

        /// <summary>
        /// The loop ends by itself when the view becomes inactive and then clears _updateRoutine so
        /// OnEnable can start a new one. OnDisable clears the field as well, because a stopped
        /// coroutine never reaches that line.
        /// </summary>
        IEnumerator UpdateChatRoutine()
        {
            while (this != null && NGUITools.GetActive(this))
            {
                GetChatData();
                yield return new WaitForSeconds(_refreshInterval);
            }

            _updateRoutine = null;
        }

        #region UTILITY
        void GetChatData()
        {
            if (_loading)
                return;

            // A change of clan, including the first poll after the clan id becomes set, drops all
            // rows and the cursor before fetching.
            if (ProfileManager.m_clanId != _lastClanId)
            {
                ResetChat();
            }
            _lastClanId = ProfileManager.m_clanId;

            if (string.IsNullOrEmpty(_lastClanId))
                return;

            _loading = true;
            ChatModuleRequests.GetChat(NetworkRequestManager.Instance,_lastReceivedId, OnChatReceived);
        }

        void OnChatReceived(string data)
        {
            _loading = false;
            bool forceRefreshCompanyData = false;

            if (this == null)
                return;

            JSONObject dataObj = new JSONObject(data);
            JSONObject prevDataObj = null;

            if (dataObj && dataObj.IsArray)
            {
                GameObject lastChatItem = null;
                // Walks the array from the last element to the first. Each added item, and each
                // skipped own message, moves the cursor, so the cursor ends at the lowest-index
                // new message.
                for (int i = dataObj.Count - 1; i >= 0; i--)
                {
                    if (!dataObj[i].HasField("_id"))
                        continue;

                    if (dataObj[i].HasField("_id") && dataObj[i].GetString("_id", string.Empty) == _lastReceivedId)
                        continue; // already on screen

                    // A message this player sent is already on screen; it only moves the cursor.
                    if (_sentIds.Remove(dataObj[i].GetString("_id", string.Empty)))
                    {
                        _lastReceivedId = dataObj[i].GetString("_id", string.Empty);
                        continue;
                    }

                    if (dataObj[i].HasField("message") && dataObj[i]["message"].HasField("type") && dataObj[i]["message"]["type"].str == "EVENT")
                    {
                        forceRefreshCompanyData = true;
                    }

                    // Once an event has been seen, the flag stays set for the rest of the batch.
                    // Every later item, event or not, is then compared with the item added just
                    // before it and dropped if its sub_type and msg match.
                    if (forceRefreshCompanyData && IsDuplicate(dataObj[i], prevDataObj)) // make sure we don't print out a lot of duplicate messages back to back
                        continue;

                    lastChatItem = AddChatItem(dataObj[i]);
                    prevDataObj = dataObj[i];
                }
                if(forceRefreshCompanyData)
                    CompanyManager.UpdateCompanyInformation();

                _chatGrid.Reposition();
                if (lastChatItem != null)
                    ScrollTo(lastChatItem.transform);
            }
        }

        GameObject AddChatItem(JSONObject dataObj)
        {
            GameObject item = GameObject.Instantiate(_chatItemPrefab);
            item.transform.SetParent(_chatGrid.gameObject.transform);
            // SetParent keeps world scale by default, so the local scale is reset to 1 to match
            // the grid's space.
            item.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            ChatItem chatItem = item.GetComponent<ChatItem>();
            if (chatItem)
                chatItem.PopulateFromJSON(dataObj);

            if (dataObj.HasField("_id"))
                _lastReceivedId = dataObj.GetString("_id", string.Empty);

            return item;
        }

        public void OnSubmit()
        {
            if (_chatInput == null || string.IsNullOrEmpty(_chatInput.value) || _chatInput.value == "WRITE A MESSAGE")
                return;
            if (_sending)
                return; // one at a time for safety

            _sending = true;
            string msg = _chatInput.value;
            ChatModuleRequests.SendChat(NetworkRequestManager.Instance,msg, OnChatSent);

            // The input is cleared as soon as the request goes out, before any reply arrives.
            _chatInput.value = string.Empty;
        }

        void OnChatSent(string data)
        {
            _sending = false;
            if (this == null || string.IsNullOrEmpty(data))
                return;

            JSONObject dataObj = new JSONObject(data);
            if (dataObj && dataObj.HasField("_id") && dataObj.GetString("_id", string.Empty) != _lastReceivedId)
            {
                // The cursor stays at the last polled message, so messages others posted since
                // that poll still come in; the next poll skips this one.
                string lastReceivedId = _lastReceivedId;
                GameObject item = AddChatItem(dataObj);
                _lastReceivedId = lastReceivedId;
                _sentIds.Add(dataObj.GetString("_id", string.Empty));

                _chatGrid.Reposition();
                ScrollTo(item.transform);
            }
        }

        void ScrollTo(Transform t)
        {
            UIPanel panel = NGUITools.FindInParents<UIPanel>(this.gameObject);
            // Negating the item's position in panel space gives the panel offset that brings the
            // item to the panel origin. The next line then shifts that offset by a fixed 265 units
            // on y.
            Vector3 pos = -panel.cachedTransform.InverseTransformPoint(t.position);
            pos.y -= 265;
            SpringPanel.Begin(panel.cachedGameObject, pos, 8f);
        }

        /// <summary>
        /// Treats two messages as duplicates only when both have message.sub_type and message.msg
        /// and both pairs match. Any missing field means they are not duplicates.
        /// </summary>
        bool IsDuplicate(JSONObject a, JSONObject b)
        { // welcome duplicates are being shown (it seems the server doesnt store the "id" of the player you're welcoming, so they dup)
            if (a == null || b == null)
                return false;

            if (!a.HasField("message") || !b.HasField("message"))
                return false;

            if (!a["message"].HasField("sub_type") || !b["message"].HasField("sub_type"))
                return false;

            if (a["message"]["sub_type"].str != b["message"]["sub_type"].str)
                return false;

            if (!a["message"].HasField("msg") || !b["message"].HasField("msg"))
                return false;

            if (a["message"]["msg"].str != b["message"]["msg"].str)
                return false;

            return true;
        }

        void ResetChat()
        {
            _lastReceivedId = string.Empty;
            // Relies on NGUITools.Destroy detaching the child at once. Object.Destroy alone waits
            // until the frame ends, so childCount would never drop.
            while (transform.childCount > 0)
            {
                NGUITools.Destroy(transform.GetChild(0).gameObject);
            }
        }

        #endregion
    }
}
