using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class GameplayTests
{
    readonly ITestOutputHelper _out;
    public GameplayTests(ITestOutputHelper o) { _out = o; }

    [Fact]
    public void Explore()
    {
        using var level = new GameplayLevel();
        _out.WriteLine("find " + (GameObject.Find("Main Camera")?.GetComponent<Camera>() != null) + " " + (GameObject.Find("Main Camera")?.GetComponent<MainCamera>() != null));
        for (int i = 0; i < 200; i++) EngineLoop.Frame();
        foreach (var e in Debug.Exceptions.Take(5)) _out.WriteLine(e.ToString());
        foreach (var l in Debug.Logs.Distinct().Take(40)) _out.WriteLine(l);
        _out.WriteLine($"player {level.GameInfo?.PlayerController?.Pawn} ai {level.GameInfo?.AiControllers.Count()}");
    }
}
