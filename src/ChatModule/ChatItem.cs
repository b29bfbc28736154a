/*
 * Fills one chat row prefab from a chat message JSON object, choosing between an event layout and
 * a regular message layout. Event rows show only the uppercased event text. Regular rows show the
 * background, the message, and either the sender name or the you label, depending on whether the
 * sender id matches the local player id. Missing data or a missing message label hides the whole
 * row.
 */
using UnityEngine;

namespace ChatModule
{
    public class ChatItem : MonoBehaviour
    {
        public UILabel _nameLabel;
        public UISprite _bgSprite;
        public UILabel _msgLabel;
        public UILabel _youLabel;
        public UILabel _eventLabel;
        /// <summary>
        /// Labels are only overwritten when their JSON field exists, so a reused row keeps its
        /// earlier text for any field the new message lacks.
        /// </summary>
        internal void PopulateFromJSON(JSONObject dataObj)
        {
            if (dataObj == null || _msgLabel == null)
            {
                NGUITools.SetActive(gameObject, false);
                return;
            }
            NGUITools.SetActive(gameObject, true); // people have been seeing blank messages so I want to make sure items get enabled if they were disabled by pooling
            string type = !dataObj.HasField("message") ? string.Empty : dataObj["message"].GetString("type", string.Empty);
            if (type == "EVENT")
            {
                NGUITools.SetActive(_nameLabel, false);
                NGUITools.SetActive(_bgSprite, false);
                NGUITools.SetActive(_msgLabel, false);
                NGUITools.SetActive(_youLabel, false);
                NGUITools.SetActive(_eventLabel, true);
                if (dataObj.HasField("message") && dataObj["message"].HasField("msg"))
                    _eventLabel.text = dataObj["message"].GetString("msg", string.Empty).ToUpper();
            }
            else
            {
                NGUITools.SetActive(_eventLabel, false);
                NGUITools.SetActive(_bgSprite, true);
                NGUITools.SetActive(_msgLabel, true);
                string id = !dataObj.HasField("sender") ? string.Empty : dataObj["sender"].GetString("id", string.Empty);
                // Exactly one of the name label and the you label ends up shown.
                NGUITools.SetActive(_nameLabel, !IsMe(id));
                NGUITools.SetActive(_youLabel, IsMe(id));
                if (dataObj.HasField("sender") && dataObj["sender"].HasField("name"))
                    _nameLabel.text = dataObj["sender"].GetString("name", string.Empty);
                if (dataObj.HasField("message") && dataObj["message"].HasField("msg"))
                    _msgLabel.text = dataObj["message"].GetString("msg", string.Empty);
            }
        }

        internal bool IsMe(string id)
        {
            return id == ProfileManager.m_PlayerId;
        }
    }
}
