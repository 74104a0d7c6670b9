/*
 * Builds a small UI scene and sends it text commands to check the prefab populator and the
 * animated height of the layout populator. A separate test checks the bitmask navigation selector
 * on its own. Engine.Frame and Engine.Run advance frames or time so replacements and animations
 * take effect before each assert.
 */
using DallaVo.Ui;
using UnityEngine;
using Xunit;
using ButtonId = UiDataStorageNodeSelectorNavigationBarBitmask.ButtonId;

public class UiTests : SceneTest
{
    [Fact]
    public void PrefabPopulatorReplacesItsCopyOnlyForAnotherPrefab()
    {
        var scene = new UiScene();
        scene.Build();
        Assert.Equal(0, scene.Slot.childCount);

        scene.Command(new[] { "prefab", "a" });
        var first = scene.Slot.GetChild(0).gameObject;
        Assert.Equal("a(Clone)", first.name);
        Assert.Equal("star", first.transform.GetChild(0).name);

        scene.Command(new[] { "prefab", "a" });
        Engine.Frame();
        // Asking again for the same prefab keeps the existing instance instead of cloning anew.
        Assert.Same(first, scene.Slot.GetChild(0).gameObject);

        scene.Command(new[] { "prefab", "b" });
        Engine.Frame();
        // A destroyed Unity object compares equal to null through Unity's overloaded ==, so this
        // confirms the old copy was destroyed.
        Assert.True(first == null);
        Assert.Equal(1, scene.Slot.childCount);
        Assert.Equal("b(Clone)", scene.Slot.GetChild(0).name);

        scene.Command(new[] { "prefab", "none" });
        Assert.Equal(0, scene.Slot.childCount);
    }

    [Fact]
    public void LayoutPopulatorExpandsAndContractsItsElement()
    {
        var scene = new UiScene();
        scene.Build();
        Engine.Run(0.1f);
        Assert.Equal(0, scene.Offer.preferredHeight);

        // 120 high over 0.5 s: 0.2 s brings it to 48.
        scene.Command(new[] { "expand" });
        Engine.Run(0.2f);
        // The last argument is the precision in decimal places.
        Assert.Equal(48, scene.Offer.preferredHeight, 1);
        Engine.Run(0.5f);
        Assert.Equal(120, scene.Offer.preferredHeight, 1);

        scene.Command(new[] { "contract" });
        Engine.Run(0.1f);
        // The contraction is linear: 0.1 s of 0.5 s removes 24 of the 120, leaving 96.
        Assert.Equal(96, scene.Offer.preferredHeight, 1);
        Engine.Run(0.5f);
        Assert.Equal(0, scene.Offer.preferredHeight, 1);
    }

    [Fact]
    public void BitmaskSelectorKeepsEachFlagSet()
    {
        var selector = new UiDataStorageNodeSelectorNavigationBarBitmask();
        selector.SetState(ButtonId.NoAds);
        selector.SetState(ButtonId.Rate);
        // Setting NoAds again leaves Rate set, so each state is added to the existing flags rather
        // than replacing them.
        selector.SetState(ButtonId.NoAds);

        Assert.Equal(ButtonId.NoAds | ButtonId.Rate, selector.CurrentState);
    }
}
