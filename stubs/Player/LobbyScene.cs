// Part of the start (stand-in for the Unity player): the "Lobby" scene, the kept UI Root with the
// GUIManager's panels and dialogs, the network manager, and the item prefabs the lobby instantiates.
using System.Collections.Generic;
using ChatModule;
using CompanyModule;
using UnityEngine;

namespace Player
{
    public static class LobbyScene
    {
        static GameObject s_ChatItem, s_LeaderboardItem, s_SearchItem, s_MemberItem, s_BadgeItem;

        public static void RegisterPrefabs()
        {
            // Unity's Resources class only loads assets from the Resources folders of a build and
            // cannot add an entry at run time, so this path is registered here to a prefab built
            // in code.
            Resources.Register("GUI/ChestItem", Host.Prefab(() =>
            {
                GameObject go = Ui.Button(null, "ChestItem").gameObject;
                go.AddComponent<ChestItem>().m_Sprite = go.AddComponent<UISprite>();
                return go;
            }));
            s_ChatItem = Host.Prefab(() =>
            {
                ChatItem item = Ui.Go("ChatItem").AddComponent<ChatItem>();
                item._bgSprite = Ui.Sprite(item.transform, "Background");
                item._nameLabel = Ui.Label(item.transform, "Name");
                item._youLabel = Ui.Label(item.transform, "You", "you");
                item._youLabel.gameObject.SetActive(false);
                item._msgLabel = Ui.Label(item.transform, "Message");
                item._eventLabel = Ui.Label(item.transform, "Event");
                return item.gameObject;
            });
            s_LeaderboardItem = Host.Prefab(() =>
            {
                LeaderboardItem item = Ui.Go("LeaderboardItem").AddComponent<LeaderboardItem>();
                item.m_PositionLabel = Ui.Label(item.transform, "Position");
                item.m_RankSprite = Ui.Sprite(item.transform, "Rank");
                item.m_BadgeSprite = Ui.Sprite(item.transform, "Badge");
                item.m_NameLabel = Ui.Label(item.transform, "Name");
                item.m_NameLabel.gameObject.AddComponent<BoxCollider>();
                item._companyInfoButton = item.m_NameLabel.gameObject.AddComponent<CheckCompanyInfoButton>();
                item.m_ScoreLabel = Ui.Label(item.transform, "Score");
                return item.gameObject;
            });
            s_SearchItem = Host.Prefab(() =>
            {
                CompanySearchItem item = Ui.Go("CompanySearchItem").AddComponent<CompanySearchItem>();
                item._icon = Ui.Sprite(item.transform, "Badge");
                item._name = Ui.Label(item.transform, "Name");
                item._score = Ui.Label(item.transform, "Score");
                item._members = Ui.Label(item.transform, "Members");
                item._infoButton = Ui.Button(item.transform, "Info").gameObject.AddComponent<CheckCompanyInfoButton>();
                item._joinButton = Ui.Label(item._infoButton.transform, "Label");
                return item.gameObject;
            });
            s_MemberItem = Host.Prefab(() =>
            {
                VisualMemberInfoItem item = Ui.Button(null, "Member").gameObject.AddComponent<VisualMemberInfoItem>();
                item._memberPosition = Ui.Label(item.transform, "Position");
                item._rankIcon = Ui.Sprite(item.transform, "RankIcon");
                item._memberName = Ui.Label(item.transform, "Name");
                item._memberRank = Ui.Label(item.transform, "Rank");
                item._memberScore = Ui.Label(item.transform, "Score");
                CompanyMemberActions actions = Ui.Go("Actions", item.transform).AddComponent<CompanyMemberActions>();
                actions._parent = item;
                actions._kickButton = MemberAction(actions, "Kick", CompanyMemberInteractionButton.ActionType.KICK);
                actions._demoteButton = MemberAction(actions, "Demote", CompanyMemberInteractionButton.ActionType.DEMOTE);
                actions._promoteButton = MemberAction(actions, "Promote", CompanyMemberInteractionButton.ActionType.PROMOTE);
                actions.gameObject.SetActive(false);
                item._actions = actions;
                return item.gameObject;
            });
            s_BadgeItem = Host.Prefab(() =>
            {
                BadgeListItem item = Ui.Button(null, "Badge").gameObject.AddComponent<BadgeListItem>();
                item._sprite = Ui.Sprite(item.transform, "Sprite");
                item._selectedSprite = Ui.Sprite(item.transform, "Selected", "badge_selected");
                item._selectedSprite.gameObject.SetActive(false);
                return item.gameObject;
            });
        }

