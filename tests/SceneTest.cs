using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene with a PlayerPrefs file of its own.
/// </summary>
public abstract class SceneTest
{
    protected SceneTest()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        Engine.Reset();
    }
}
