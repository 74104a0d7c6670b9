/*
 * Holds the UI nodes of the idle game's main menu. The fields fall into the groups marked in the
 * code: main readouts, menus, one menu-button template, settings, opportunity offers and three
 * popups. Every field is created with its own new node, so none starts out null and no two fields
 * share a node. Several selectors are typed by enums from IdleTemplateGameManager and
 * MetaDataStorageIdleBoostOpportunity, so the values those selectors take follow the members of
 * those enums. The three sprite lookups at the end ignore their argument and return null.
 */
using System;
using DallaVo.Ui;
using UnityEngine;

namespace Template
{
    /// <summary>
    /// The data of the idle game's main menu: currency, level, menus and their button templates,
    /// settings, opportunity offers and the level-up, offline-reward and reward popups.
    /// </summary>
    public class UiDataPanelIdleMainMenu : UiDataStorage
    {
        /// <summary>
        /// A popup that pays a reward: collect it, or multiply it with an advert.
        /// </summary>
        [Serializable]
        public class Popup
        {
            /// <summary>
            /// Every Popup builds its own nodes, so levelUp, offlineReward and reward below never
            /// share a button, text or effect.
            /// </summary>
            public UiDataStorageNodeButton collectButton = new UiDataStorageNodeButton();

            public UiDataStorageNodeButton multiplierButton = new UiDataStorageNodeButton();

            /// <summary>
            /// A number-text node, so the amount is held as a number rather than as a ready-made
            /// string.
            /// </summary>
            public UiDataStorageNodeNumberText rewardText = new UiDataStorageNodeNumberText();

            public UiDataStorageNodeParticlePrefab collectEffect = new UiDataStorageNodeParticlePrefab();

            /// <summary>Seconds the collect effect plays before the popup closes.</summary>
            public UiDataStorageNodeFloatValue collectEffectDelay = new UiDataStorageNodeFloatValue();
        }

        // Main
        public UiDataStorageNodeNumberText currencyText = new UiDataStorageNodeNumberText();
        /// <summary>
        /// The prefix is its own string-override node, kept apart from the number held in
        /// currencyText.
        /// </summary>
        public UiDataStorageNodeStringOverride currencyPrefixString = new UiDataStorageNodeStringOverride();
        public UiDataStorageNodeNumberText productValueText = new UiDataStorageNodeNumberText();
        public UiDataStorageNodeNumberText levelText = new UiDataStorageNodeNumberText();
        /// <summary>
        /// levelUpProgress, levelUpSelector and levelUpButton make up the level-up area: a progress
        /// node, a true/false switch and the button.
        /// </summary>
        public UiDataStorageNodeProgress levelUpProgress = new UiDataStorageNodeProgress();
        public UiDataStorageNodeSelectorBoolean levelUpSelector = new UiDataStorageNodeSelectorBoolean();
        public UiDataStorageNodeButton levelUpButton = new UiDataStorageNodeButton();
        /// <summary>
        /// The level multiplier and the offline multiplier each have their own number text.
        /// </summary>
        public UiDataStorageNodeNumberText levelMultiplierText = new UiDataStorageNodeNumberText();
        public UiDataStorageNodeNumberText offlineMultiplierText = new UiDataStorageNodeNumberText();
        /// <summary>
        /// A plain true/false switch for the banner.
        /// </summary>
        public UiDataStorageNodeSelectorBoolean bannerSelector = new UiDataStorageNodeSelectorBoolean();