        static CompanyMemberInteractionButton MemberAction(CompanyMemberActions actions, string name, CompanyMemberInteractionButton.ActionType action)
        {
            CompanyMemberInteractionButton b = Ui.Button(actions.transform, name).gameObject.AddComponent<CompanyMemberInteractionButton>();
            b._label = Ui.Label(b.transform, "Label", name.ToUpper());
            b._underline = Ui.Sprite(b.transform, "Underline");
            b._action = action;
            b._parent = actions;
            return b;
        }

        /// <summary>
        /// The lobby's objects are kept across the battle, so coming back from one finds them in place.
        /// </summary>
        public static void Build()
        {
            // A Unity scene load makes the scene's objects again each time it runs, but this
            // returns at once while GUIManager.instance is set, so the objects from the first
            // build keep being used.
            if (GUIManager.instance)
            {
                return;
            }
            GameObject managers = Ui.Go("LobbyManager");
            managers.AddComponent<NetworkLobbyHook>();
            NGNetworkManager network = managers.AddComponent<NGNetworkManager>();
            network.playerPrefab = BattleScene.SquadPrefab();
            network.onlineScene = "Battle";
            network.offlineScene = "Lobby";
            managers.AddComponent<TutorialManager>();
            managers.AddComponent<SocialManager>();
            managers.AddComponent<FreeChestManager>();

            GameObject rootGo = Ui.Go("UI Root");
            rootGo.AddComponent<Camera>();
            rootGo.AddComponent<UICamera>();
            GUIManager gm = rootGo.AddComponent<GUIManager>();
            Transform root = rootGo.transform;

            BuildTopMenu(gm, root);
            BuildBottomMenu(gm, root);
            CompanyMenuBar bar = BuildCompanyMenu(gm, root);
            BuildLobby(gm, root);
            BuildChests(gm, root);
            BuildLeaderboard(gm, root);
            BuildCompanyPanels(gm, root, bar);
            BuildDialogs(gm, root);
            CardScreens.Build(gm, root);
            BattleScene.BuildLobbyParts(gm, root);
        }

        static void BuildTopMenu(GUIManager gm, Transform root)
        {
            TopMenu top = Ui.Go("TopMenu", root).AddComponent<TopMenu>();
            gm.topMenu = top.gameObject;
            top.m_GoldLabel = Ui.Label(Ui.Button(top.transform, "Gold", top, "GoldClick").transform, "Amount");
            top.m_SilverKeysLabel = Ui.Label(Ui.Button(top.transform, "SilverKeys", top, "SilverKeyClick").transform, "Amount");
            top.m_GoldenKeysLabel = Ui.Label(Ui.Button(top.transform, "GoldenKeys", top, "GoldKeyClick").transform, "Amount");
        }

        static void BuildBottomMenu(GUIManager gm, Transform root)
        {
            BottomMenuPanel menu = Ui.Go("BottomMenu", root).AddComponent<BottomMenuPanel>();
            gm.bottomMenu = menu.gameObject;
            BottomMenuItem cards = MenuItem<BottomMenuItem>(menu, "Cards", GUIManager.Panel.SquadSelection);
            NewUnitsIndicator newCards = Ui.Go("NewCards", cards.transform).AddComponent<NewUnitsIndicator>();
            newCards.newUnitsBackground = Ui.Sprite(newCards.transform, "Background", "badge");
            newCards.newUnitsLabel = Ui.Label(newCards.transform, "Amount");
            BottomMenuItem chests = MenuItem<BottomMenuItem>(menu, "Chests", GUIManager.Panel.Chests);
            FreeChestIndicator badge = Indicator(chests.transform, "Badge");
            badge._countFreeChest = badge._countBasicChest = badge._countEliteChest = true;
            BottomMenuItem battle = MenuItem<BottomMenuItem>(menu, "Battle", GUIManager.Panel.Lobby);
            battle.m_Label.gameObject.SetActive(false);
            battle.m_SelectedLabel.gameObject.SetActive(true);
            battle.m_LineSprite.gameObject.SetActive(true);
            CompanyBottomMenuItem company = MenuItem<CompanyBottomMenuItem>(menu, "Company", GUIManager.Panel.CompanyCreatePanel);
            company.m_CreatePanel = GUIManager.Panel.CompanyCreatePanel;
            company.m_InfoPanel = GUIManager.Panel.CompanyChatPanel;
            menu._menuItems = new BottomMenuItem[] { cards, chests, battle, company, MenuItem<BottomMenuItem>(menu, "Leaderboard", GUIManager.Panel.LeaderBoards) };
        }

