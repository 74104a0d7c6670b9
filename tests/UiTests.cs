using System;
using DallaVo.AssetManagement;
using DallaVo.Execution;
using DallaVo.Ui;
using UnityEngine;
using Xunit;
using ButtonId = UiDataStorageNodeSelectorNavigationBarBitmask.ButtonId;

public class UiTests : SceneTest
{
    private class ListData : UiDataStorage
    {
        public UiDataStorageNodeList list = new UiDataStorageNodeList();

        public UiDataStorageNodeButton button = new UiDataStorageNodeButton();
    }

    private class ListPanel : UiManager.Panel
    {
        public readonly ListData Data;

        protected ListPanel(SceneManager.IScene scene, UiDataStorage data) : base(scene, data)
        {
            Data = GetPanelData<ListData>();
        }

        public void Delay(float delay, Action action)
        {
            DelayedActionBlocked(delay, action);
        }
    }

    private static ListPanel LoadPanel()
    {
        var manager = new GameObject("UiManager").AddComponent<UiManager>();
        Engine.Scenes["ui_list"] = () => new GameObject("Data").AddComponent<ListData>();
        ListPanel panel = null;
        manager.Load("ui_list", new DefaultAsynchronousOperation<ListPanel>(loaded => panel = loaded), AssetManager.CreateHandle());
        return panel;
    }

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
        Assert.Same(first, scene.Slot.GetChild(0).gameObject);

        scene.Command(new[] { "prefab", "b" });
        Engine.Frame();
        Assert.True(first == null);
        Assert.Equal(1, scene.Slot.childCount);
        Assert.Equal("b(Clone)", scene.Slot.GetChild(0).name);

        scene.Command(new[] { "prefab", "none" });
        Assert.Equal(0, scene.Slot.childCount);
    }

    [Fact]
    public void LayoutPopulatorResizesItsElementOverTheManagersDeltaTime()
    {
        var scene = new UiScene();
        scene.Build();
        Engine.Run(0.1f);
        Assert.Equal(0, scene.Offer.preferredHeight);

        // 120 high over 0.5 s: 0.2 s brings it to 48.
        scene.Command(new[] { "expand" });
        Engine.Run(0.2f);
        Assert.Equal(48, scene.Offer.preferredHeight, 1);
        Engine.Run(0.5f);
        Assert.Equal(120, scene.Offer.preferredHeight, 1);

        scene.Command(new[] { "contract" });
        Engine.Run(0.1f);
        Assert.Equal(96, scene.Offer.preferredHeight, 1);
        Engine.Run(0.5f);
        Assert.Equal(0, scene.Offer.preferredHeight, 1);

        // Disabled, the populator no longer follows the data.
        scene.Offer.GetComponent<UiResizableLayoutElementPopulator>().enabled = false;
        scene.Command(new[] { "expand" });
        Engine.Run(0.5f);
        Assert.Equal(0, scene.Offer.preferredHeight, 1);
    }

    [Fact]
    public void BitmaskSelectorKeepsEachFlagSet()
    {
        var selector = new UiDataStorageNodeSelectorNavigationBarBitmask();
        selector.SetState(ButtonId.NoAds);
        selector.SetState(ButtonId.Rate);
        selector.SetState(ButtonId.NoAds);

        Assert.Equal(ButtonId.NoAds | ButtonId.Rate, selector.CurrentState);
    }

    [Fact]
    public void CellFindNodeGivesTheCellsOwnNode()
    {
        var panel = LoadPanel();
        var template = panel.Data.button;
        var first = panel.Manager.CloneListElement<UiDataStorageNodeCell>(panel, panel.Data.list, "first", false);
        var second = panel.Manager.CloneListElement<UiDataStorageNodeCell>(panel, panel.Data.list, "second", false);

        var button = first.FindNode(template);
        Assert.NotSame(template, button);
        Assert.Same(button, first.FindNode(template));
        Assert.NotSame(button, second.FindNode(template));
        Assert.Same(panel.Manager, button.Manager);

        button.pressEnabled.Value = false;
        Assert.True(template.pressEnabled.Value);
    }

    [Fact]
    public void DelayedActionBlocksPressesUntilItRuns()
    {
        var panel = LoadPanel();
        var presses = 0;
        var done = false;
        panel.Data.button.pressedAction += () => presses++;
        panel.Delay(0.5f, () => done = true);

        Engine.Run(0.3f);
        panel.Data.button.Press();
        Assert.False(done);
        Assert.Equal(0, presses);

        Engine.Run(0.3f);
        panel.Data.button.Press();
        Assert.True(done);
        Assert.Equal(1, presses);
    }
}
