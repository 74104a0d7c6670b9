using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts on an empty scene with a PlayerPrefs file of its own, removed afterwards, and
/// adverts served.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected SceneTest()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        Engine.Reset();
        Services.AdvertNetwork.Serving = true;
    }

    public void Dispose()
    {
        File.Delete(PlayerPrefs.path);
    }
}
