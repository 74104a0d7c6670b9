using UnityEngine;

/// <summary>
/// The two player agent colours, set on the asset.
/// </summary>
public class Colours : ScriptableObject
{
    [SerializeField]

    public Color defaultPlayerAgentColour;

    [SerializeField]

    public Color leaderPlayerAgentColour;


}
