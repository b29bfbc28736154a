/*
 * Sends the company requests to the game server. Each public extension method starts a coroutine
 * on the given NetworkRequestManager. The coroutine builds a JSON body of the form {"bundle":
 * {...}} from CompanyManager._myCompany, a member or a company, posts it to a /clan/ URL that
 * mostly ends in the player id, and hands the raw response text to the callback. Most coroutines
 * first wait until ProfileManager is loaded. On a transport error the message is logged and the
 * callback is not called, so callers receive nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Networking;

namespace CompanyModule
{
    public static class CompanyModuleRequests
    {
		#region Actions

        /// <summary>
        /// Returns at once. The result arrives later through the callback, and only if the request
        /// succeeds.
        /// </summary>
        public static void CreateCompany(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(CreateCompanyCoRoutine(callback));
        }
        /// <summary>
        /// Sends the current state of CompanyManager._myCompany, so edits must be made there before
        /// calling.
        /// </summary>
        public static void UpdateCompany(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(UpdateCompanyCoRoutine(callback));
        }
        /// <summary>
        /// Calls back with null when the player has no clan id. The member and leave requests
        /// instead end without calling back in that case.
        /// </summary>
        public static void GetCompanyInformation(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(GetCompanyInfoCoRoutine(callback));
        }
        /// <summary>
        /// The member's fields are read only once the profile has loaded, which may be several
        /// frames after this call.
        /// </summary>
        public static void PromoteCompanyMember(this NetworkRequestManager manager, CompanyMember member, Action<string> callback)
        {
            manager.StartCoroutine(PromoteCompanyMemberCoRoutine(member, callback));
        }
        public static void DemoteCompanyMember(this NetworkRequestManager manager, CompanyMember member, Action<string> callback)
        {
            manager.StartCoroutine(DemoteCompanyMemberCoRoutine(member, callback));
        }
        public static void KickCompanyMember(this NetworkRequestManager manager, CompanyMember member, Action<string> callback)
        {
            manager.StartCoroutine(KickCompanyMemberCoRoutine(member, callback));
        }
        /// <summary>
        /// An empty search term is still sent. SearchCompanyButton passes an empty string when it
        /// has no input field.
        /// </summary>
        public static void SearchCompany(this NetworkRequestManager manager, string searchTerm, Action<string> callback)
        {
            manager.StartCoroutine(SearchCompanyCoRoutine(searchTerm, callback));
        }
        public static void LeaveCompany(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(LeaveCompanyCoRoutine(callback));
        }
        /// <summary>
        /// Apply and join both post the company id, under the keys clanId and id respectively, to
        /// different endpoints.
        /// </summary>
        public static void ApplyForCompany(this NetworkRequestManager manager, Company company, Action<string> callback)
        {
            manager.StartCoroutine(ApplyForCompanyCoRoutine(company, callback));
        }
        public static void JoinForCompany(this NetworkRequestManager manager, Company company, Action<string> callback)
        {
            manager.StartCoroutine(JoinCompanyCoRoutine(company, callback));
        }
        #endregion

		/*------------------------------------------------------------------------------*/

		#region Functions
        private static IEnumerator CreateCompanyCoRoutine(Action<string> callback)
        {
            // Name, badge and type are required. If any is null or empty, the coroutine ends
            // before any request and the callback is never called.
            if(string.IsNullOrEmpty(CompanyManager._myCompany._name) ||
                string.IsNullOrEmpty(CompanyManager._myCompany._icon) ||
                string.IsNullOrEmpty(CompanyManager._myCompany._type))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("name", CompanyManager._myCompany._name);
            bundleData.AddField("description", CompanyManager._myCompany._description);
            bundleData.AddField("badge", CompanyManager._myCompany._icon);
            // Score and score requirement come from the local company, and xp is always sent as 0
            // on creation.
            bundleData.AddField("score", CompanyManager._myCompany._score);
            bundleData.AddField("score_requirement", CompanyManager._myCompany._scoreReq);
            bundleData.AddField("type", CompanyManager._myCompany._type);
            bundleData.AddField("xp", 0);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            // The fields are wrapped in a bundle object, as in every POST request in this class.
            postData.AddField("bundle", bundleData);

            // Passing body bytes to the WWW constructor makes this a POST. The headers are built
            // from the same JSON.
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/create/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            // Yielding the WWW resumes the coroutine once the download finishes or fails.
            yield return www;

            // A non-empty error string means failure: the error is logged and the callback is
            // skipped, so the caller gets no notice.
            if(!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                // A null callback is allowed. The request is then still sent and its response is
                // dropped.
                if(callback != null)
                {
                    callback(www.text);
                }
            }
        }
        private static IEnumerator UpdateCompanyCoRoutine(Action<string> callback)
        {
            // Uses the same required-field check as creation: a missing name, badge or type
            // cancels the update with no callback.
            if (string.IsNullOrEmpty(CompanyManager._myCompany._name) ||
                string.IsNullOrEmpty(CompanyManager._myCompany._icon) ||
                string.IsNullOrEmpty(CompanyManager._myCompany._type))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // Unlike creation, the existing company id is sent and score and xp are left out. Only
            // id, name, description, badge, score requirement and type go to the server.
            bundleData.AddField("id", CompanyManager._myCompany._id);
            bundleData.AddField("name", CompanyManager._myCompany._name);
            bundleData.AddField("description", CompanyManager._myCompany._description);
            bundleData.AddField("badge", CompanyManager._myCompany._icon);
            bundleData.AddField("score_requirement", CompanyManager._myCompany._scoreReq);
            bundleData.AddField("type", CompanyManager._myCompany._type);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/update/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if (callback != null)
                {
                    callback(www.text);
                }
            }
        }
        private static IEnumerator GetCompanyInfoCoRoutine(Action<string> callback)
        {
            // Waits frame by frame until ProfileManager exists and reports Loaded, because the
            // clan id read below belongs to it.
            while(ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                // Yielding null resumes on the next frame, so this loop has no timeout.
                yield return null;
            }

            // With no clan id, the callback receives null instead of JSON and no request is sent.
            if(string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                if(callback != null)
                {
                    callback(null);
                }
                yield break;
            }

            // A plain GET to /clan/ followed by the clan id. Unlike the other requests, it uses
            // UnityWebRequest and sends no body or player id.
            UnityWebRequest req = UnityWebRequest.Get(NetworkRequestManager.SERVER_URL + "/clan/" + ProfileManager.m_clanId);
            // Yielding the operation returned by Send waits until the request completes.
            yield return req.Send();

            // On an error the message is logged and the callback is skipped.
            if(req.isError)
            {
                Debug.LogError(req.error);
            }
            else
            {
                if(callback != null)
                {
                    callback(req.downloadHandler.text);
                }
            }
            // Disposing releases the request's native resources after the text has been handed
            // over.
            req.Dispose();
        }
        private static IEnumerator SearchCompanyCoRoutine(string searchTerm, Action<string> callback)
        {
            // Waits for the loaded profile, whose player id ends the URL.
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // The term is sent in the item field without any trimming or length check.
            bundleData.AddField("item", searchTerm);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            // Search needs no clan id, so players outside a company can search.
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/search/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if(!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if(callback != null)
                {
                    callback(www.text);
                }
            }
        }
        private static IEnumerator KickCompanyMemberCoRoutine(CompanyMember member, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            // A player without a clan id cannot kick. The coroutine stops without calling back.
            if(string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // The clan id comes from the member's own company, not from the player's profile, and
            // the member's name is sent along with the id.
            bundleData.AddField("clanId", member._company._id);
            bundleData.AddField("memberId", member._id);
            bundleData.AddField("memberName", member._name);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/member/kick/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if(!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if(callback != null)
                {
                    callback(www.text);
                }
            }
        }
        private static IEnumerator DemoteCompanyMemberCoRoutine(CompanyMember member, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            // As with kick and promote, a player without a clan id stops here with no callback.
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", member._company._id);
            bundleData.AddField("memberId", member._id);
            // Demotion sends the member's rank plus one, so a member at rank 3 is asked to become
            // rank 4. The server receives the target rank, not a change.
            bundleData.AddField("rank", member._rank + 1);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            // Promote and demote share this endpoint and differ only in the rank they send.
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/member/update/role/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if (callback != null)
                {
                    callback(www.text);
                }
            }
        }
        private static IEnumerator PromoteCompanyMemberCoRoutine(CompanyMember member, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", member._company._id);
            bundleData.AddField("memberId", member._id);
            // Promotion sends rank minus one, so rank 4 becomes 3. CompanyMemberActions only
            // enables this when the result stays above the viewer's rank number.
            bundleData.AddField("rank", member._rank - 1);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/member/update/role/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if (callback != null)
                {
                    callback(www.text);
                }
            }
        }
        private static IEnumerator LeaveCompanyCoRoutine(Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            // Leaving also needs a clan id. Without one, nothing is sent and the callback is
            // skipped.
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // Only the player's own company id is sent, and the player is identified by the id in
            // the URL.
            bundleData.AddField("clanId", CompanyManager._myCompany._id);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/member/leave/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if (callback != null)
                {
                    callback(www.text);
                }
            }
        }
        private static IEnumerator ApplyForCompanyCoRoutine(Company company, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            // There is no clan id check, so a player already in a clan can still send this
            // request.
            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", company._id);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/member/apply/request/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if (callback != null)
                {
                    callback(www.text);
                }
            }
        }
		
        private static IEnumerator JoinCompanyCoRoutine(Company company, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // The join endpoint takes the company id under the key id, not clanId.
            bundleData.AddField("id", company._id);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            // Nothing here updates ProfileManager.m_clanId. The response text goes to the callback
            // unparsed.
            WWW www = new WWW(NetworkRequestManager.SERVER_URL + "/clan/join/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData));
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError(www.error);
            }
            else
            {
                if (callback != null)
                {
                    callback(www.text);
                }
            }
        }

        #endregion
    }
}
