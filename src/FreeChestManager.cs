using System;
using UnityEngine;

/// <summary>
/// Free chests pile up one per interval seconds up to a stack size (GameConfig FREE_CHEST_STACK
/// {max, interval}; the FREE chest's free_interval if no interval), counted from the last chest the
/// server reports. The state is static; the component only notices when the next chest is due.
/// </summary>
public class FreeChestManager : MonoBehaviour
{
    public static bool initToDefault;
    public static bool intervalInited;
    public static bool chestStatusInited;
    public static int currentChestAmount;
    public static DateTime nextChestReceiveTime = DateTime.UtcNow;
    public static Action onChestUpdated;

    static DateTime s_LastChestReceived;
    static int s_MaxStack = 1;
    static TimeSpan s_Interval = TimeSpan.Zero;

    void Awake()
    {
        ProfileManager.OnCurrencyUpdate += OnCurrencyUpdate;
    }

    void Update()
    {
        if (chestStatusInited && s_Interval > TimeSpan.Zero && currentChestAmount < s_MaxStack && DateTime.UtcNow >= nextChestReceiveTime)
        {
            Refresh();
        }
    }

    void OnDestroy()
    {
        ProfileManager.OnCurrencyUpdate -= OnCurrencyUpdate;
        intervalInited = chestStatusInited = false;
    }

    /// <summary>
    /// Keys count towards what the chest indicator shows, so a change of balance is a chest update.
    /// </summary>
    static void OnCurrencyUpdate()
    {
        if (onChestUpdated != null)
        {
            onChestUpdated();
        }
    }

    public static void InitChestStatus(DateTime lastChestReceived, int chestsInStack)
    {
        initToDefault = false;
        s_LastChestReceived = lastChestReceived;
        currentChestAmount = Mathf.Max(0, chestsInStack);
        chestStatusInited = true;
        Refresh();
    }

    /// <summary>
    /// A player the server keeps no free-chest state for starts with a full stack.
    /// </summary>
    public static void InitToDefault()
    {
        LoadInterval();
        InitChestStatus(DateTime.UtcNow, s_MaxStack);
    }

    public static void ChestOpened()
    {
        Refresh();
        if (currentChestAmount >= s_MaxStack)
        {
            s_LastChestReceived = DateTime.UtcNow;
        }
        currentChestAmount = Mathf.Max(0, currentChestAmount - 1);
        nextChestReceiveTime = s_LastChestReceived + s_Interval;
        if (onChestUpdated != null)
        {
            onChestUpdated();
        }
    }

    /// <summary>
    /// Time until the stack is full again; zero when it already is.
    /// </summary>
    public static TimeSpan GetChestNotificationSchedule()
    {
        if (!chestStatusInited || !intervalInited || currentChestAmount >= s_MaxStack)
        {
            return TimeSpan.Zero;
        }
        return nextChestReceiveTime - DateTime.UtcNow + TimeSpan.FromTicks(s_Interval.Ticks * (s_MaxStack - currentChestAmount - 1));
    }

    static void LoadInterval()
    {
        if (intervalInited || ConfigData.GetChestConfig() == null || ConfigData.GetChestConfig().GetData() == null)
        {
            return;
        }
        JSONObject stack = GameConfig.GetFreeChestData();
        s_MaxStack = stack ? Mathf.Max(1, stack.GetInt("max", 1)) : 1;
        int interval = stack ? stack.GetInt("interval", 0) : 0;
        foreach (ChestData chest in ConfigData.GetChestConfig().GetData().Values)
        {
            if (interval <= 0 && chest.Currency == InGameCurrency.FREE)
            {
                interval = chest.FreeInterval;
            }
        }
        s_Interval = TimeSpan.FromSeconds(interval);
        intervalInited = true;
    }

    static void Refresh()
    {
        LoadInterval();
        if (!intervalInited || !chestStatusInited)
        {
            return;
        }
        DateTime now = DateTime.UtcNow;
        if (currentChestAmount < s_MaxStack && s_Interval > TimeSpan.Zero)
        {
            int due = (int)Math.Min((now - s_LastChestReceived).Ticks / s_Interval.Ticks, s_MaxStack - currentChestAmount);
            if (due > 0)
            {
                currentChestAmount += due;
                s_LastChestReceived += TimeSpan.FromTicks(s_Interval.Ticks * due);
            }
        }
        if (currentChestAmount >= s_MaxStack)
        {
            s_LastChestReceived = now;
        }
        nextChestReceiveTime = currentChestAmount >= s_MaxStack ? now : s_LastChestReceived + s_Interval;
        if (onChestUpdated != null)
        {
            onChestUpdated();
        }
    }
}
