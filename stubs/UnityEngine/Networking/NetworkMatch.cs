// Stands in for UNet's matchmaker client (UnityEngine.Networking.Match, Unity 5.3 API, and the NetworkID of
// UnityEngine.Networking.Types): the matches live in this process's memory, so a search finds only matches hosted here.
// Answers come through the callback on the next frame, as from the matchmaking service.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking.Types;

namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
    }
}

namespace UnityEngine.Networking.Match
{
    public class ListMatchRequest
    {
        public int domain { get; set; }
        public int pageSize { get; set; }
        public int pageNum { get; set; }
        public string nameFilter { get; set; }
    }

    public class BasicResponse
    {
        public bool success { get; set; }
    }

    public class ListMatchResponse : BasicResponse
    {
        public List<MatchDesc> matches { get; set; }
    }

    public class CreateMatchResponse : BasicResponse
    {
        public NetworkID networkId { get; set; }
    }

    public class JoinMatchResponse : BasicResponse
    {
        public NetworkID networkId { get; set; }
    }

    public class MatchDesc
    {
        internal bool m_Advertise;
        internal string m_Password;

        public NetworkID networkId { get; set; }
        public string name { get; set; }
        public int currentSize { get; set; }
        public int maxSize { get; set; }
    }

    public class MatchInfo
    {
        public MatchInfo(CreateMatchResponse matchResponse) { networkId = matchResponse.networkId; }
        public MatchInfo(JoinMatchResponse matchResponse) { networkId = matchResponse.networkId; }

        public NetworkID networkId { get; private set; }
    }

    public class NetworkMatch : MonoBehaviour
    {
        public delegate void ResponseDelegate<T>(T response);

        static readonly List<MatchDesc> s_Matches = new List<MatchDesc>();
        static ulong s_NextId = 1;

        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, ResponseDelegate<CreateMatchResponse> callback)
        {
            var match = new MatchDesc
            {
                networkId = (NetworkID)s_NextId++, name = matchName ?? "", currentSize = 1, maxSize = (int)matchSize,
                m_Advertise = matchAdvertise, m_Password = matchPassword ?? ""
            };
            s_Matches.Add(match);
            // Creation always succeeds here, and the response carries only success and the network
            // id; the matchmaking service's CreateMatchResponse also gives an address, port, node
            // id and access token.
            return Answer(callback, new CreateMatchResponse { success = true, networkId = match.networkId });
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, ResponseDelegate<JoinMatchResponse> callback)
        {
            MatchDesc match = s_Matches.Find(m => m.networkId == netId);
            var response = new JoinMatchResponse { networkId = netId };
            if (match != null && match.m_Password == (matchPassword ?? "") && match.currentSize < match.maxSize)
            {
                match.currentSize++;
                response.success = true;
            }
            return Answer(callback, response);
        }

        // Advertised matches whose name contains the filter, one page of them. A match created with this API
        // carries no domain, which is domain 0.
        public Coroutine ListMatches(ListMatchRequest req, ResponseDelegate<ListMatchResponse> callback)
        {
            var found = new List<MatchDesc>();
            foreach (MatchDesc m in s_Matches)
                if (m.m_Advertise && req.domain == 0 && (string.IsNullOrEmpty(req.nameFilter) || m.name.Contains(req.nameFilter)))
                    found.Add(new MatchDesc { networkId = m.networkId, name = m.name, currentSize = m.currentSize, maxSize = m.maxSize });
            int skip = System.Math.Min(found.Count, System.Math.Max(0, req.pageNum * req.pageSize));
            List<MatchDesc> page = found.GetRange(skip, System.Math.Min(found.Count - skip, System.Math.Max(0, req.pageSize)));
            return Answer(callback, new ListMatchResponse { success = true, matches = page });
        }

        public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, ResponseDelegate<ListMatchResponse> callback)
        {
            return ListMatches(new ListMatchRequest { pageNum = startPageNumber, pageSize = resultPageSize, nameFilter = matchNameFilter }, callback);
        }

        internal static void Drop(NetworkID netId) { s_Matches.RemoveAll(m => m.networkId == netId); }

        internal static void Reset()
        {
            s_Matches.Clear();
            s_NextId = 1;
        }

        Coroutine Answer<T>(ResponseDelegate<T> callback, T response) { return StartCoroutine(Deliver(callback, response)); }

        static IEnumerator Deliver<T>(ResponseDelegate<T> callback, T response)
        {
            yield return null;
            if (callback != null)
                callback(response);
        }
    }
}
