using UnityEngine;

/// <summary>
/// Both colours are static, so every instance of this asset shares them.
/// </summary>
public class Colours : ScriptableObject
{
    [SerializeField]

    public static Color defaultPlayerAgentColour;

    [SerializeField]

    public static Color leaderPlayerAgentColour;


}
