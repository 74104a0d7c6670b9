/*
 * Drives the idle scene through simulated seconds to check the timed boost offers, the
 * advert-backed multiplier and offline earnings, reading the results from the panel, the game's
 * currency and the opportunity manager. Each test calls Start, advances the clock with Engine.Run
 * and presses panel buttons by name. The restart test resets the engine and starts again, then
 * expects the multiplier and its end time to carry over.
 */
using Template;
using UnityEngine;
using Xunit;
using BoostType = Template.MetaDataStorageIdleBoostOpportunity.Type;
using MenuState = Template.IdleTemplateGameManager.MenuState;

public class OpportunityTests : IdleSceneTest
{
    private IdleTemplateOpportunityManager Opportunities => scene.GameManager.OpportunityManager;

    [Fact]
    public void AnIncomeBoostTakenWithTheAdvertMultipliesIncomeUntilItEnds()
    {
        Start();
        // Boosts come in turn, each offered for 15 s after 10 s: Speed at 10, XP at 35, Income at 60.
        Engine.Run(60.5f);
        Assert.True(Panel.boostAdvertLayoutElement.expanded.Value);
        Assert.Equal(BoostType.Income, Panel.boostAdvertSelector.CurrentState);
        Assert.Equal("3", Panel.boostMultiplierText.Text);

        Press("boostAdvertButton");
        Assert.Contains("advert: RewardedVideo Opportunity", Engine.Log);
        Assert.False(Panel.boostAdvertLayoutElement.expanded.Value);
        var currency = Game.Currency;
        Engine.Run(10);
        // The base rate is 1 per second, as the end of the test shows, so 10 s at x3 earns 30.
        Assert.Equal(currency + 30, Game.Currency);
        // The bar reads about a third after 10 s. By 35 s the boost has ended and the multiplier
        // is back to 1.
        Assert.InRange(Panel.boostProgress.Progress, 0.3f, 0.37f);

        Engine.Run(25);
        Assert.Equal(1, Opportunities.ProductMultiplier);
        currency = Game.Currency;
        Engine.Run(10);
        Assert.Equal(currency + 10, Game.Currency);
    }

    [Fact]
    public void AnOfferNotTakenIsRevokedAndTheNextComesInItsTurn()
    {
        Start();
        // The extra half second lands just after the Speed offer opens at 10 s.
        Engine.Run(10.5f);
        Assert.True(Panel.boostAdvertLayoutElement.expanded.Value);
        Assert.Equal(BoostType.Speed, Panel.boostAdvertSelector.CurrentState);

        // This reaches 25.5 s, past the 15 s window, so the offer is withdrawn and accepting it
        // shows no advert.
        Engine.Run(15);
        Assert.False(Panel.boostAdvertLayoutElement.expanded.Value);
        Assert.False(Opportunities.AcceptBoost());
        Assert.DoesNotContain("advert: RewardedVideo Opportunity", Engine.Log);

        // This reaches 35.5 s, when the XP offer opens.
        Engine.Run(10);
        Assert.True(Panel.boostAdvertLayoutElement.expanded.Value);
        Assert.Equal(BoostType.XP, Panel.boostAdvertSelector.CurrentState);
    }

    [Fact]
    public void OfflineTimeHalfCoveredByAMultiplierEarnsTheBlendedAmount()
    {
        // The game was left 120 s ago with a x2 multiplier that ran out 60 s ago: 120 s at x1.5.
        var now = BaseTemplateGameManager.EpochSeconds;
        PlayerPrefs.SetInt("IdleGameManager_OfflineTime", now - 120);
        PlayerPrefs.SetInt("IdleOpportunityManager_MultiplierEndTime", now - 60);
        Start();

        Assert.Equal(MenuState.OfflineRewards1, Panel.menuStateSelector.CurrentState);
        // 60 s at x2 plus 60 s at x1 gives 180. The upper bound leaves slack for clock seconds
        // passing during Start.
        Assert.InRange(Game.DeferredCurrency, 180, 182);
        // The saved end time is already past, so the multiplier is not restored and its timer
        // stays hidden.
        Assert.False(Opportunities.MultiplierAccepted);
        Assert.False(Panel.multiplierTimerLayoutElement.expanded.Value);
    }

    [Fact]
    public void ARunningMultiplierIsStillRunningAfterARestart()
    {
        Start();
        Engine.Run(20.5f);
        Press("multiplierAdvertButton");
        var endTime = Opportunities.MultiplierEndTime;
        // The range allows for whole-second epoch rounding on a 60 s multiplier.
        Assert.InRange(endTime - BaseTemplateGameManager.EpochSeconds, 59, 60);

        // The PlayerPrefs path is set only in the constructor, so the restarted scene reads the
        // same stored values.
        Engine.Reset();
        Start();

        Assert.True(Opportunities.MultiplierAccepted);
        Assert.Equal(2, Opportunities.ProductMultiplier);
        Assert.True(Panel.multiplierTimerLayoutElement.expanded.Value);
        Assert.Equal(endTime, Panel.multiplierTimer.EndTime);
        Assert.Equal("2", Panel.multiplierAdvertTimerRewardText.Text);
    }
}
