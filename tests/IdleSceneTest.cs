using Game;
using Template;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the idle scene as the example does and presses its buttons through the example's command.
/// </summary>
public abstract class IdleSceneTest : SceneTest
{
    protected IdleScene scene;

    protected IdleGameManager Game => scene.GameManager;

    protected UiDataPanelIdleMainMenu Panel => scene.Panel;

    /// <summary>
    /// Starts the idle scene after saving the given PlayerPrefs strings and ints.
    /// </summary>
    protected void Start(params object[] prefs)
    {
        for (var i = 0; i < prefs.Length; i += 2)
        {
            if (prefs[i + 1] is int value)
            {
                PlayerPrefs.SetInt((string)prefs[i], value);
            }
            else
            {
                PlayerPrefs.SetString((string)prefs[i], (string)prefs[i + 1]);
            }
        }
        scene = new IdleScene();
        scene.Build();
        Engine.Frame();
    }

    protected void Press(string name)
    {
        Assert.True(scene.Command(new[] { "press", name }));
    }
}