        // Menus
        public UiDataStorageNodeSelectorEnumeration<IdleTemplateGameManager.MenuState> menuStateSelector = new UiDataStorageNodeSelectorEnumeration<IdleTemplateGameManager.MenuState>();
        /// <summary>
        /// This selector is a bitmask enumeration over MenuLayout, while menuStateSelector above is
        /// a plain enumeration over MenuState.
        /// </summary>
        public UiDataStorageNodeSelectorBitmaskEnumeration<IdleTemplateGameManager.MenuLayout> topRightSelector = new UiDataStorageNodeSelectorBitmaskEnumeration<IdleTemplateGameManager.MenuLayout>();
        /// <summary>
        /// Only the first upgrade menu has an active switch; the second has just its button.
        /// </summary>
        public UiDataStorageNodeSelectorBoolean upgradeMenu1ActiveSelector = new UiDataStorageNodeSelectorBoolean();
        public UiDataStorageNodeButton upgradeMenu1Button = new UiDataStorageNodeButton();
        public UiDataStorageNodeButton upgradeMenu2Button = new UiDataStorageNodeButton();
        public UiDataStorageNodeButton ornamentsMenuButton = new UiDataStorageNodeButton();
        public UiDataStorageNodeButton worldsMenuButton = new UiDataStorageNodeButton();
        public UiDataStorageNodeButton settingsButton = new UiDataStorageNodeButton();
        public UiDataStorageNodeButton closeMenuButton = new UiDataStorageNodeButton();
        /// <summary>
        /// One list per menu: the bottom menu, the two side menus, ornaments and worlds.
        /// </summary>
        public UiDataStorageNodeList bottomMenuList = new UiDataStorageNodeList();
        public UiDataStorageNodeList sideMenu1List = new UiDataStorageNodeList();
        public UiDataStorageNodeList sideMenu2List = new UiDataStorageNodeList();
        public UiDataStorageNodeList ornamentMenuList = new UiDataStorageNodeList();
        public UiDataStorageNodeList worldMenuList = new UiDataStorageNodeList();
        /// <summary>Seconds the ornament effect plays before the menu closes and the ornament is bought.</summary>
        public UiDataStorageNodeFloatValue ornamentUpgradeEffectDelay = new UiDataStorageNodeFloatValue();

        // Menu button template
        public UiDataStorageNodeButton menuButton = new UiDataStorageNodeButton();
        /// <summary>
        /// These menuButton-prefixed nodes describe a single button, as the template heading says,
        /// rather than one set of nodes per list entry.
        /// </summary>
        public UiDataStorageNodeImage menuButtonIcon = new UiDataStorageNodeImage();
        public UiDataStorageNodeText menuButtonTitle = new UiDataStorageNodeText();
        public UiDataStorageNodeText menuButtonSubtitle = new UiDataStorageNodeText();
        public UiDataStorageNodeNumberText menuButtonLevel = new UiDataStorageNodeNumberText();
        public UiDataStorageNodeNumberText menuButtonCost = new UiDataStorageNodeNumberText();
        /// <summary>
        /// Typed by UiDataStorageNodeSelectorIdleUnlock, whose State has only Locked and Unlocked;
        /// the unlock level text sits beside it.
        /// </summary>
        public UiDataStorageNodeSelectorIdleUnlock menuButtonSelector = new UiDataStorageNodeSelectorIdleUnlock();
        public UiDataStorageNodeNumberText menuButtonUnlockLevel = new UiDataStorageNodeNumberText();
        public UiDataStorageNodeEnable menuButtonEnable = new UiDataStorageNodeEnable();
        /// <summary>
        /// Each template button carries its own press effect, apart from the popups' collect
        /// effects.
        /// </summary>
        public UiDataStorageNodeParticlePrefab menuButtonPressEffect = new UiDataStorageNodeParticlePrefab();

        // Settings
        public UiDataStorageNodeSelectorBitmaskEnumeration<IdleTemplateGameManager.SettingsLayout> settingSelector = new UiDataStorageNodeSelectorBitmaskEnumeration<IdleTemplateGameManager.SettingsLayout>();
        /// <summary>
        /// Sound and haptics each pair a button with a true/false selector; privacy has a button
        /// only.
        /// </summary>
        public UiDataStorageNodeButton soundButton = new UiDataStorageNodeButton();
        public UiDataStorageNodeSelectorBoolean soundEnabledSelector = new UiDataStorageNodeSelectorBoolean();
        public UiDataStorageNodeButton hapticButton = new UiDataStorageNodeButton();
        public UiDataStorageNodeSelectorBoolean hapticEnabledSelector = new UiDataStorageNodeSelectorBoolean();
        public UiDataStorageNodeButton privacyButton = new UiDataStorageNodeButton();

