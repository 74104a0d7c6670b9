/*
 * Runs the idle game through the IdleSceneTest helpers. Start seeds PlayerPrefs and builds the
 * scene, Press clicks a named button through the scene's command, and Engine.Run advances
 * production time. Results are read from the game manager, the panel's menu cells and nodes,
 * PlayerPrefs and Engine.Log. Being away is simulated by rewriting the saved pause stamp between
 * pause and resume. Guards in non-public purchase methods are reached through reflection.
 */
using System;
using System.Reflection;
using DallaVo;
using DallaVo.Ui;
using Game;
using Template;
using UnityEngine;
using Xunit;
using MenuState = Template.IdleTemplateGameManager.MenuState;

public class IdleTests : IdleSceneTest
{
    /// <summary>
    /// List.Find gives null when no cell has that id, and the FindNode call that follows would then
    /// throw NullReferenceException.
    /// </summary>
    private UiDataStorageNodeCell Cell(UiDataStorageNodeList list, string id) => list.cells.Find(cell => cell.id == id);

    /// <summary>
    /// Stamps the pause as that many seconds ago, then resumes.
    /// </summary>
    private void AwayFor(int seconds)
    {
        scene.Command(new[] { "pause" });
        // Written after pause and before resume, so this value replaces what pause stored and is
        // what resume reads. EpochSeconds has whole-second precision, so the elapsed time can be
        // up to a second longer; the tests allow 30 to 31.
        PlayerPrefs.SetInt("IdleGameManager_OfflineTime", BaseTemplateGameManager.EpochSeconds - seconds);
        scene.Command(new[] { "resume" });
    }

