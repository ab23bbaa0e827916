/*
 * Runs the user, connection, settings, leaderboard, storage and timeout services against the
 * session's server, either running or stopped. Tests register users, log in, stop the server or
 * expire its tokens. They then check what the services answer, what they keep in storage, and what
 * a new storage service reads back after a reset.
 */
using System;
using System.Linq;
using UnityEngine;
using UserManagement;
using UserProfile;
using Xunit;
using static GameServerSession;

public class ServerServicesTests
{
    [Fact]
    public void RegisterThenLoginStoresTheTokenAndLaterCallsCarryIt()
    {
        using var session = new GameServerSession();
        Register("ali");
        var users = Get<IUserManagementService>();
        // Register leaves the user both registered and logged in.
        Assert.True(users.IsRegistered && users.IsLoggedIn);
        Assert.Equal("ali", users.Username);
        Get<IStorageService>().UpdateData(new UserCoinScoreConfig { AddedScore = 7, AddedAchievementScore = 3 });
        // Score sums the stored added score and added achievement score: 7 + 3 = 10.
        Assert.Equal(10, users.Score);
        var firstToken = Get<IStorageService>().ResolveData<AccessInfo>().AccessToken;

        Assert.Equal("ok", Settle((ok, fail) => Get<IConnectionService>().Login().Then(() => ok("ok"), e => fail(e))));
        // A second login replaces the stored access token.
        Assert.NotEqual(firstToken, Get<IStorageService>().ResolveData<AccessInfo>().AccessToken);
        var info = (UserExtraInfo)Settle((ok, fail) => users.ResolveExtraInfo().Then(i => ok(i), () => fail(null)));
        // The freshly registered user's extra info comes back with sex -1.
        Assert.Equal(-1, info.sex);
    }

    [Fact]
    public void WrongPasswordAndTakenNameAreRefused()
    {
        using var session = new GameServerSession();
        Register("ali");
        // A wrong password is reported as InvalidUsernameOrPassword, and registering the same name
        // again is reported as UsernameIsInUse.
        Assert.Equal(LoginErrorResultStatus.InvalidUsernameOrPassword, Settle((ok, fail) => Get<IConnectionService>()
            .Login(new AuthenticationData { Username = "ali", Password = "wrong" }).Then(() => ok("ok"), e => fail(e))));
        Assert.Equal(RegisterationErrorResultStatus.UsernameIsInUse, Settle((ok, fail) => Get<IUserManagementService>()
            .Register(new AuthenticationData { Username = "ali", Password = "other", RegionId = 2 }).Then(() => ok("ok"), e => fail(e))));
    }

    [Fact]
    public void WithoutServerLoginCannotConnectAndSettingsAreDefaults()
    {
        using var session = new GameServerSession(serverRunning: false);
        Assert.Equal(LoginErrorResultStatus.CannotConnectToServer, Settle((ok, fail) => Get<IConnectionService>()
            .Login(new AuthenticationData { Username = "ali", Password = "pw" }).Then(() => ok("ok"), e => fail(e))));
        // With no server, the settings resolve to the defaults of a new ServerSetting, and nothing
        // is stored for them.
        var setting = (ServerSetting)Settle((ok, fail) => Get<ISettingService>().ResolveServerSettings().Then(s => ok(s), () => fail(null)));
        Assert.Equal(new ServerSetting().LastNews, setting.LastNews);
        Assert.False(Get<IStorageService>().ContainsData<ServerSettingInfoes>());
    }

    [Fact]
    public void ExpiredTokenLogsInAgainOnceAndRetries()
    {
        using var session = new GameServerSession();
        Register("ali");
        var token = Get<IStorageService>().ResolveData<AccessInfo>().AccessToken;
        // After the server expires the user's tokens, ResolveExtraInfo still succeeds: the service
        // logs in again, stores a new token and retries the call.
        session.Server.ExpireTokens("ali");
        Assert.IsType<UserExtraInfo>(Settle((ok, fail) => Get<IUserManagementService>().ResolveExtraInfo().Then(i => ok(i), () => fail(null))));
        Assert.NotEqual(token, Get<IStorageService>().ResolveData<AccessInfo>().AccessToken);
    }

    [Fact]
    public void FailedCallAnswersTheStoredRecordOnlyWhenItsPersistTypeLoads()
    {
        using var session = new GameServerSession();
        Register("ali");
        var leaderBoard = Get<ILeaderBoardService>();
        var regions = (TopRegion[])Settle((ok, fail) => leaderBoard.RsolveTopRegions().Then(r => ok(r), () => fail(null)));
        session.Server.Stop();
        // With the server stopped, the top regions come back from the copy stored by the earlier
        // call, with the same names.
        var stored = (TopRegion[])Settle((ok, fail) => leaderBoard.RsolveTopRegions().Then(r => ok(r), () => fail(null)));
        Assert.Equal(regions.Select(r => r.name), stored.Select(r => r.name));
        // Extra info has no such fallback, and the call rejects.
        Assert.Equal("failed", Settle((ok, fail) => Get<IUserManagementService>().ResolveExtraInfo().Then(i => ok(i), () => fail("failed"))));
    }

