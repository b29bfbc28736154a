// Part of the start (stand-in for the Unity player): the Lobby's card screens (collection and
// battle deck, card info, upgrade, upgrade result, upgrade loading dialog) and the card prefabs
// they instantiate.
using UnityEngine;

namespace Player
{
    public static class CardScreens
    {
        public const int DeckSlots = 5;

        static GameObject s_CardItem, s_SelectItem, s_Bullet;

        public static void RegisterPrefabs()
        {
            s_CardItem = Host.Prefab(() =>
            {
                CardDragItem item = CardFace("CardItem").AddComponent<CardDragItem>();
                Fill(item.transform, out item.image, out item.nameLabel, out item.levelLabel, out item.stars);
                item.newLabel = Ui.Label(item.transform, "New", "NEW");
                return item.gameObject;
            });
            s_SelectItem = Host.Prefab(() =>
            {
                CardSelectItem item = CardFace("CardSelectItem").AddComponent<CardSelectItem>();
                Fill(item.transform, out item.image, out item.nameLabel, out item.levelLabel, out item.stars);
                item.selectedMark = Ui.Sprite(item.transform, "Selected", "card_selected").gameObject;
                return item.gameObject;
            });
            s_Bullet = Host.Prefab(() =>
            {
                UIButton bullet = Ui.Button(null, "Bullet");
                bullet.gameObject.AddComponent<UISprite>().spriteName = "bullet";
                return bullet.gameObject;
            });
        }

        // A card's root widget is what a drag lands on: 160 x 220 pixels, above the deck slots.
        static GameObject CardFace(string name)
        {
            UISprite frame = Ui.Sprite(null, name, "card_frame");
            frame.width = 160;
            frame.height = 220;
            frame.depth = 2;
            frame.gameObject.AddComponent<BoxCollider>();
            return frame.gameObject;
        }

        internal static void Fill(Transform card, out UISprite image, out UILabel name, out UILabel level, out CardStars stars)
        {
            image = Ui.Sprite(card, "Image");
            name = Ui.Label(card, "Name");
            level = Ui.Label(card, "Level");
            stars = Ui.Stars(card);
        }

        static PageBullets Bullets(Transform parent, GameObject target)
        {
            PageBullets bullets = Ui.Go("Bullets", parent).AddComponent<PageBullets>();
            bullets.transform.localPosition = new Vector3(0f, -340f, 0f);
            bullets.grid = Ui.Grid(bullets.transform, "Grid");
            bullets.grid.cellWidth = 40f;
            bullets.selected = Ui.Sprite(bullets.transform, "Selected", "bullet_selected").transform;
            bullets.bulletPrefab = s_Bullet;
            bullets.selectPageEventTarget = target;
            return bullets;
        }

        static UIGrid CardGrid(Transform parent, float y)
        {
            UIGrid grid = Ui.Grid(parent, "Grid");
            grid.transform.localPosition = new Vector3(-270f, y, 0f);
            grid.cellWidth = 180f;
            grid.cellHeight = 240f;
            grid.maxPerLine = 4;
            return grid;
        }

        public static void Build(GUIManager gm, Transform uiRoot)
        {
            BuildCollection(gm, uiRoot);
            BuildInfo(gm, uiRoot);
            BuildUpgrade(gm, uiRoot);
            BuildInfoUpgrade(gm, uiRoot);
            gm.cardUpgradeLoadingDialog = Ui.Panel(uiRoot, "CardUpgradeLoadingDialog");
            Ui.Label(gm.cardUpgradeLoadingDialog.transform, "Label", "UPGRADING...");
        }