        // Opportunities
        public UiDataStorageNodeButton multiplierAdvertButton = new UiDataStorageNodeButton();
        /// <summary>
        /// The multiplier offer has two resizable layout elements: one for the advert part and one
        /// for the timer part.
        /// </summary>
        public UiDataStorageNodeResizableLayoutElement multiplierAdvertLayoutElement = new UiDataStorageNodeResizableLayoutElement();
        public UiDataStorageNodeNumberText multiplierAdvertRewardText = new UiDataStorageNodeNumberText();
        /// <summary>
        /// The offer has a duration node for its length, while the running multiplier has a timer
        /// node.
        /// </summary>
        public UiDataStorageNodeDuration multiplierAdvertDuration = new UiDataStorageNodeDuration();
        public UiDataStorageNodeResizableLayoutElement multiplierTimerLayoutElement = new UiDataStorageNodeResizableLayoutElement();
        public UiDataStorageNodeTimer multiplierTimer = new UiDataStorageNodeTimer();
        public UiDataStorageNodeNumberText multiplierAdvertTimerRewardText = new UiDataStorageNodeNumberText();
        public UiDataStorageNodeButton boostAdvertButton = new UiDataStorageNodeButton();
        public UiDataStorageNodeResizableLayoutElement boostAdvertLayoutElement = new UiDataStorageNodeResizableLayoutElement();
        /// <summary>
        /// Keyed by MetaDataStorageIdleBoostOpportunity.Type, so it has one value each for Speed,
        /// XP and Income.
        /// </summary>
        public UiDataStorageNodeSelectorEnumeration<MetaDataStorageIdleBoostOpportunity.Type> boostAdvertSelector = new UiDataStorageNodeSelectorEnumeration<MetaDataStorageIdleBoostOpportunity.Type>();
        public UiDataStorageNodeNumberText boostMultiplierText = new UiDataStorageNodeNumberText();
        public UiDataStorageNodeProgress boostProgress = new UiDataStorageNodeProgress();
        /// <summary>
        /// Of the three boost types, only XP and money have an animation node here; there is none
        /// for speed.
        /// </summary>
        public UiDataStorageNodeAnimate xpBoostAnimation = new UiDataStorageNodeAnimate();
        public UiDataStorageNodeAnimate moneyBoostAnimation = new UiDataStorageNodeAnimate();
        public UiDataStorageNodeButton bounceAdvertButton = new UiDataStorageNodeButton();
        /// <summary>
        /// The bounce advert pairs a button with a true/false selector, like the settings toggles.
        /// </summary>
        public UiDataStorageNodeSelectorBoolean bounceAdvertSelector = new UiDataStorageNodeSelectorBoolean();

        // Popups
        public Popup levelUp = new Popup();
        /// <summary>
        /// offlineReward and reward are separate instances of the same Popup class as levelUp, each
        /// with its own collect delay.
        /// </summary>
        public Popup offlineReward = new Popup();
        public Popup reward = new Popup();

        /// <summary>
        /// The icon of an upgrade: none, so its button keeps the blank placeholder.
        /// </summary>
        public UiDataStorageNodeSpriteValue GetUpgradeSprite(IdleUpgrade upgrade) => null;

        /// <summary>
        /// The icon of an ornament: none, so its button keeps the blank placeholder.
        /// </summary>
        public UiDataStorageNodeSpriteValue GetOrnamentSprite(string id) => null;

        /// <summary>
        /// The icon of a world: none, so its button keeps the blank placeholder.
        /// </summary>
        public UiDataStorageNodeSpriteValue GetWorldSprite(int world) => null;
    }
}
