/*
 * Tints a cube's material with one of two serialized colours chosen by SetActiveColour's flag;
 * BlockTarget passes its inside-test result.
 */
using UnityEngine;

public class DebugCube : MonoBehaviour
{

    [SerializeField]
    MeshRenderer renderer;

    [SerializeField]
    private Color activeColour;
    [SerializeField]
    private Color inactiveColour;

    public void SetActiveColour(bool v)
    {
        if(v == true)
        {
            renderer.material.SetColor("_Color", activeColour);
        } else
        {
            renderer.material.SetColor("_Color", inactiveColour);
        }
    }
}
