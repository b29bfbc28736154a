// Stand-in for the DeltaDNA analytics SDK: the config script keeps its API key, and recorded
// events are kept in memory, since there is no collector to send them to.
using System.Collections.Generic;
using UnityEngine;

public class DeltaDNAConfig : MonoBehaviour
{
    public string ApiKey;
}

namespace DeltaDNA
{
    public class GameEvent
    {
        public string Name;
        public Dictionary<string, object> Params = new Dictionary<string, object>();

        public GameEvent(string name)
        {
            Name = name;
        }

        public GameEvent AddParam(string key, object value)
        {
            Params[key] = value;
            return this;
        }
    }

    public class DDNA
    {
        public static DDNA Instance { get; } = new DDNA();
        public readonly List<GameEvent> Recorded = new List<GameEvent>();

        DDNA()
        {
            Host.onReset += Recorded.Clear;
        }

        public void RecordEvent(GameEvent e)
        {
            Recorded.Add(e);
        }
    }
}
