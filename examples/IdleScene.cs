/*
 * Runs the idle template game. Build registers a builder for the "uiscene_idle" scene that makes
 * the main menu's data with short effect delays, then adds the initialiser and records the game
 * manager's boost events in a field. Command presses a button found by field name or menu cell id
 * and runs frames until the menu stops blocking; it can also pause, sleep or set a debug option.
 * Print reads the main menu data fresh each time and remembers its writer, which later messages
 * from Command and Press use. StandaloneScene only builds its initialiser and prints which game
 * manager it started.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DallaVo;
using DallaVo.DataManagement;
using DallaVo.Ui;
using Game;
using Template;
using UnityEngine;
using MenuState = Template.IdleTemplateGameManager.MenuState;

/// <summary>
/// The idle game: the first scene holds GameIdleTemplateInitialiser, and the UI scene
/// "uiscene_idle" holds the main menu's data. Commands press buttons, pause and resume the
/// application, stay away for real seconds and set debug options.
/// </summary>
public class IdleScene : IExampleScene
{
    public GameIdleTemplateInitialiser Initialiser;

    /// <summary>
    /// Reads through Initialiser, so it works only after Build.
    /// </summary>
    public IdleGameManager GameManager => Initialiser.GameManager;

    /// <summary>
    /// Searched for on every use; null while no main menu data object exists.
    /// </summary>
    public UiDataPanelIdleMainMenu Panel => UnityEngine.Object.FindObjectOfType<UiDataPanelIdleMainMenu>();

    /// <summary>
    /// The type of the running boost, or null when none runs; set only by the boost events hooked
    /// in Build.
    /// </summary>
    private MetaDataStorageIdleBoostOpportunity.Type? boost;

    /// <summary>Where the scene's messages go: the writer of the last Print.</summary>
    private TextWriter output = Console.Out;

    public void Build()
    {
        // The builder is registered before the initialiser is created.
        Engine.Scenes["uiscene_idle"] = () =>
        {
            var data = new GameObject("MainMenu").AddComponent<UiDataPanelIdleMainMenu>();
            // Inspector values: how long each effect plays, and a counter that shows its value at once.
            data.levelUp.collectEffectDelay.value.Value = 0.3f;
            data.offlineReward.collectEffectDelay.value.Value = 0.3f;
            data.reward.collectEffectDelay.value.Value = 0.3f;
            data.ornamentUpgradeEffectDelay.value.Value = 0.3f;
            data.currencyText.animateCountDataStorage.duration = 0;
        };
        Initialiser = new GameObject("IdleScene").AddComponent<GameIdleTemplateInitialiser>();
        GameManager.BoostHasStarted += type => boost = type;
        // An ended boost clears the field whatever its type.
        GameManager.BoostHasEnded += type => boost = null;
    }

    public bool Command(string[] words)
    {
        // Only InvalidOperationException is caught; it is printed and counted as handled, so the
        // screen is still printed after it.
        try
        {
            switch (words[0])
            {
                // The when guards send a wrong number of words past the switch, which then returns
                // false.
                case "press" when words.Length == 2:
                    return Press(words[1]);
                case "pause":
                    Engine.Pause(true);
                    return true;
                case "resume":
                    Engine.Pause(false);
                    return true;
                case "away" when words.Length == 2:
                    // Real time: "away 2.5" blocks the thread for 2500 ms and runs no frame.
                    Thread.Sleep((int)(double.Parse(words[1], CultureInfo.InvariantCulture) * 1000));
                    return true;
                case "debug" when words.Length > 2:
                    // The option path is every word between "debug" and the last word, which is
                    // the value: "debug a b on" sets path "a b" to "on".
                    var path = string.Join(" ", words, 1, words.Length - 2);
                    // A result of 0 means no option matched; the command still counts as handled.
                    if (DebugManager.SetOption(path, words[words.Length - 1]) == 0)
                    {
                        output.WriteLine("no debug option " + path);
                    }
                    return true;
            }
        }
        catch (InvalidOperationException exception)
        {
            output.WriteLine("error: " + exception.Message);
            return true;
        }
        return false;
    }

    public void Print(TextWriter output)
    {
        // Kept so that messages from Command and Press go to the writer of the last Print.
        this.output = output;
        var panel = Panel;
        var state = panel.menuStateSelector.CurrentState;
        // XP shows the level-up progress as a rounded percent, so 0.456 becomes 46%.
        output.WriteLine(panel.currencyPrefixString.text.Value + panel.currencyText.Text
            + "  (product " + panel.productValueText.Text + ")  level " + panel.levelText.Text
            + "  XP " + (int)Math.Round(panel.levelUpProgress.Progress * 100) + "%"
            + (panel.levelUpSelector.CurrentBooleanState ? "  [level up]" : "")
            + "  world " + GameManager.World);
        // Popup returns an empty string for states without a popup.
        output.WriteLine("menu: " + state + Popup(panel, state));
        PrintOpportunities(output, panel);
        foreach (var list in VisibleLists(panel))
        {
            PrintList(output, panel, list);
        }
        output.WriteLine("sound " + OnOff(panel.soundEnabledSelector.CurrentBooleanState)
            + ", haptic " + OnOff(panel.hapticEnabledSelector.CurrentBooleanState));
    }

    /// <summary>
    /// Presses a panel button, a popup's button or a visible menu cell, then runs a frame (an
    /// advert plays for one) and lets the effects that block the buttons play out.
    /// </summary>
    private bool Press(string name)
    {
        var panel = Panel;
        UiDataStorageNodeButton button = null;
        // A name with a dot names a popup field and its button: "levelUp.collect" takes levelUp's
        // collectButton, and ".multiplier" takes its multiplierButton.
        var dot = name.IndexOf('.');
        // A name with no dot, or with the dot first, is treated as a plain name.
        if (dot > 0)
        {
            var popup = typeof(UiDataPanelIdleMainMenu).GetField(name.Substring(0, dot))?.GetValue(panel) as UiDataPanelIdleMainMenu.Popup;
            var part = name.Substring(dot + 1);
            // Any other part, or a field that is not a Popup, leaves button null, so the whole
            // name is then tried as a cell id.
            button = part == "collect" ? popup?.collectButton : part == "multiplier" ? popup?.multiplierButton : null;
        }
        else if (name == nameof(panel.levelUpButton) && panel.levelUpSelector.CurrentBooleanState == false)
        {
            output.WriteLine("the level up button is hidden until XP is full");
            return true;
        }
        else
        {
            // Any public field of the panel by that name, as long as it holds a button.
            button = typeof(UiDataPanelIdleMainMenu).GetField(name)?.GetValue(panel) as UiDataStorageNodeButton;
        }
        if (button == null)
        {
            // Only cells that are on screen, in the lists the open menu shows; the first match by
            // id wins.
            var cell = VisibleLists(panel).SelectMany(list => list.cells).FirstOrDefault(item => item.id == name && Shown(panel, item));
            // A locked cell is reported instead of pressed, as its visual covers the button.
            if (cell != null && Locked(panel, cell))
            {
                output.WriteLine(name + " is locked");
                return true;
            }
            button = cell?.FindNode(panel.menuButton);
        }
        if (button == null)
        {
            output.WriteLine("no visible button " + name);
            return true;
        }
        // A disabled button is reported, and no frame runs.
        if (button.pressEnabled.Value == false)
        {
            output.WriteLine(name + " is not enabled");
            return true;
        }
        button.Press();
        var manager = panel.Manager;
        var frames = 0;
        // At least one frame runs, and frames go on while the manager reports Blocked, up to 500
        // in all: after the k-th frame the counter is k, and the loop stops when k reaches 500.
        do
        {
            Engine.Frame();
        }
        while (manager.Blocked && ++frames < 500);
        return true;
    }

    private static UiDataStorageNodeList[] VisibleLists(UiDataPanelIdleMainMenu panel)
    {
        // The bottom list is always visible; each upgrade, ornament or world menu adds its own
        // list, and every other state shows only the bottom list.
        switch (panel.menuStateSelector.CurrentState)
        {
            case MenuState.UpgradeMenu1:
                return new[] { panel.bottomMenuList, panel.sideMenu1List };
            case MenuState.UpgradeMenu2:
                return new[] { panel.bottomMenuList, panel.sideMenu2List };
            case MenuState.Ornaments:
                return new[] { panel.bottomMenuList, panel.ornamentMenuList };
            case MenuState.Worlds:
                return new[] { panel.bottomMenuList, panel.worldMenuList };
        }
        return new[] { panel.bottomMenuList };
    }

    /// <summary>
    /// Whether a cell of a list that the open menu shows is on screen: its enable node is not off.
    /// </summary>
    private static bool Shown(UiDataPanelIdleMainMenu panel, UiDataStorageNodeCell cell)
    {
        // An enable value that was never assigned counts as shown.
        var enable = cell.FindNode(panel.menuButtonEnable).enabledSelf;
        return enable.Assigned == false || enable.Value;
    }

    /// <summary>
    /// Whether a cell shows its locked visual, which covers its button.
    /// </summary>
    private static bool Locked(UiDataPanelIdleMainMenu panel, UiDataStorageNodeCell cell) =>
        cell.FindNode(panel.menuButtonSelector).CurrentState == UiDataStorageNodeSelectorIdleUnlock.State.Locked;

    private static string Popup(UiDataPanelIdleMainMenu panel, MenuState state)
    {
        // The LevelUp1 and OfflineRewards1 states also print the multiplier an advert gives; the 2
        // states print the reward alone.
        switch (state)
        {
            case MenuState.LevelUp1:
                return "  popup: level up, reward " + panel.levelUp.rewardText.Text + " (x" + panel.levelMultiplierText.Text + " with an advert)";
            case MenuState.LevelUp2:
                return "  popup: level up, reward " + panel.levelUp.rewardText.Text;
            case MenuState.OfflineRewards1:
                return "  popup: offline reward " + panel.offlineReward.rewardText.Text + " (x" + panel.offlineMultiplierText.Text + " with an advert)";
            case MenuState.OfflineRewards2:
                return "  popup: offline reward " + panel.offlineReward.rewardText.Text;
            case MenuState.Reward:
                return "  popup: reward " + panel.reward.rewardText.Text;
        }
        return "";
    }

    /// <summary>
    /// The opportunity offers on screen with the buttons that take them, a running multiplier's
    /// timer, a running boost's progress and the game's multipliers while either runs.
    /// </summary>
    private void PrintOpportunities(TextWriter output, UiDataPanelIdleMainMenu panel)
    {
        // Each offer is printed only while its layout element is expanded.
        if (panel.multiplierAdvertLayoutElement.expanded.Value)
        {
            output.WriteLine("offer: income x" + panel.multiplierAdvertRewardText.Text + " for "
                + panel.multiplierAdvertDuration.Duration + " s  [multiplierAdvertButton]");
        }
        if (panel.boostAdvertLayoutElement.expanded.Value)
        {
            output.WriteLine("offer: " + panel.boostAdvertSelector.CurrentState + " boost x" + panel.boostMultiplierText.Text + "  [boostAdvertButton]");
        }
        // The bounce offer needs both its selector on and its button enabled.
        if (panel.bounceAdvertSelector.CurrentBooleanState && panel.bounceAdvertButton.pressEnabled.Value)
        {
            output.WriteLine("offer: random reward  [bounceAdvertButton]");
        }
        if (panel.multiplierTimerLayoutElement.expanded.Value)
        {
            output.WriteLine("multiplier: income x" + panel.multiplierAdvertTimerRewardText.Text + ", "
                + Math.Max(0, panel.multiplierTimer.EndTime - BaseTemplateGameManager.EpochSeconds) + " s left");
        }
        if (boost != null)
        {
            output.WriteLine("boost: " + boost + " x" + panel.boostMultiplierText.Text + ", "
                + (int)Math.Round(panel.boostProgress.Progress * 100) + "%");
        }
        var opportunities = GameManager.OpportunityManager;
        // The multipliers are printed while an accepted multiplier or a boost runs.
        if (opportunities.MultiplierAccepted || boost != null)
        {
            output.WriteLine("in effect: income x" + opportunities.ProductMultiplier + ", XP x" + opportunities.XpMultiplier
                + ", speed x" + GameManager.SpeedBoostMultiplier);
        }
    }

    private static void PrintList(TextWriter output, UiDataPanelIdleMainMenu panel, UiDataStorageNodeList list)
    {
        // Cells whose enable node is off are skipped.
        foreach (var cell in list.cells.Where(item => Shown(panel, item)))
        {
            var subtitle = cell.FindNode(panel.menuButtonSubtitle).text;
            var line = "  [" + cell.id + "] " + DataManager.ConvertLocalisationText(cell.FindNode(panel.menuButtonTitle).text.Value)
                + (subtitle.Assigned ? " (" + DataManager.ConvertLocalisationText(subtitle.Value) + ")" : "");
            if (Locked(panel, cell))
            {
                // Locked cells show only their unlock level, with no cost or button state.
                line += "  locked until level " + cell.FindNode(panel.menuButtonUnlockLevel).Text;
            }
            else
            {
                var cost = cell.FindNode(panel.menuButtonCost);
                // World cells print no level or cost.
                if (list != panel.worldMenuList)
                {
                    // A cost whose formatting is bypassed is shown as max.
                    line += "  level " + cell.FindNode(panel.menuButtonLevel).Text + (cost.bypassFormatting ? "  max" : "  cost " + cost.Text);
                }
                // Enabled or disabled comes from the cell's button, the same node Press uses.
                line += cell.FindNode(panel.menuButton).pressEnabled.Value ? "  enabled" : "  disabled";
            }
            output.WriteLine(line);
        }
    }

    private static string OnOff(bool on) => on ? "on" : "off";
}

/// <summary>
/// The standalone start: the first scene holds StandaloneTemplateInitialiser, which starts
/// Game.StandaloneGameManager.
/// </summary>
public class StandaloneScene : IExampleScene
{
    public StandaloneTemplateInitialiser Initialiser;

    public void Build()
    {
        Initialiser = new GameObject("StandaloneScene").AddComponent<StandaloneTemplateInitialiser>();
    }

    /// <summary>
    /// Always false, so Program.Run answers every typed command as unknown.
    /// </summary>
    public bool Command(string[] words) => false;

    public void Print(TextWriter output)
    {
        var manager = Initialiser.GameManager;
        // Prints the manager's full type name, its object's name and the type name of its
        // initialiser.
        output.WriteLine("game manager: " + manager.GetType().FullName + " on object " + manager.gameObject.name
            + ", started by " + manager.Initialiser.GetType().Name);
    }
}
