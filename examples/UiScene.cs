/*
 * Drives the UI framework on its own. UiSceneData holds a prefab node and a resizable layout node.
 * Build binds a prefab populator to the first on a Slot object and a resizable layout populator to
 * the second on an Offer object. Command writes the nodes' values, and Print reads what the
 * populators produced: the slot's children and the offer's preferred height.
 */
using System.Globalization;
using System.IO;
using DallaVo.Ui;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The example's own UI data: the node of a prefab slot and the node of an offer that expands.
/// </summary>
public class UiSceneData : UiDataStorage
{
    public UiDataStorageNodePrefab slot = new UiDataStorageNodePrefab();

    public UiDataStorageNodeResizableLayoutElement offer = new UiDataStorageNodeResizableLayoutElement();
}

/// <summary>
/// The UI framework alone: a prefab populator and a resizable layout element populator bound to
/// data nodes, which typed commands change.
/// </summary>
public class UiScene : IExampleScene
{
    public UiSceneData Data;

    /// <summary>
    /// Each prefab has one child, "star" or "coin", which Print shows after the child made in the
    /// slot.
    /// </summary>
    public GameObject PrefabA, PrefabB;

    public Transform Slot;

    public LayoutElement Offer;

    public void Build()
    {
        new GameObject("UiManager").AddComponent<UiManager>();
        Data = new GameObject("UiData").AddComponent<UiSceneData>();
        PrefabA = MakePrefab("a", "star");
        PrefabB = MakePrefab("b", "coin");

        // Populators are bound while their objects are inactive, so they set up when shown.
        var slot = new GameObject("Slot");
        slot.SetActive(false);
        slot.AddComponent<UiPrefabPopulator>().Register(Data.slot);
        slot.SetActive(true);
        Slot = slot.transform;

        var offer = new GameObject("Offer");
        offer.SetActive(false);
        Offer = offer.AddComponent<LayoutElement>();
        var element = offer.AddComponent<ResizableLayoutElement>();
        // The offer expands to a height of 120, taking 0.5 to get there.
        element.expandedHeight = 120;
        element.duration = 0.5f;
        var populator = offer.AddComponent<UiResizableLayoutElementPopulator>();
        // The populator's private layoutElement field is set by reflection to the element above.
        Program.Set(populator, "layoutElement", element);
        populator.Register(Data.offer);
        offer.SetActive(true);
    }

    public bool Command(string[] words)
    {
        switch (words[0])
        {
            case "prefab" when words.Length > 1:
                switch (words[1])
                {
                    case "a":
                        Data.slot.prefab.Value = PrefabA;
                        return true;
                    case "b":
                        Data.slot.prefab.Value = PrefabB;
                        return true;
                    case "none":
                        // "none" unsets the value instead of assigning null.
                        Data.slot.prefab.Unset();
                        return true;
                }
                // Any other word after "prefab" is unknown.
                return false;
            case "expand":
                Data.offer.expanded.Value = true;
                return true;
            case "contract":
                Data.offer.expanded.Value = false;
                return true;
        }
        return false;
    }

    public void Print(TextWriter output)
    {
        var shown = "empty";
        if (Slot.childCount > 0)
        {
            var child = Slot.GetChild(0);
            // Shows the first child's name, then " > " and that child's own first child when it
            // has one.
            shown = child.name + (child.childCount > 0 ? " > " + child.GetChild(0).name : "");
        }
        output.WriteLine("slot: " + shown + " (children: " + Slot.childCount + ")");
        // The height has one decimal in the invariant culture, so 120 prints as "120.0".
        output.WriteLine("offer: height " + Offer.preferredHeight.ToString("0.0", CultureInfo.InvariantCulture)
            + (Data.offer.expanded.Value ? " (data: expanded)" : " (data: contracted)"));
    }

    private static GameObject MakePrefab(string name, string part)
    {
        var prefab = Engine.Prefab(name);
        new GameObject(part).transform.SetParent(prefab.transform);
        return prefab;
    }
}