        static T MenuItem<T>(BottomMenuPanel menu, string name, GUIManager.Panel panel) where T : BottomMenuItem
        {
            GameObject go = Ui.Button(menu.transform, name).gameObject;
            T item = go.AddComponent<T>();
            item._bottomPanel = menu;
            item.m_MenuPanel = panel;
            item.m_Sprite = Ui.Sprite(go.transform, "Icon");
            item.m_Label = Ui.Label(go.transform, "Label", name.ToUpper());
            item.m_SelectedLabel = Ui.Label(go.transform, "Selected", name.ToUpper());
            item.m_LineSprite = Ui.Sprite(go.transform, "Line");
            item.m_SelectedLabel.gameObject.SetActive(false);
            item.m_LineSprite.gameObject.SetActive(false);
            return item;
        }

        static FreeChestIndicator Indicator(Transform parent, string name)
        {
            FreeChestIndicator indicator = Ui.Go(name, parent).AddComponent<FreeChestIndicator>();
            indicator.chestAmountBackground = Ui.Sprite(indicator.transform, "Background");
            indicator.chestAmountLabel = Ui.Label(indicator.transform, "Amount");
            return indicator;
        }

        static CompanyMenuBar BuildCompanyMenu(GUIManager gm, Transform root)
        {
            CompanyMenuBar bar = Ui.Panel(root, "CompanyMenu").AddComponent<CompanyMenuBar>();
            gm.companySubMenu = bar.gameObject;
            bar._CreateButton = Tab(bar, "Create", GUIManager.Panel.CompanyCreatePanel);
            bar._ChatButton = Tab(bar, "Chat", GUIManager.Panel.CompanyChatPanel);
            bar._SearchButton = Tab(bar, "Search", GUIManager.Panel.CompanySearchPanel);
            bar._FriendsButton = Tab(bar, "Friends", GUIManager.Panel.CompanyFriendsPanel);
            return bar;
        }

        static CompanyBottomMenuButton Tab(CompanyMenuBar bar, string name, GUIManager.Panel panel)
        {
            GameObject go = Ui.Button(bar.transform, name).gameObject;
            go.AddComponent<CompanyOpenSettingsPanel>()._panel = panel;
            CompanyBottomMenuButton tab = go.AddComponent<CompanyBottomMenuButton>();
            tab._label = Ui.Label(go.transform, "Label", name.ToUpper());
            tab._highlightLine = Ui.Sprite(go.transform, "Line").gameObject;
            return tab;
        }

        static void BuildLobby(GUIManager gm, Transform root)
        {
            LobbyMainMenu lobby = Ui.Go("Lobby", root).AddComponent<LobbyMainMenu>();
            gm.lobbyPanel = lobby.gameObject;
            lobby.playerNameInput = Ui.Input(lobby.transform, "PlayerName");
            lobby.playerNameInput.onSubmit.Add(new EventDelegate(ProfileManager.Instance, "OnNameChange"));
            lobby.clanNameLabel = Ui.Label(lobby.transform, "CompanyName");

            BattleMenu battle = Ui.Go("Battle", lobby.transform).AddComponent<BattleMenu>();
            battle.BattleTitleLabel = Ui.Label(battle.transform, "Title", "VICTORY POINT CONTROL");
            battle.BattleDescriptionLabel = Ui.Label(battle.transform, "Description");
            foreach (string mode in new[] { "VictoryPointControl", "DestroyHQ" })
            {
                UIToggle toggle = Ui.Toggle(battle.transform, mode);
                toggle.group = 1;
                Ui.Label(toggle.transform, "Label", mode == "DestroyHQ" ? "DESTROY HQ" : "VICTORY POINT CONTROL");
                EventDelegate onChange = new EventDelegate(battle, "Toggle");
                onChange.parameters[0].value = toggle;
                toggle.onChange.Add(onChange);
            }
            Ui.Button(battle.transform, "Start", battle, "OnBattleClicked");
            UIWidget help = Ui.Label(battle.transform, "Help", "Capture and hold the points to win supply; each mode has its own way to win.");
            Ui.Button(battle.transform, "HelpButton").gameObject.AddComponent<ShowWidget>().widget = help;
            ShowWidget close = Ui.Button(help.transform, "Close").gameObject.AddComponent<ShowWidget>();
            close.widget = help;
            close.show = false;
            help.gameObject.SetActive(false);

            Ui.Button(lobby.transform, "CrossPromo").gameObject.AddComponent<OpenURL>();
        }

