// Stand-in for the Tenjin attribution SDK: one instance per API key that keeps its connects and the events sent.
using System.Collections.Generic;
using UnityEngine;

public class Tenjin
{
    static readonly Dictionary<string, Tenjin> instances = new Dictionary<string, Tenjin>();

    internal int connects;
    internal readonly List<string> events = new List<string>();

    static Tenjin() { Host.onReset += instances.Clear; }

    Tenjin() { }

    public static Tenjin getInstance(string apiKey)
    {
        Tenjin t;
        if (!instances.TryGetValue(apiKey ?? "", out t)) instances[apiKey ?? ""] = t = new Tenjin();
        return t;
    }

    public void Connect() { connects++; }

    public void SendEvent(string eventName) { events.Add(eventName); }
}
