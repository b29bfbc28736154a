/*
 * Builds named GameEvent records with chained parameters and hands each one to the DeltaDNA
 * singleton through the single Record helper. Loading timing uses shared static state:
 * StartLoading stores the step name and a UTC start time, and EndLoading reads both back.
 * EndLoading must therefore follow a StartLoading, and loading steps cannot nest, because a second
 * StartLoading overwrites the first. Transaction events get three extra parameters for each
 * currency that is not null.
 */
using System;
using DeltaDNA;

/// <summary>
/// The game's analytics events, recorded with DeltaDNA.
/// </summary>
public static class AnalyticsEventSender
{
    static string s_LoadingStep = string.Empty;
    /// <summary>
    /// UTC, so a local clock change between start and end does not skew the measured duration.
    /// </summary>
    static DateTime s_LoadingStart;

    public static void StartLoading(string stepName, string phase)
    {
        s_LoadingStep = stepName;
        s_LoadingStart = DateTime.UtcNow;
        Record(new GameEvent("loading").AddParam("stepName", stepName).AddParam("phase", phase));
    }

    public static void EndLoading()
    {
        // The phase is always "POST", whatever phase was passed at start. The duration is
        // truncated to whole milliseconds: 1234.9 ms elapsed is reported as 1234.
        Record(new GameEvent("loading").AddParam("stepName", s_LoadingStep).AddParam("phase", "POST")
            .AddParam("durationMs", (int)(DateTime.UtcNow - s_LoadingStart).TotalMilliseconds));
    }

    public static void MatchmakingStarted()
    {
        Record(new GameEvent("matchmakingStarted"));
    }

    public static void SendMatchmakingEvent(string hostOrGuest)
    {
        Record(new GameEvent("matchmakingCompleted").AddParam("role", hostOrGuest));
    }

    public static void SendBattleStartEvent(bool isNotCampaign, string matchId, int playerAmount, int botAmount, string hostOrGuest)
    {
        // The boolean maps to only two mission types: true gives "RANKED" and false gives
        // "CAMPAIGN".
        Record(new GameEvent("missionStarted").AddParam("missionID", matchId).AddParam("missionType", isNotCampaign ? "RANKED" : "CAMPAIGN")
            .AddParam("playerAmount", playerAmount).AddParam("botAmount", botAmount).AddParam("role", hostOrGuest));
    }

    public static void SendBattleEndEvent(bool isNotCampaign, string matchId, int playerAmount, int botAmount, string winOrLoss, int durationMs, string hostOrGuest, bool firstCampaignCompletion, string campaignId)
    {
        // The event name depends on an exact, case-sensitive match. Only "WIN" gives
        // missionCompleted; "win", "LOSS" or null all give missionFailed, while result still
        // carries the raw string.
        Record(new GameEvent(winOrLoss == "WIN" ? "missionCompleted" : "missionFailed").AddParam("missionID", matchId)
            .AddParam("missionType", isNotCampaign ? "RANKED" : "CAMPAIGN").AddParam("playerAmount", playerAmount).AddParam("botAmount", botAmount)
            .AddParam("result", winOrLoss).AddParam("durationMs", durationMs).AddParam("role", hostOrGuest)
            .AddParam("firstCompletion", firstCampaignCompletion).AddParam("campaignID", campaignId));
    }

    public static void SendIAPEvent(string transactionName, string transactionType, string productId, string itemId, IAPProductCurrency receivedGold, IAPProductCurrency receivedGoldKeys, IAPProductCurrency receivedSilverKeys, IAPProductCurrency receivedItem = null, IAPProductCurrency spentVirtual = null, IAPProductCurrency spentReal = null)
    {
        GameEvent e = new GameEvent("transaction").AddParam("transactionName", transactionName).AddParam("transactionType", transactionType)
            .AddParam("productID", productId).AddParam("itemID", itemId);
        // Each currency adds parameters named after its key. For example, receivedGold adds
        // receivedGoldType (its id), receivedGoldName and receivedGoldAmount. A null currency adds
        // nothing, so the optional arguments left out are simply absent from the event.
        Add(e, "receivedGold", receivedGold);
        Add(e, "receivedGoldKeys", receivedGoldKeys);
        Add(e, "receivedSilverKeys", receivedSilverKeys);
        Add(e, "receivedItem", receivedItem);
        Add(e, "spentVirtual", spentVirtual);
        Add(e, "spentReal", spentReal);
        Record(e);
    }

    static void Add(GameEvent e, string key, IAPProductCurrency currency)
    {
        if (currency != null)
        {
            e.AddParam(key + "Type", currency.id).AddParam(key + "Name", currency.name).AddParam(key + "Amount", currency.amount);
        }
    }

    static void Record(GameEvent e)
    {
        // The only place where events leave this class, so every sender above reaches DeltaDNA
        // through this one call.
        DDNA.Instance.RecordEvent(e);
    }
}