        static void BuildChests(GUIManager gm, Transform root)
        {
            GameObject panel = Ui.Panel(root, "Chests");
            gm.chestPanel = panel;
            ChestMenu menu = panel.AddComponent<ChestMenu>();
            ChestUnlockSequence unlock = panel.AddComponent<ChestUnlockSequence>();
            menu.m_ChestGrid = Ui.Grid(panel.transform, "Grid");
            menu.m_CenterScript = menu.m_ChestGrid.gameObject.AddComponent<UICenterOnChild>();
            menu.m_leftArrow = Ui.Sprite(panel.transform, "Left", "arrow_left").gameObject;
            menu.m_leftArrowIndicator = Indicator(menu.m_leftArrow.transform, "Count");
            menu.m_rightArrow = Ui.Sprite(panel.transform, "Right", "arrow_right").gameObject;
            menu.m_rightArrowIndicator = Indicator(menu.m_rightArrow.transform, "Count");
            menu.m_ItemNameLabel = Ui.Label(panel.transform, "Name");
            for (int i = 0; i < menu.m_descriptionLabels.Length; i++)
            {
                menu.m_descriptionLabels[i] = Ui.Label(panel.transform, "Content" + (i + 1));
            }
            menu.m_ItemCostLabel = Ui.Label(panel.transform, "Cost");
            menu.m_ItemCurrencySprite = Ui.Sprite(panel.transform, "Key");
            menu.m_ItemFreeLabel = Ui.Label(panel.transform, "Free", "FREE");
            menu.m_UnlockButton = Ui.Button(panel.transform, "Unlock", unlock, "OnChestUnlockStartClicked");
            Ui.Label(menu.m_UnlockButton.transform, "Label", "UNLOCK");
            menu.m_availableChestAmount = Indicator(menu.m_UnlockButton.transform, "Count");
            menu.freeChestTimer = Ui.Label(panel.transform, "Timer");
            menu.freeChestTimer.gameObject.AddComponent<FreeChestTimer>().freeChestTimer = menu.freeChestTimer;

            GameObject unlockDialog = Ui.Panel(root, "ChestUnlockDialog");
            gm.chestUnlockDialog = unlockDialog;
            Ui.Sprite(unlockDialog.transform, "Background");
            unlock.m_UnlockStartObj = Ui.Go("TapToUnlock", unlockDialog.transform);
            unlock.m_UnlockChestButton = Ui.Button(unlock.m_UnlockStartObj.transform, "Chest");
            unlock.m_ChestSprite = unlock.m_UnlockChestButton.gameObject.AddComponent<UISprite>();
            unlock.m_UnlockChestAnimator = unlock.m_UnlockChestButton.gameObject.AddComponent<Animator>();
            unlock.m_UnlockChestAnimator.enabled = false;
            unlock.m_UnlockAnimObj = Ui.Go("Opening", unlockDialog.transform);
            unlock.m_ChestOpenSprite = Ui.Sprite(unlock.m_UnlockAnimObj.transform, "OpenChest");
            unlock.m_UnlockAnimSkipButton = Ui.Button(unlock.m_UnlockAnimObj.transform, "Skip");

            GameObject collect = Ui.Panel(root, "CollectDialog");
            gm.collectDialog = collect;
            Ui.Sprite(collect.transform, "Background");
            unlock.m_CollectGoldObj = Ui.Go("Gold", collect.transform);
            unlock.m_CollectGoldAmountLabel = Ui.Label(unlock.m_CollectGoldObj.transform, "Amount");
            unlock.m_CollectGoldButton = Ui.Button(unlock.m_CollectGoldObj.transform, "Collect");
            unlock.m_CollectUnitObj = Ui.Go("Card", collect.transform);
            unlock.m_CollectUnitAnimator = unlock.m_CollectUnitObj.AddComponent<Animator>();
            unlock.m_CardInfoPanel = unlock.m_CollectUnitObj.AddComponent<CardInfoPanel>();
            unlock.m_CardInfoPanel.collectCardView = true;
            CardScreens.Fill(unlock.m_CollectUnitObj.transform, out unlock.m_CardInfoPanel.imageSprite, out unlock.m_CardInfoPanel.cardName,
                out unlock.m_CardInfoPanel.levelLabel, out unlock.m_CollectUnitStars);
            unlock.m_CollectUnitNameLabel = Ui.Label(unlock.m_CollectUnitObj.transform, "Type");
            unlock.m_CollectUnitButton = Ui.Button(unlock.m_CollectUnitObj.transform, "Collect");
            unlock.m_CollectKeysObj = Ui.Go("Keys", collect.transform);
            unlock.m_CollectKeysAmountLabel = Ui.Label(unlock.m_CollectKeysObj.transform, "Amount");
            unlock.m_CollectKeysButton = Ui.Button(unlock.m_CollectKeysObj.transform, "Collect");
            foreach (GameObject step in new[] { unlock.m_UnlockStartObj, unlock.m_UnlockAnimObj, unlock.m_CollectGoldObj, unlock.m_CollectUnitObj, unlock.m_CollectKeysObj })
            {
                step.SetActive(false);
            }
        }

