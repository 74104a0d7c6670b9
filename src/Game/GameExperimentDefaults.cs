/*
 * Declares an empty serializable class that holds no fields.
 */
using System;
using UnityEngine;

namespace Game
{
    [Serializable]
    public class GameExperimentDefaults
    {

    }
}
