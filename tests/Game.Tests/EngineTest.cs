using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests: a fresh scene and a fresh persistent folder for each test, and the lines logged.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
    protected readonly List<string> Log = new List<string>();

    protected EngineTest()
    {
        EngineHost.Reset(DataDir);
        Application.logMessageReceived += OnLog;
    }

    private void OnLog(string text, string stack, LogType type)
    {
        Log.Add(text);
    }

    public virtual void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        EngineHost.Reset(DataDir);
        if (Directory.Exists(DataDir))
        {
            Directory.Delete(DataDir, true);
        }
    }
}