        static void BuildLeaderboard(GUIManager gm, Transform root)
        {
            GameObject panel = Ui.Panel(root, "Leaderboard");
            gm.leaderboardPanel = panel;
            Leaderboard board = panel.AddComponent<Leaderboard>();
            board._playersListButton = ListButton(Ui.Button(panel.transform, "Players", board, "GetPlayerList"), "PLAYERS", true);
            board._companiesListButton = ListButton(Ui.Button(panel.transform, "Companies", board, "GetCompaniesList"), "COMPANIES", false);
            board._titlePlayers = Ui.Label(panel.transform, "TitlePlayers", "TOP PLAYERS").gameObject;
            board._titleCompanies = Ui.Label(panel.transform, "TitleCompanies", "TOP COMPANIES").gameObject;
            board._titleCompanies.SetActive(false);
            board.m_LoadingLabel = Ui.Label(panel.transform, "Loading", "LOADING...");
            board.m_LoadingIndicator = Ui.Sprite(panel.transform, "LoadingIndicator", "spinner");
            UIScrollView scroll = Ui.Go("Scroll", panel.transform).AddComponent<UIScrollView>();
            scroll.gameObject.AddComponent<SpringPanel>().enabled = false;
            board.m_TopGrid = Ui.Grid(scroll.transform, "Top");
            board.m_TopGrid.gameObject.AddComponent<BoxCollider>();
            board.m_TopGrid.gameObject.AddComponent<UIDragScrollView>().scrollView = scroll;
            board.m_PlayerGrid = Ui.Grid(panel.transform, "Own");
            board.RankedUnlocksLabel = Ui.Label(panel.transform, "RankedUnlocks");
            board._leaderboardItemPrefab = s_LeaderboardItem;
        }

        static LeaderboardButton ListButton(UIButton button, string text, bool selected)
        {
            LeaderboardButton b = button.gameObject.AddComponent<LeaderboardButton>();
            b._selectedLabel = Ui.Label(button.transform, "Selected", text).gameObject;
            b._unselectedLabel = Ui.Label(button.transform, "Label", text).gameObject;
            b._underlineSprite = Ui.Sprite(button.transform, "Underline").gameObject;
            b._selectedLabel.SetActive(selected);
            b._underlineSprite.SetActive(selected);
            b._unselectedLabel.SetActive(!selected);
            return b;
        }

