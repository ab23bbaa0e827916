using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UserManagement;
using Xunit;

/// <summary>
/// A fresh engine, data folder and server stand-in (reached through http_proxy) per test; the
/// services come from ServiceInitializer, as the game gets them.
/// </summary>
public sealed class GameServerSession : IDisposable
{
    public readonly GameServer.Server Server = new GameServer.Server();

    public GameServerSession(bool serverRunning = true)
    {
        NewDevice();
        Server.Start(0);
        if (!serverRunning)
            Server.Stop();
        Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + Server.Port);
        ServiceInitializer.Initialize();
    }

    /// <summary>A fresh engine and an empty data folder, as on another device.</summary>
    public static void NewDevice()
    {
        EngineLoop.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory("game-test").FullName;
    }

    public static T Get<T>()
    {
        return ServiceLocator.Resolve<T>();
    }

    /// <summary>Steps frames until the flag is set (network replies arrive on other threads).</summary>
    public static void Until(Func<bool> done)
    {
        for (var end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(2))
            EngineLoop.Frame(0.01f);
        Assert.True(done());
    }

    /// <summary>Runs a promise-returning call; returns the value it resolved with, or the error it rejected with.</summary>
    public static object Settle(Action<Action<object>, Action<object>> call)
    {
        object result = null;
        var settled = false;
        call(value => { result = value; settled = true; }, error => { result = error; settled = true; });
        Until(() => settled);
        return result;
    }

    public static void Register(string username, string password = "pw", int region = 1)
    {
        Assert.Equal("ok", Settle((ok, fail) => Get<IUserManagementService>()
            .Register(new AuthenticationData { Username = username, Password = password, RegionId = region })
            .Then(() => ok("ok"), status => fail(status))));
    }

    public void Dispose()
    {
        Server.Stop();
        Directory.Delete(Application.persistentDataPath, true);
    }
}