    [Fact]
    public void ServerSettingsAreFetchedOnceAndCached()
    {
        using var session = new GameServerSession();
        var settings = Get<ISettingService>();
        ServerSetting first = null, second = null;
        // Two calls made before either one finishes receive the same ServerSetting instance.
        settings.ResolveServerSettings().Then(s => first = s);
        settings.ResolveServerSettings().Then(s => second = s);
        Until(() => first != null && second != null);
        Assert.Same(first, second);
        Assert.Equal(1, first.AlneNixVideoAdvertisementId);
        session.Server.Stop();
        // After the server stops, the cached instance is still returned.
        Assert.Same(first, Settle((ok, fail) => settings.ResolveServerSettings().Then(s => ok(s), () => fail(null))));
    }

    [Fact]
    public void LeaderBoardWindowIsRenumberedAroundThePlayer()
    {
        using var session = new GameServerSession();
        // Six users are registered and u5 logs in, ranking fifth. The leaderboard window then
        // holds ranks 2 to 6, with u5 as the fourth entry: three players above it and one below.
        foreach (var name in new[] { "u1", "u2", "u3", "u4", "u5", "u6" })
            Register(name);
        Settle((ok, fail) => Get<IConnectionService>().Login(new AuthenticationData { Username = "u5", Password = "pw" }).Then(() => ok(null), e => fail(e)));
        var info = (AllRankInfo)Settle((ok, fail) => Get<ILeaderBoardService>().ResolveAllRankInfo().Then(r => ok(r), () => fail(null)));
        Assert.Equal(5, info.rank);
        Assert.Equal(new[] { 2, 3, 4, 5, 6 }, info.ranking.Select(r => r.rank));
        Assert.Equal("u5", info.ranking[3].username);
    }

    [Fact]
    public void StoredRecordsSurviveANewStorageService()
    {
        using var session = new GameServerSession(serverRunning: false);
        var storage = Get<IStorageService>();
        storage.UpdateData(new AuthenticationData { Username = "ali" });
        var live = new UserCoinScoreConfig { AddedScore = 5 };
        // UpdateDataLatent takes the live object and a clone. Reads return the live object, so the
        // change to 9 shows at once, but after the frame and the reset the reopened storage reads
        // 5, the clone's value.
        storage.UpdateDataLatent(live, (UserCoinScoreConfig)live.Clone());
        var scene = new SceneSavedData { LastSceneIndex = 4 };
        // Token data is kept per LevelData key: game level 3 finds the saved scene index 4, and
        // level 4 finds nothing.
        storage.UpdateTokenDataLatent(scene, (SceneSavedData)scene.Clone(), new LevelData { GameLevelId = 3 });
        live.AddedScore = 9;
        Assert.Equal(9, storage.ResolveData<UserCoinScoreConfig>().AddedScore);
        EngineLoop.Frame();

        EngineLoop.Reset(); // same data folder
        var reopened = Get<IStorageService>();
        Assert.NotSame(storage, reopened);
        Assert.Equal("ali", reopened.ResolveData<AuthenticationData>().Username);
        Assert.Equal(5, reopened.ResolveData<UserCoinScoreConfig>().AddedScore);
        Assert.Equal(4, reopened.ResolveTokenData<SceneSavedData>(new LevelData { GameLevelId = 3 }).LastSceneIndex);
        Assert.Null(reopened.ResolveTokenData<SceneSavedData>(new LevelData { GameLevelId = 4 }));
    }

    [Fact]
    public void TimeOutResolvesAfterItsSpanAndARearrangedOneLater()
    {
        using var session = new GameServerSession(serverRunning: false);
        var timeOuts = Get<ITimeOutService>();
        // Three timeouts: a plain one-second timeout, a one-second timeout with a token for
        // rearranging, and a ten-second timeout with a condition that can end it early.
        bool plain = false, rearranged = false, broken = false, breakNow = false;
        timeOuts.TimeOut(TimeSpan.FromSeconds(1)).Then(() => plain = true);
        timeOuts.TimeOut(TimeSpan.FromSeconds(1), out var token).Then(() => rearranged = true);
        timeOuts.TimeOut(TimeSpan.FromSeconds(10), () => breakNow).Then(() => broken = true);
        EngineLoop.Run(0.5f, 0.1f);
        // Rearange at 0.5 s restarts the token's second. After 0.6 s more its position is 0.6 and
        // it is still pending, while the plain timeout (1.1 s elapsed) and the one whose condition
        // turned true have resolved.
        timeOuts.Rearange(TimeSpan.FromSeconds(1), token);
        breakNow = true;
        EngineLoop.Run(0.6f, 0.1f);
        Assert.True(plain && broken);
        Assert.False(rearranged);
        Assert.Equal(0.6, timeOuts.ResolveTimeoutInfo(token).Position.TotalSeconds, 2);
        // Another 0.5 s takes it to 1.1 s into its restarted second, so it resolves and its info
        // is removed.
        EngineLoop.Run(0.5f, 0.1f);
        Assert.True(rearranged);
        Assert.Null(timeOuts.ResolveTimeoutInfo(token));
    }
}