        // Deck slots in a row across the top half (x -360..360, y 200), the rest of the collection
        // in a grid below them.
        static void BuildCollection(GUIManager gm, Transform root)
        {
            GameObject panel = Ui.Panel(root, "SquadSelection");
            gm.squadSelectionPanel = panel;
            SquadSelectionScreen screen = panel.AddComponent<SquadSelectionScreen>();
            Ui.Label(panel.transform, "Title", "BATTLE DECK");

            SelectionSlots deck = Ui.Go("Deck", panel.transform).AddComponent<SelectionSlots>();
            deck.transform.localPosition = new Vector3(0f, 200f, 0f);
            deck.slots = new SelectionSlot[DeckSlots];
            for (int i = 0; i < DeckSlots; i++)
            {
                UISprite back = Ui.Sprite(deck.transform, "Slot" + i, "slot_empty");
                back.transform.localPosition = new Vector3(-360f + 180f * i, 0f, 0f);
                back.width = 160;
                back.height = 220;
                back.depth = 1;
                SelectionSlot slot = back.gameObject.AddComponent<SelectionSlot>();
                slot.cachedCollider = back.gameObject.AddComponent<BoxCollider>();
                slot.cardRootObj = Ui.Go("Card", back.transform).transform;
                deck.slots[i] = slot;
            }

            screen.selectionSlots = deck;
            Ui.Label(panel.transform, "CollectionTitle", "CARDS");
            screen.grid = CardGrid(panel.transform, -30f);
            screen.cardPrefab = s_CardItem;
            screen.pageBullets = Bullets(panel.transform, panel);
        }

        static void BuildInfo(GUIManager gm, Transform root)
        {
            GameObject panel = Ui.Panel(root, "CardInfo");
            gm.cardInfoPanel = panel;
            CardInfoPanel info = panel.AddComponent<CardInfoPanel>();
            Transform t = panel.transform;
            Fill(t, out info.imageSprite, out info.cardName, out info.levelLabel, out info.cardStars);
            info.cardTypeSprite = Ui.Sprite(t, "Type");
            info.descriptionLabel = Ui.Label(t, "Description");
            info.xpLabel = Ui.Label(t, "XP");
            info.xpBarSprite = Ui.Sprite(t, "XPBar", "xp_bar");
            info.statsHeaderLabel = Ui.Label(t, "StatsHeader", "STATS");
            info.cardHealthNoASprite = Ui.Sprite(t, "HealthIcon");
            info.health = Ui.Label(t, "Health");
            info.cardMoveDurationSprite = Ui.Sprite(t, "SpeedIcon");
            info.movementSpeed = Ui.Label(t, "Speed");
            info.attackRange = Ui.Label(t, "Range");
            info.damage = Ui.Label(t, "Damage");
            info.deployCost = Ui.Label(t, "DeployCost");
            info.upgradeContainer = Ui.Go("UpgradeStats", t);
            info.levelUPLabel = Ui.Label(info.upgradeContainer.transform, "LevelUp");
            info.upgradeContainer.SetActive(false);
            info.upgradeButtonContainer = Ui.Button(t, "Upgrade", info, "UpgradeClick").gameObject;
            info.upgradeButtonLabel = Ui.Label(info.upgradeButtonContainer.transform, "Label", "UPGRADE");
            Ui.Button(t, "Back", info, "BackClicked");
        }

