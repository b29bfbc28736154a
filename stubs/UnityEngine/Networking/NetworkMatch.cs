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
        Invalid = ulong.MaxValue
    }
}

namespace UnityEngine.Networking.Match
{
    public class Request
    {
        public int domain { get; set; }
    }

    public class ListMatchRequest : Request
    {
        public int pageSize { get; set; }
        public int pageNum { get; set; }
        public string nameFilter { get; set; }
    }

    public class CreateMatchRequest : Request
    {
        public string name { get; set; }
        public uint size { get; set; }
        public bool advertise { get; set; }
        public string password { get; set; }
    }

    public class JoinMatchRequest : Request
    {
        public NetworkID networkId { get; set; }
        public string password { get; set; }
    }

    public class BasicResponse
    {
        public bool success { get; set; }
        public string extendedInfo { get; set; }
    }

    public class ListMatchResponse : BasicResponse
    {
        public List<MatchDesc> matches { get; set; }
    }

    public class CreateMatchResponse : BasicResponse
    {
        public string address { get; set; }
        public int port { get; set; }
        public NetworkID networkId { get; set; }
    }

    public class JoinMatchResponse : BasicResponse
    {
        public string address { get; set; }
        public int port { get; set; }
        public NetworkID networkId { get; set; }
    }

    public class MatchDesc
    {
        internal int m_Domain;
        internal bool m_Advertise;
        internal string m_Password;

        public NetworkID networkId { get; set; }
        public string name { get; set; }
        public int currentSize { get; set; }
        public int maxSize { get; set; }
        public bool isPrivate { get; set; }
    }

    public class MatchInfo
    {
        public MatchInfo(CreateMatchResponse matchResponse) : this(matchResponse.address, matchResponse.port, matchResponse.networkId) { }
        public MatchInfo(JoinMatchResponse matchResponse) : this(matchResponse.address, matchResponse.port, matchResponse.networkId) { }
        MatchInfo(string address, int port, NetworkID networkId)
        {
            this.address = address;
            this.port = port;
            this.networkId = networkId;
        }

        public string address { get; private set; }
        public int port { get; private set; }
        public NetworkID networkId { get; private set; }
    }

    public class NetworkMatch : MonoBehaviour
    {
        public delegate void ResponseDelegate<T>(T response);

        static readonly List<MatchDesc> s_Matches = new List<MatchDesc>();
        static ulong s_NextId = 1;

        public Coroutine CreateMatch(CreateMatchRequest req, ResponseDelegate<CreateMatchResponse> callback)
        {
            var match = new MatchDesc
            {
                networkId = (NetworkID)s_NextId++, name = req.name ?? "", currentSize = 1, maxSize = (int)req.size,
                isPrivate = !string.IsNullOrEmpty(req.password), m_Domain = req.domain, m_Advertise = req.advertise, m_Password = req.password ?? ""
            };
            s_Matches.Add(match);
            return Answer(callback, new CreateMatchResponse { success = true, address = "127.0.0.1", port = 7777, networkId = match.networkId });
        }

        public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, ResponseDelegate<CreateMatchResponse> callback)
        {
            return CreateMatch(new CreateMatchRequest { name = matchName, size = matchSize, advertise = matchAdvertise, password = matchPassword }, callback);
        }

        public Coroutine JoinMatch(JoinMatchRequest req, ResponseDelegate<JoinMatchResponse> callback)
        {
            MatchDesc match = s_Matches.Find(m => m.networkId == req.networkId);
            var response = new JoinMatchResponse { networkId = req.networkId, address = "127.0.0.1", port = 7777 };
            if (match == null)
                response.extendedInfo = "Match not found";
            else if (match.m_Password != (req.password ?? ""))
                response.extendedInfo = "Wrong password";
            else if (match.currentSize >= match.maxSize)
                response.extendedInfo = "Match is full";
            else
            {
                match.currentSize++;
                response.success = true;
            }
            return Answer(callback, response);
        }

        public Coroutine JoinMatch(NetworkID netId, string matchPassword, ResponseDelegate<JoinMatchResponse> callback)
        {
            return JoinMatch(new JoinMatchRequest { networkId = netId, password = matchPassword }, callback);
        }

        // Advertised matches of the request's domain whose name contains the filter, one page of them.
        public Coroutine ListMatches(ListMatchRequest req, ResponseDelegate<ListMatchResponse> callback)
        {
            var found = new List<MatchDesc>();
            foreach (MatchDesc m in s_Matches)
                if (m.m_Advertise && m.m_Domain == req.domain && (string.IsNullOrEmpty(req.nameFilter) || m.name.Contains(req.nameFilter)))
                    found.Add(new MatchDesc { networkId = m.networkId, name = m.name, currentSize = m.currentSize, maxSize = m.maxSize, isPrivate = m.isPrivate });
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
