/*
 * A MonoBehaviour singleton that survives scene loads and maps Panel and Dialog enum values to
 * GameObjects assigned in the inspector. Panels, dialogs and menus are all toggled through a
 * null-tolerant wrapper around NGUITools.SetActive. ChangeTo records the current and previous
 * panel in static fields, hides every other panel root and shows the target. Dialogs, the loading
 * and connecting screens and the menus are toggled independently of panels. The second half
 * creates floating HUD bars and 3D range circles as NGUI children of the given roots.
 */
using System;
using UnityEngine;

/// <summary>
/// Screen and dialog switcher of the front end. It lives on the kept UI Root, so it is there in the
/// lobby, in battle and after returning.
/// </summary>
public class GUIManager : MonoBehaviour
{
    /// <summary>
    /// Order matters: ChangeTo tests company panels by enum range, so they must stay contiguous
    /// from CompanyCreatePanel to CompanyFriendsPanel.
    /// </summary>
    public enum Panel
    {
        /// <summary>
        /// GetPanel returns null for None, and Start reads None as "no panel chosen yet".
        /// </summary>
        None,
        Lobby,
        MainMenu,
        SquadSelection,
        CardInfo,
        CardUpgrade,
        CardInfoUpgrade,
        Chests,
        LeaderBoards,
        CompanyCreatePanel,
        CompanyChatPanel,
        CompanySearchPanel,
        CompanyInfoPanel,
        CompanyFriendsPanel,
        Battle,
        VictoryScreen,
        DefeatScreen
    }

    public enum Dialog
    {
        CardUpgradeLoadingDialog,
        ChestUnlockDialog,
        CollectDialog,
        PurchaseConnectingDialog,
        IAPDialog,
        PurchaseResultsDialog
    }

    public static GUIManager instance;
    /// <summary>
    /// These are static, so they outlive any one instance. Only the live instance resets them, in
    /// OnDestroy.
    /// </summary>
    public static Panel CurrentPanel = Panel.None;
    public static Panel PreviousPanel = Panel.None;

    [Header("Panels")]
    public GameObject lobbyPanel;
    public GameObject squadSelectionPanel;
    public GameObject cardInfoPanel;
    public GameObject cardUpgradePanel;
    public GameObject cardInfoUpgradePanel;
    public GameObject chestPanel;
    public GameObject leaderboardPanel;
    public GameObject _companyCreatePanel;
    public GameObject _companyChatPanel;
    public GameObject _companySearchPanel;
    public GameObject _companyInfoPanel;
    public GameObject _companyFriendsPanel;
    public GameObject battlePanel;
    public GameObject victoryScreen;
    public GameObject defeatScreen;

    [Header("Dialogs")]
    public GameObject cardUpgradeLoadingDialog;
    public GameObject chestUnlockDialog;
    public GameObject collectDialog;
    public GameObject purchaseConnectingDialog;
    public GameObject iapDialog;
    public GameObject purchaseResultsDialog;

    [Header("Menus and screens")]
    public GameObject topMenu;
    public GameObject bottomMenu;
    public GameObject companySubMenu;
    public GameObject loadingScreen;
    public GameObject connectingScreen;
    public UILabel connectingLabel;

    [Header("Purchases")]
    public UILabel iapTitleLabel;
    /// <summary>
    /// Buttons are matched to products by index: element 0 buys pack1, element 2 buys pack3.
    /// </summary>
    public UIButton[] iapPackButtons = new UIButton[3];
    public UILabel purchaseResultLabel;