        static void BuildCompanyPanels(GUIManager gm, Transform root, CompanyMenuBar bar)
        {
            // Create / edit own company, with the badge picker it opens.
            GameObject createGo = Ui.Panel(root, "CompanyCreate");
            gm._companyCreatePanel = createGo;
            CreateCompanyPanel create = createGo.AddComponent<CreateCompanyPanel>();
            Transform ct = createGo.transform;
            create._bar = bar;
            create._companyName = Ui.Input(ct, "Name");
            create._companyName.onChange.Add(new EventDelegate(create, "OnNameChange"));
            create._companyDescription = Ui.Input(ct, "Description");
            create._badgeSprite = Ui.Sprite(ct, "Badge", "Badge_01");
            Ui.Button(ct, "SelectBadge").gameObject.AddComponent<SelectCompanyBadge>()._parent = create;
            create._medalsRequired = Ui.Label(ct, "Medals");
            Ui.Button(ct, "MedalsDown").gameObject.AddComponent<DecreaseRequiredMedals>()._parent = create;
            Ui.Button(ct, "MedalsUp").gameObject.AddComponent<IncreaseRequiredMedals>()._parent = create;
            create._companyType = Ui.Label(ct, "Type");
            Ui.Button(ct, "ChangeType").gameObject.AddComponent<ChangeCompanyType>()._parent = create;
            create._costPrefab = Ui.Go("Cost", ct);
            create._companyCost = Ui.Label(create._costPrefab.transform, "Amount");
            create._createButton = Ui.Button(ct, "Create").gameObject;
            create._createButton.AddComponent<CreateNewCompany>()._parent = create;
            create._createLabel = Ui.Label(create._createButton.transform, "Label", "CREATE");
            create._updateButton = Ui.Button(ct, "Update").gameObject;
            create._updateButton.AddComponent<UpdateCompany>()._parent = create;
            create._backButton = Ui.Button(ct, "Back").gameObject;
            create._backButton.AddComponent<CompanyOpenSettingsPanel>()._panel = GUIManager.Panel.CompanyChatPanel;

            GameObject badgesGo = Ui.Panel(root, "BadgeSelection");
            create._badgeSelectionPanel = badgesGo;
            SelectBadgePanel badges = badgesGo.AddComponent<SelectBadgePanel>();
            badges._grid = Ui.Grid(badgesGo.transform, "Grid");
            badges._badgeListItemRes = s_BadgeItem;
            badges._badgeAtlasRef = badgesGo.AddComponent<UIAtlas>();
            for (int i = 1; i <= 8; i++)
            {
                badges._badgeAtlasRef.spriteList.Add(new UISpriteData { name = "Badge_0" + i });
            }
            Ui.Button(badgesGo.transform, "Select").gameObject.AddComponent<CompanyBadgeSelection>()._parent = badges;
            Ui.Button(badgesGo.transform, "Back", badges, "OnBackClicked");

            // Own company: header and chat.
            GameObject chatGo = Ui.Panel(root, "CompanyChat");
            gm._companyChatPanel = chatGo;
            CompanyChatPanel chat = chatGo.AddComponent<CompanyChatPanel>();
            chat._bar = bar;
            chat._companyIcon = Ui.Sprite(chatGo.transform, "Badge");
            chat._companyName = Ui.Label(chatGo.transform, "Name");
            chat._companyDescription = Ui.Label(chatGo.transform, "Description");
            chat._companyScore = Ui.Label(chatGo.transform, "Score");
            Ui.Button(chatGo.transform, "Info").gameObject.AddComponent<CheckCompanyInfoButton>();
            GameObject scroll = Ui.Go("Messages", chatGo.transform);
            scroll.AddComponent<UIPanel>();
            UIGrid chatGrid = Ui.Grid(scroll.transform, "Grid");
            chatGrid.arrangement = UIGrid.Arrangement.Vertical;
            ChatView view = chatGrid.gameObject.AddComponent<ChatView>();
            view._chatGrid = chatGrid;
            view._chatItemPrefab = s_ChatItem;
            view._chatInput = Ui.Input(chatGo.transform, "Message");
            view._chatInput.onSubmit.Add(new EventDelegate(view, "OnSubmit"));
            Ui.Button(chatGo.transform, "Send", view, "OnSubmit");

            // Search and suggestions.
            GameObject searchGo = Ui.Panel(root, "CompanySearch");
            gm._companySearchPanel = searchGo;
            CompanySearchPanel search = searchGo.AddComponent<CompanySearchPanel>();
            search._bar = bar;
            search._searchItems = new List<CompanySearchItem>();
            search._topLabel = Ui.Label(searchGo.transform, "Title");
            SearchCompanyButton searchButton = Ui.Button(searchGo.transform, "Search").gameObject.AddComponent<SearchCompanyButton>();
            searchButton._parent = search;
            searchButton._input = Ui.Input(searchGo.transform, "Query");
            search._scrollView = Ui.Go("Results", searchGo.transform).AddComponent<UIScrollView>();
            search._grid = Ui.Grid(search._scrollView.transform, "Grid");
            search._grid.arrangement = UIGrid.Arrangement.Vertical;
            search._grid.cellHeight = 150f;
            search._gridCollider = search._grid.gameObject.AddComponent<BoxCollider>();
            search._searchItemRes = s_SearchItem;

            // A company's details and members.
            GameObject infoGo = Ui.Panel(root, "CompanyInfo");
            gm._companyInfoPanel = infoGo;
            CompanyInfoPanel info = infoGo.AddComponent<CompanyInfoPanel>();
            info._bar = bar;
            info._companyIcon = Ui.Sprite(infoGo.transform, "Badge");
            info._companyName = Ui.Label(infoGo.transform, "Name");
            info._companyDescription = Ui.Label(infoGo.transform, "Description");
            info._companyScore = Ui.Label(infoGo.transform, "Score");
            info._companyMembers = Ui.Label(infoGo.transform, "Members");
            info._joinButton = Ui.Button(infoGo.transform, "Join").gameObject;
            info._joinButton.AddComponent<CompanyJoinButton>()._parent = info;
            info._joinLabel = info._joinButton.AddComponent<UILabel>();
            info._leaveButton = Ui.Button(infoGo.transform, "Leave").gameObject;
            info._leaveButton.AddComponent<CompanyLeaveButton>()._parent = info;
            info._settingsButton = Ui.Button(infoGo.transform, "Settings").gameObject;
            info._settingsButton.AddComponent<CompanyOpenSettingsPanel>()._panel = GUIManager.Panel.CompanyCreatePanel;
            info._list = Ui.Go("List", infoGo.transform);
            info._memberItemRes = s_MemberItem;

            // Friends.
            GameObject friendsGo = Ui.Panel(root, "CompanyFriends");
            gm._companyFriendsPanel = friendsGo;
            FriendsPanel friends = friendsGo.AddComponent<FriendsPanel>();
            friends.Bar = bar;
            friends.Grid = Ui.Grid(friendsGo.transform, "Grid");
            friends.TopListItemObject = Ui.Go("Friend", friendsGo.transform);
            friends.FacebookButton = Ui.Button(friendsGo.transform, "Connect", friends, "OnFacebookConnectClicked").gameObject;
        }