    private static void Invoke(object target, string method, params object[] arguments)
    {
        try
        {
            // GetMethod finds a non-public instance method by name. A missing name gives null and
            // a NullReferenceException; an overloaded name throws AmbiguousMatchException.
            typeof(IdleTemplateGameManager).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, arguments);
        }
        catch (TargetInvocationException exception)
        {
            // Rethrowing the inner exception lets Assert.Throws see the method's own
            // InvalidOperationException rather than reflection's wrapper.
            throw exception.InnerException;
        }
    }

    [Fact]
    public void StartUpAcquiresTheManagersLoadsTheMenuAndSettlesDeferredCurrency()
    {
        // The saved deferred 30 is settled during start-up: Currency becomes 30 and
        // DeferredCurrency 0.
        Start("IdleGameManager_DeferredCurrency", "30");

        Assert.Equal(4, Panel.bottomMenuList.cells.Count);
        Assert.Equal(2, Panel.worldMenuList.cells.Count);
        Assert.Equal(30, Game.Currency);
        Assert.Equal(0, Game.DeferredCurrency);
        Assert.Equal("30", Panel.currencyText.Text);
        // World 0 shows "$", unlike world 1's "€".
        Assert.Equal("$", Panel.currencyPrefixString.text.Value);
    }

    [Fact]
    public void ProductionPaysCurrencyAndXpEachCycle()
    {
        Start();
        // 5.5 s hold five completed cycles, each paying 1 currency and 1 XP.
        Engine.Run(5.5f);

        Assert.Equal(5, Game.Currency);
        Assert.Equal(5, Game.Xp);
        // 5 XP out of the 20 needed for the first level is 0.25.
        Assert.Equal(0.25f, Panel.levelUpProgress.Progress, 3);
    }

    [Fact]
    public void UpgradesAreBoughtFromTheBottomAndSideMenus()
    {
        Start("IdleGameManager_Currency", "100");
        var product = Cell(Panel.bottomMenuList, "Product");

        Press("Product");
        // Product's first level costs 10 (100 to 90). The next level costs 40.
        Assert.Equal(90, Game.Currency);
        Assert.Equal(2, Game.ProductValue);
        Assert.Equal("2", product.FindNode(Panel.menuButtonLevel).Text);
        Assert.Equal("40", product.FindNode(Panel.menuButtonCost).Text);
        Assert.Equal("30", Cell(Panel.bottomMenuList, "InputRate").FindNode(Panel.menuButtonCost).Text);

        Press("upgradeMenu1Button");
        Press("ProcessingCapacity1");
        // ProcessingCapacity1 from the side menu costs 20 (90 to 70) and raises Volume to 2.
        Assert.Equal(70, Game.Currency);
        Assert.Equal(1, Game.ProcessingCapacity1Level);
        Assert.Equal(2, Game.Volume);
        Assert.Equal("2", Cell(Panel.sideMenu1List, "ProcessingCapacity1").FindNode(Panel.menuButtonLevel).Text);
    }

    [Fact]
    public void LevelUpIsCollectedPlainlyAndWithTheAdvert()
    {
        // XP 20 is exactly enough for level 1; a later test shows 19 is not.
        Start("IdleGameManager_XP", 20);
        Press("levelUpButton");
        Assert.Equal(MenuState.LevelUp1, Panel.menuStateSelector.CurrentState);
        Press("levelUp.collect");
        Assert.Equal(1, Game.Level);
        // The plain collect of the first level pays 25 and unlocks world 1.
        Assert.Equal(25, Game.Currency);
        Assert.Equal(MenuState.None, Panel.menuStateSelector.CurrentState);
        Assert.Equal(UiDataStorageNodeSelectorIdleUnlock.State.Unlocked, Cell(Panel.worldMenuList, "1").FindNode(Panel.menuButtonSelector).CurrentState);

        // The second level pays levelUpValueTime (20) seconds of income, three times with the advert.
        Game.Xp = 49;
        Engine.Run(1);
        var currency = Game.Currency;
        Press("levelUpButton");
        Press("levelUp.multiplier");
        Assert.Equal(MenuState.LevelUp2, Panel.menuStateSelector.CurrentState);
        // At the rate of one per second seen above, 20 s pay 20, tripled with the advert to 60.
        Assert.Equal("60", Panel.levelUp.rewardText.Text);
        Press("levelUp.collect");
        Assert.Equal(2, Game.Level);
        Assert.Equal(currency + 60, Game.Currency);
        Assert.Equal(0, Game.DeferredCurrency);
    }

    [Fact]
    public void AChosenWorldHasItsOwnCurrencyAndUpgrades()
    {
        // Prefs are given in key, value pairs. An int value is stored with SetInt and a string
        // with SetString, so currency is saved as text.
        Start("IdleGameManager_Level", 1, "IdleGameManager_Product", 2, "IdleGameManager_Currency", "7");
        Press("worldsMenuButton");
        Press("1");

        Assert.Equal(1, Game.World);
        Assert.Equal(MenuState.None, Panel.menuStateSelector.CurrentState);
        Assert.Equal("€", Panel.currencyPrefixString.text.Value);
        // World 1 starts from its default of 50 currency and Product level 1, regardless of world
        // 0's 7 and 2.
        Assert.Equal(50, Game.Currency);
        Assert.Equal(1, Game.ProductValue);
        Assert.Equal("1", Cell(Panel.bottomMenuList, "Product").FindNode(Panel.menuButtonLevel).Text);
        // The button for the world already chosen cannot be pressed.
        Assert.False(Cell(Panel.worldMenuList, "1").FindNode(Panel.menuButton).pressEnabled.Value);

        // Back in world 0 its own currency is there, and world 1's is saved under its own key.
        Engine.Run(2.5f);
        Press("worldsMenuButton");
        Press("0");
        Assert.Equal(0, Game.World);
        Assert.Equal(7, Game.Currency);
        Assert.Equal("52", PlayerPrefs.GetString("IdleGameManager_Currency_1"));
    }

    [Fact]
    public void AnOrnamentIsBoughtOnceTheMenuCloses()
    {
        Start("IdleGameManager_Currency", "100");
        Press("ornamentsMenuButton");
        // Before buying, the lantern is disabled and the statue locked; neither is touched.
        Assert.False(Cell(Panel.ornamentMenuList, "lantern").FindNode(Panel.menuButtonEnable).enabledSelf.Value);
        Assert.Equal(UiDataStorageNodeSelectorIdleUnlock.State.Locked, Cell(Panel.ornamentMenuList, "statue").FindNode(Panel.menuButtonSelector).CurrentState);
        Press("fountain");

        Assert.Equal(MenuState.None, Panel.menuStateSelector.CurrentState);
        Assert.Equal(1, Game.GetOrnamentLevel("fountain", 0));
        // The fountain costs 15 (100 to 85), and its next level costs 40.
        Assert.Equal(85, Game.Currency);
        Assert.Equal("40", Cell(Panel.ornamentMenuList, "fountain").FindNode(Panel.menuButtonCost).Text);
    }

    [Fact]
    public void OfflineEarningsArePaidThroughThePopupPlainlyOrDoubledByTheAdvert()
    {
        Start();
        AwayFor(30);
        Assert.Equal(MenuState.OfflineRewards1, Panel.menuStateSelector.CurrentState);
        var reward = Game.DeferredCurrency;
        // Offline earnings are held as deferred currency and are not paid until collected.
        Assert.InRange(reward, 30, 31);
        Assert.Equal(0, Game.Currency);

        Press("offlineReward.multiplier");
        Assert.Equal(MenuState.OfflineRewards2, Panel.menuStateSelector.CurrentState);
        Press("offlineReward.collect");

        // Doubling with the advert pays twice the deferred amount.
        Assert.Equal(2 * reward, Game.Currency, 3);
        Assert.Equal(0, Game.DeferredCurrency);
        Assert.Equal(MenuState.None, Panel.menuStateSelector.CurrentState);

        // Away again, the plain collect pays the reward shown.
        var currency = Game.Currency;
        AwayFor(30);
        // The popup's value is read before collecting, and the plain collect must pay exactly
        // that.
        var shown = Panel.offlineReward.rewardText.RawCurrentValue;
        Assert.InRange(shown, 30, 31);
        Press("offlineReward.collect");
        Assert.Equal(currency + shown, Game.Currency, 3);
        Assert.Equal(MenuState.None, Panel.menuStateSelector.CurrentState);
    }

    [Fact]
    public void SettingsAreSavedAndPrivacyOpensTheWebView()
    {
        Start();
        Press("soundButton");
        Press("hapticButton");
        Press("privacyButton");
        Assert.Contains(Engine.Log, line => line.StartsWith("web view: Privacy Policy"));

        Engine.Reset();
        // Defaults are restored before the second start, so whatever it loads must come from the
        // saved prefs.
        AudioListener.volume = 1;
        HapticFeedback.enabled = true;
        Start();

        var volume = AudioListener.volume;
        var haptic = HapticFeedback.enabled;
        // The statics are restored before asserting, so a failing assertion cannot leave them
        // changed for other tests.
        AudioListener.volume = 1;
        HapticFeedback.enabled = true;
        Assert.False(Panel.soundEnabledSelector.CurrentBooleanState);
        Assert.False(Panel.hapticEnabledSelector.CurrentBooleanState);
        Assert.Equal(0, volume);
        Assert.False(haptic);
    }

    [Fact]
    public void DebugOptionAddsMoney()
    {
        Start();
        // The split gives five words, so the option path "Idle Template/Add Money" reaches the
        // command in pieces, followed by 100.
        Assert.True(scene.Command("debug Idle Template/Add Money 100".Split(' ')));

        Assert.Equal(100, Game.Currency);
    }

    [Fact]
    public void StandaloneStartStartsItsGameManager()
    {
        var standalone = new StandaloneScene();
        standalone.Build();
        Engine.Frame();

        Assert.IsType<StandaloneGameManager>(standalone.Initialiser.GameManager);
        // The log line names both the manager and the scene.
        Assert.Contains("StandaloneGameManager: scene StandaloneScene set up", Engine.Log);
    }

    [Fact]
    public void AStoredCurrencyThatDoesNotParseFallsBackToTheDefault()
    {
        Start("IdleGameManager_Level", 1, "IdleGameManager_Currency_1", "lots");
        Press("worldsMenuButton");
        Press("1");

        // "lots" does not parse, so world 1 falls back to its default of 50, and the pref is
        // rewritten as "50".
        Assert.Equal(50, Game.Currency);
        Assert.Equal("50", PlayerPrefs.GetString("IdleGameManager_Currency_1"));
    }

    [Fact]
    public void BuyingWithoutEnoughCurrencyThrowsAndChangesNothing()
    {
        Start("IdleGameManager_Currency", "12");

        // The arguments are the upgrade or ornament and world 0. With 12 currency both purchases
        // must throw and leave currency and levels unchanged.
        Assert.Throws<InvalidOperationException>(() => Invoke(Game, "Upgrade", IdleUpgrade.InputRate, 0));
        Assert.Throws<InvalidOperationException>(() => Invoke(Game, "UpgradeOrnament", "statue", 0));

        Assert.Equal(12, Game.Currency);
        Assert.Equal(0, Game.GetUpgradeLevel(IdleUpgrade.InputRate, 0));
        Assert.Equal(0, Game.GetOrnamentLevel("statue", 0));
    }

    [Fact]
    public void ALevelUpThatIsNotAvailableThrows()
    {
        // 19 XP is one short of the 20 needed, so the level up is not available.
        Start("IdleGameManager_XP", 19);
        Panel.levelUpButton.Press();

        Assert.Throws<InvalidOperationException>(() => Panel.levelUp.multiplierButton.Press());
        Assert.Equal(0, Game.Level);
        Assert.Equal(0, Game.Currency);
    }

    [Fact]
    public void ADeferredChangeReleasedTwicePaysOnceAndReleasesItsLink()
    {
        Start();
        var baseChange = new IdleTemplateGameManager.DeferredCurrencyChange(Game, 10);
        // The bonus is linked to the base change. Releasing the bonus pays 10 + 20 = 30 once, a
        // second release pays nothing, and the base change is left with an Amount of 0.
        var bonus = new IdleTemplateGameManager.DeferredCurrencyChange(baseChange, 20);

        bonus.Release();
        bonus.Release();

        Assert.Equal(30, Game.Currency);
        Assert.Equal(0, Game.DeferredCurrency);
        Assert.Equal(0, baseChange.Amount);
    }

    [Fact]
    public void OfflineTimeUnderTheMinimumIsPaidAtOnce()
    {
        Start();
        // Five seconds is below the minimum for the popup, so the five or six cycles earned are
        // paid straight into Currency.
        AwayFor(5);

        Assert.Equal(MenuState.None, Panel.menuStateSelector.CurrentState);
        Assert.InRange(Game.Currency, 5, 6);
        Assert.Equal(0, Game.DeferredCurrency);
    }

    [Fact]
    public void WithoutAdvertsTheLevelUpMultiplierCannotBePressed()
    {
        Start("IdleGameManager_XP", 20);
        // With adverts not served, pressing the multiplier leaves the LevelUp1 state, does not
        // level up and logs no "advert:" line.
        Services.AdvertNetwork.Serving = false;
        Press("levelUpButton");
        Press("levelUp.multiplier");

        Assert.Equal(MenuState.LevelUp1, Panel.menuStateSelector.CurrentState);
        Assert.Equal(0, Game.Level);
        Assert.DoesNotContain(Engine.Log, line => line.StartsWith("advert:"));
    }
}