        static void BuildUpgrade(GUIManager gm, Transform root)
        {
            GameObject panel = Ui.Panel(root, "CardUpgrade");
            gm.cardUpgradePanel = panel;
            CardUpgradePanel upgrade = panel.AddComponent<CardUpgradePanel>();
            Transform t = panel.transform;
            Fill(t, out upgrade.imageSprite, out upgrade.cardName, out upgrade.levelLabel, out upgrade.cardStars);
            upgrade.cardTypeSprite = Ui.Sprite(t, "Type");
            upgrade.descriptionLabel = Ui.Label(t, "Description");
            upgrade.xpLabel = Ui.Label(t, "XP");
            upgrade.xpBarSprite = Ui.Sprite(t, "XPBar", "xp_bar");
            upgrade.newXpBarSprite = Ui.Sprite(t, "NewXPBar", "xp_bar_new");
            upgrade.deployCost = Ui.Label(t, "DeployCost");
            upgrade.costLabel = Ui.Label(t, "Cost");

            upgrade.cardContainer = Ui.Go("Cards", t);
            upgrade.grid = CardGrid(upgrade.cardContainer.transform, -30f);
            upgrade.cardPrefab = s_SelectItem;
            upgrade.pageBullets = Bullets(upgrade.cardContainer.transform, panel);

            upgrade.statsContainer = Ui.Go("Stats", t);
            Transform s = upgrade.statsContainer.transform;
            upgrade.health = Ui.Label(s, "Health");
            upgrade.movementSpeed = Ui.Label(s, "Speed");
            upgrade.attackRange = Ui.Label(s, "Range");
            upgrade.damage = Ui.Label(s, "Damage");
            upgrade.upgradeStatsContainer = Ui.Go("UpgradeStats", t);
            Transform u = upgrade.upgradeStatsContainer.transform;
            upgrade.upgradeHealth = Ui.Label(u, "Health");
            upgrade.upgradeMovementSpeed = Ui.Label(u, "Speed");
            upgrade.upgradeAttackRange = Ui.Label(u, "Range");
            upgrade.upgradeDamage = Ui.Label(u, "Damage");

            upgrade.upgradeButtonContainer = Ui.Button(t, "Upgrade", upgrade, "UpgradeClicked").gameObject;
            upgrade.upgradeButtonLabel = Ui.Label(upgrade.upgradeButtonContainer.transform, "Label", "UPGRADE");
            Ui.Button(t, "Back", upgrade, "BackClicked");
        }

        static void BuildInfoUpgrade(GUIManager gm, Transform root)
        {
            GameObject panel = Ui.Panel(root, "CardInfoUpgrade");
            gm.cardInfoUpgradePanel = panel;
            CardInfoUpgrade result = panel.AddComponent<CardInfoUpgrade>();
            Transform t = panel.transform;
            Fill(t, out result.imageSprite, out result.unitName, out result.levelLabel, out result.cardStars);
            result.cardTypeSprite = Ui.Sprite(t, "Type");
            result.descriptionLabel = Ui.Label(t, "Description");
            result.xpLabel = Ui.Label(t, "XP");
            result.xpBarSprite = Ui.Sprite(t, "XPBar", "xp_bar");
            result.statsHeaderLabel = Ui.Label(t, "StatsHeader", "STATS");
            result.cardHealthNoASprite = Ui.Sprite(t, "HealthIcon");
            result.health = Ui.Label(t, "Health");
            result.cardMoveDurationSprite = Ui.Sprite(t, "SpeedIcon");
            result.movementSpeed = Ui.Label(t, "Speed");
            result.attackRange = Ui.Label(t, "Range");
            result.damage = Ui.Label(t, "Damage");
            result.deployCost = Ui.Label(t, "DeployCost");
            result.upgradeContainer = Ui.Go("UpgradeStats", t);
            result.levelUPLabel = Ui.Label(result.upgradeContainer.transform, "LevelUp");
            result.upgradeHealth = Ui.Label(result.upgradeContainer.transform, "Health");
            result.upgradeMovementSpeed = Ui.Label(result.upgradeContainer.transform, "Speed");
            result.upgradeAttackRange = Ui.Label(result.upgradeContainer.transform, "Range");
            result.upgradeDamage = Ui.Label(result.upgradeContainer.transform, "Damage");
            result.upgradeContainer.SetActive(false);
            result.continueButtonContainer = Ui.Button(t, "Continue", result, "ContinueClicked").gameObject;
            Ui.Label(result.continueButtonContainer.transform, "Label", "CONTINUE");
            Ui.Label(Ui.Button(t, "Upgrade", result, "UpgradeClick").transform, "Label", "UPGRADE");
            Ui.Button(t, "Back", result, "BackClicked");
        }
    }
}