        static void BuildDialogs(GUIManager gm, Transform root)
        {
            gm.purchaseConnectingDialog = Ui.Panel(root, "PurchaseConnectingDialog");
            Ui.Label(gm.purchaseConnectingDialog.transform, "Label", "CONNECTING TO STORE...");

            gm.iapDialog = Ui.Panel(root, "IAPDialog");
            gm.iapTitleLabel = Ui.Label(gm.iapDialog.transform, "Title");
            for (int i = 0; i < gm.iapPackButtons.Length; i++)
            {
                gm.iapPackButtons[i] = Ui.Button(gm.iapDialog.transform, "Pack" + (i + 1));
                Ui.Label(gm.iapPackButtons[i].transform, "Label");
            }
            Ui.Button(gm.iapDialog.transform, "Close", gm, "CloseIAPDialog");

            gm.purchaseResultsDialog = Ui.Panel(root, "PurchaseResultsDialog");
            gm.purchaseResultLabel = Ui.Label(gm.purchaseResultsDialog.transform, "Result");
            Ui.Button(gm.purchaseResultsDialog.transform, "Close", gm, "ClosePurchaseResultsDialog");

            gm.connectingScreen = Ui.Panel(root, "ConnectingScreen");
            gm.connectingLabel = Ui.Label(gm.connectingScreen.transform, "Label");
            gm.loadingScreen = Ui.Panel(root, "LoadingScreen");
            Ui.Label(gm.loadingScreen.transform, "Label", "LOADING...");
        }
    }
}