    void Awake()
    {
        // A copy arriving with a later scene load destroys itself, so the first instance stays.
        if (instance && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        // Opens the lobby only when no panel was chosen yet. A panel already set by the time Start
        // runs is kept.
        if (CurrentPanel == Panel.None)
        {
            ChangeTo(Panel.Lobby);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
            // Resets the static panel state so the next GUIManager starts at the lobby again.
            CurrentPanel = PreviousPanel = Panel.None;
        }
    }

    internal GameObject GetPanel(Panel panel)
    {
        switch (panel)
        {
            case Panel.Lobby:
            // Lobby and MainMenu share one root, so switching between them leaves it active.
            case Panel.MainMenu: return lobbyPanel;
            case Panel.SquadSelection: return squadSelectionPanel;
            case Panel.CardInfo: return cardInfoPanel;
            case Panel.CardUpgrade: return cardUpgradePanel;
            case Panel.CardInfoUpgrade: return cardInfoUpgradePanel;
            case Panel.Chests: return chestPanel;
            case Panel.LeaderBoards: return leaderboardPanel;
            case Panel.CompanyCreatePanel: return _companyCreatePanel;
            case Panel.CompanyChatPanel: return _companyChatPanel;
            case Panel.CompanySearchPanel: return _companySearchPanel;
            case Panel.CompanyInfoPanel: return _companyInfoPanel;
            case Panel.CompanyFriendsPanel: return _companyFriendsPanel;
            case Panel.Battle: return battlePanel;
            case Panel.VictoryScreen: return victoryScreen;
            case Panel.DefeatScreen: return defeatScreen;
        }
        return null;
    }

    internal GameObject GetDialog(Dialog dialog)
    {
        switch (dialog)
        {
            case Dialog.CardUpgradeLoadingDialog: return cardUpgradeLoadingDialog;
            case Dialog.ChestUnlockDialog: return chestUnlockDialog;
            case Dialog.CollectDialog: return collectDialog;
            case Dialog.PurchaseConnectingDialog: return purchaseConnectingDialog;
            case Dialog.IAPDialog: return iapDialog;
            case Dialog.PurchaseResultsDialog: return purchaseResultsDialog;
        }
        return null;
    }

    /// <summary>
    /// Shows the panel's root and hides the others; the top and bottom menus only show in the lobby
    /// panels and the company bar is left to the company panels, which show it when enabled.
    /// </summary>
    public void ChangeTo(Panel panel)
    {
        PreviousPanel = CurrentPanel;
        CurrentPanel = panel;

        // Every panel except the battle and its two result screens counts as lobby, including
        // None.
        bool inLobby = panel != Panel.Battle && panel != Panel.VictoryScreen && panel != Panel.DefeatScreen;
        SetActive(topMenu, inLobby);
        SetActive(bottomMenu, inLobby);
        // For example, ChangeTo(CompanyChatPanel) leaves the company bar as it was, while
        // ChangeTo(Chests) hides it.
        if (panel < Panel.CompanyCreatePanel || panel > Panel.CompanyFriendsPanel)
        {
            SetActive(companySubMenu, false);
        }

        GameObject root = GetPanel(panel);
        // Panels are compared by GameObject, not enum value, so the root shared by Lobby and
        // MainMenu is not hidden and reshown. Unassigned panels, being null, are skipped by
        // SetActive.
        foreach (Panel p in Enum.GetValues(typeof(Panel)))
        {
            GameObject other = GetPanel(p);
            if (other != root)
            {
                SetActive(other, false);
            }
        }
        // Shown after the loop, so the target is active when ChangeTo returns.
        SetActive(root, true);
    }

    public void ShowDialog(Dialog dialog, bool show)
    {
        // Passing false does the same as HideDialog.
        SetActive(GetDialog(dialog), show);
    }

    public void HideDialog(Dialog dialog)
    {
        SetActive(GetDialog(dialog), false);
    }

    public void ShowLoadingScreen()
    {
        SetActive(loadingScreen, true);
    }

    public void HideLoadingScreen()
    {
        SetActive(loadingScreen, false);
    }

    public void ShowConnectingScreen(MatchCategory category)
    {
        if (connectingLabel)
        {
            // Only the Tutorial category gets the training text; every other category shows the
            // opponent search text.
            connectingLabel.text = category == MatchCategory.Tutorial ? "PREPARING TRAINING" : "SEARCHING FOR OPPONENT";
        }
        SetActive(connectingScreen, true);
    }

    public void HideConnectingScreen()
    {
        SetActive(connectingScreen, false);
    }

    public void ShowBottomMenu()
    {
        SetActive(bottomMenu, true);
    }

    public void HideBottomMenu()
    {
        SetActive(bottomMenu, false);
    }

    public void ShowCompanySubMenu()
    {
        SetActive(companySubMenu, true);
    }

    public void HideCompanySubMenu()
    {
        SetActive(companySubMenu, false);
    }

    /// <summary>
    /// Opens the buy dialog with the three store packs of that currency; a pack's button starts
    /// its purchase.
    /// </summary>
    public static void ShowIAPDialog(InGameCurrency currency)
    {
        // NONE and FREE have no packs to sell, and nothing is shown before an instance exists.
        if (!instance || currency == InGameCurrency.NONE || currency == InGameCurrency.FREE)
        {
            return;
        }
        // Any currency other than GOLD or SILVER_KEYS takes the gold-key suffix. For example,
        // button index 1 with SILVER_KEYS gives product id "pack2_silver_key".
        string suffix = currency == InGameCurrency.GOLD ? "_gold" : currency == InGameCurrency.SILVER_KEYS ? "_silver_key" : "_gold_key";
        if (instance.iapTitleLabel)
        {
            instance.iapTitleLabel.text = currency == InGameCurrency.GOLD ? "BUY GOLD" : currency == InGameCurrency.SILVER_KEYS ? "BUY SILVER KEYS" : "BUY GOLDEN KEYS";
        }
        for (int i = 0; i < instance.iapPackButtons.Length; i++)
        {
            UIButton button = instance.iapPackButtons[i];
            if (!button)
            {
                continue;
            }
            // Declared inside the loop, so each click handler captures its own product id rather
            // than the shared loop counter.
            string productId = "pack" + (i + 1) + suffix;
            // Before PurchaseManager is initialized, or for an unknown product, details are null
            // and the button shows the raw product id.
            ProductDetails details = PurchaseManager.initialized ? PurchaseManager.Instance.GetProductDetails(productId) : null;
            UILabel label = button.GetComponentInChildren<UILabel>(true);
            if (label)
            {
                label.text = details != null ? details.productTitle + " " + details.formattedPrice : productId;
            }
            // EventDelegate.Set replaces the button's earlier handlers, so reopening the dialog
            // does not stack purchases.
            EventDelegate.Set(button.onClick, () => PurchaseManager.Purchase(productId, currency, 0));
        }
        instance.ShowDialog(Dialog.IAPDialog, true);
    }

    public static void ShowPurchaseResultsDialog(bool success)
    {
        if (!instance)
        {
            return;
        }
        // The results dialog takes the buy dialog's place.
        instance.HideDialog(Dialog.IAPDialog);
        if (instance.purchaseResultLabel)
        {
            instance.purchaseResultLabel.text = success ? "PURCHASE COMPLETED" : "PURCHASE FAILED";
        }
        instance.ShowDialog(Dialog.PurchaseResultsDialog, true);
    }

    public void CloseIAPDialog()
    {
        HideDialog(Dialog.IAPDialog);
    }

    public void ClosePurchaseResultsDialog()
    {
        HideDialog(Dialog.PurchaseResultsDialog);
    }

    /// <summary>
    /// Inspector references left unassigned are skipped instead of failing.
    /// </summary>
    static void SetActive(GameObject go, bool state)
    {
        if (go)
        {
            NGUITools.SetActive(go, state);
        }
    }

    // The battle HUD: the two players' health widgets and the factories for the floating bars
    // (health, capture progress) and the 3D range circles.

    [Header("Battle HUD")]
    public HealthBar[] playerHealth = new HealthBar[2];
    /// <summary>
    /// Parent of every floating bar; it must be set before any bar is added, since AddBar uses it
    /// directly.
    /// </summary>
    public Transform barRoot;
    public Transform minimap;
    public HealthBar healthBarPrefab;
    public HealthBar captureBarPrefab;
    public HealthBar circularBarPrefab;
    public RangeIndicator3D rangeIndicatorPrefab;
    public MinimapDot minimapDotPrefab;

    public HealthBar AddHealthBar(IHealth target, Vector3 offset)
    {
        Squad squad = target as Squad;
        // The name only labels the hierarchy. A squad is named by type and netId; any other target
        // must be a Component for the cast to succeed.
        HealthBar bar = AddBar(healthBarPrefab, "HealthBar " + (squad ? squad.Type + " " + squad.netId : ((Component)target).name), offset);
        bar.targetHealth = target;
        return bar;
    }

    public GameObject AddCaptureBar(CaptureAreaComponent area, Vector3 offset)
    {
        HealthBar bar = AddBar(captureBarPrefab, "CaptureBar", offset);
        bar.captureArea = area;
        return bar.gameObject;
    }

    public GameObject AddCircularBar(CaptureAreaComponent area, Vector3 offset)
    {
        HealthBar bar = AddBar(circularBarPrefab, "CircularBar", offset);
        bar.captureArea = area;
        return bar.gameObject;
    }

    HealthBar AddBar(HealthBar prefab, string name, Vector3 offset)
    {
        // The bar is instantiated under barRoot, not under its target; the link to the target is
        // kept through the fields the callers set.
        HealthBar bar = NGUITools.AddChild(barRoot.gameObject, prefab.gameObject).GetComponent<HealthBar>();
        bar.name = name;
        bar.floating = true;
        bar.offset = offset;
        return bar;
    }

    /// <summary>
    /// The circle under a dragged card, tinted with the team colour; RangeIndicator3D moves it
    /// with the touch.
    /// </summary>
    public RangeIndicator3D AddRangeIndicator3D(UIWidget widget, Vector3 offset, Color color)
    {
        // Placed under the shared range container rather than the widget, and linked to the widget
        // through targetWidget.
        RangeIndicator3D indicator = NGUITools.AddChild(RangeIndicator3D.GetRangeContainer().gameObject, rangeIndicatorPrefab.gameObject).GetComponent<RangeIndicator3D>();
        indicator.targetWidget = widget;
        indicator.targetOffset = offset;
        indicator.SetColor(color);
        return indicator;
    }

    /// <summary>
    /// A character's range circle: it rides on the character in its team's colour.
    /// </summary>
    public GameObject AddNewRangeIndicator3D(Transform target, int team)
    {
        // Parented to the target, so it moves with the target and is destroyed with it.
        GameObject indicator = NGUITools.AddChild(target.gameObject, rangeIndicatorPrefab.gameObject);
        indicator.name = "RangeIndicator";
        indicator.GetComponent<RangeIndicator3D>().SetColor(MatchManager.GetTeamColor(team));
        return indicator;
    }
}
