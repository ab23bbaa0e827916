/*
 * Client for the leader-board endpoints: each public method sends one GET through the connection
 * service to a fixed leader-board address and turns the reply into its own promise. Every method
 * follows the same pattern. It creates a deferred and calls Get with a MethodData naming the
 * address and persistence type, plus a parameter dictionary. On success it resolves with the
 * unwrapped payload, and on failure it rejects without passing the error on. Player-specific calls
 * read userId or region from the UserData held by the storage service at the moment of the call.
 * The small Serializable classes at the top are the reply types handed to Get, most of them
 * wrappers around a single array.
 */
using Info;
using Newtonsoft.Json;
using Newtonsoft.Json.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class PopularRegions
{
    public PopularRegion[] regions;
}

[Serializable]
public class PopularRegion
{
    public int regionId;
    public string name;
    public int population;
}

[Serializable]
public class TopRegions
{
    public TopRegion[] regions;
}

[Serializable]
public class TopRegion
{
    public int regionId;
    public string name;
    public int score;
}

[Serializable]
public class TopPlayerInfos
{
    public TopPlayerInfo[] players;
}

[Serializable]
public class TopPlayerInfo
{
    public int rank;
    public string regionName;
    public string username;
    public string characterConfig;
    public int score;
}

[Serializable]
public class UserRankInfos
{
    public UserRankInfo[] ranking;
}

[Serializable]
public class AllRankInfo
{
    public UserRankInfo[] ranking;
    public TopPlayerInfo[] topPlayers;
    public int rank;
}


public class LeaderBoardService : MonoBehaviour, ILeaderBoardService
{
    /// <summary>
    /// Nothing in this class assigns these fields. Every Resolve method uses _connectionService,
    /// and the player-specific ones also use _storageService, so both must be set before any call.
    /// </summary>
    [Dependent]
    private IStorageService _storageService;
    [Dependent]
    private IConnectionService _connectionService;

    public Task.ComplitionPromise<TopPlayerInfo[]> ResolveTopPlayers()
    {
        var deferred = new Task.ComplitionDeferred<TopPlayerInfo[]>();
        // The reply is a wrapper, and only its players array is passed on. The error argument is
        // dropped, so callers learn only that the request failed.
        _connectionService.Get<TopPlayerInfos>(new MethodData() { PersistType = PersistType.Save, ServiceAddress = "leader-board/top-players" },
            new Dictionary<string, object>())
                .Then(list =>
                {
                    deferred.Resolve(list.players);
                },
                        error =>
                        {
                            deferred.Reject();
                        });
        return deferred.Promise();
    }

    public Task.ComplitionPromise<TopRegion[]> RsolveTopRegions()
    {
        var deferred = new Task.ComplitionDeferred<TopRegion[]>();
        _connectionService.Get<TopRegions>(new MethodData() { PersistType = PersistType.Save, ServiceAddress = "leader-board/top-regions" },
            new Dictionary<string, object>())
                .Then(list =>
                {
                    deferred.Resolve(list.regions);
                },
                        error =>
                        {
                            deferred.Reject();
                        });
        return deferred.Promise();
    }

    public Task.ComplitionPromise<PopularRegion[]> ResolvePopularRegion()
    {
        var deferred = new Task.ComplitionDeferred<PopularRegion[]>();
        _connectionService.Get<PopularRegions>(new MethodData() { PersistType = PersistType.Save, ServiceAddress = "leader-board/popular-regions" },
            new Dictionary<string, object>())
                .Then(list =>
                {
                    deferred.Resolve(list.regions);
                },
                        error =>
                        {
                            deferred.Reject();
                        });
        return deferred.Promise();
    }

    public Task.ComplitionPromise<int> ResolvePlayerRank()
    {
        var deferred = new Task.ComplitionDeferred<int>();
        // The reply is read directly as an int rank, with PersistType.None rather than the Save
        // used by the list calls.
        _connectionService.Get<int>(new MethodData() { PersistType = PersistType.None, ServiceAddress = "leader-board/player-rank" },
            new Dictionary<string, object>()
        {
                    { "userId", _storageService.ResolveData<UserManagement.UserData>().userId }
        })
                .Then(rank =>
                {
                    deferred.Resolve(rank);
                },
                        error =>
                        {
                            deferred.Reject();
                        });
        return deferred.Promise();
    }

    public Task.ComplitionPromise<int> ResolveRegionRank()
    {
        var deferred = new Task.ComplitionDeferred<int>();
        // Sends the stored region instead of the userId, so the returned rank belongs to the
        // player's region.
        _connectionService.Get<int>(new MethodData() { PersistType = PersistType.None, ServiceAddress = "leader-board/region-rank" },
            new Dictionary<string, object>()
                {
                    { "region", _storageService.ResolveData<UserManagement.UserData>().region }
                })
                .Then(rank =>
                {
                    deferred.Resolve(rank);
                },
                        error =>
                        {
                            deferred.Reject();
                        });
        return deferred.Promise();
    }

    public Task.ComplitionPromise<UserRankInfo[]> ResolveUserRanks()
    {
        var deferred = new Task.ComplitionDeferred<UserRankInfo[]>();
        _connectionService.Get<UserRankInfos>(new MethodData() { PersistType = PersistType.Save, ServiceAddress = "leader-board/rank-window" },
            new Dictionary<string, object>()
                {
                    { "userId", _storageService.ResolveData<UserManagement.UserData>().userId }
                })
                .Then(list =>
                {
                    deferred.Resolve(list.ranking);
                },
                        error =>
                        {
                            deferred.Reject();
                        });
        return deferred.Promise();
    }

    /// <summary>
    /// Fetches a ranking window, the player's absolute rank and the top players in one reply. It
    /// then renumbers the window so each entry carries an absolute position.
    /// </summary>
    public Task.ComplitionPromise<AllRankInfo> ResolveAllRankInfo()
    {
        var deferred = new Task.ComplitionDeferred<AllRankInfo>();
        _connectionService.Get<AllRankInfo>(new MethodData() { PersistType = PersistType.Save, ServiceAddress = "leader-board/player-rank-info" },
            new Dictionary<string, object>()
                {
                    { "userId", _storageService.ResolveData<UserManagement.UserData>().userId }
                })
                .Then(allRank =>
                {
                    // The window is matched by the username from the user management service, not
                    // by the userId sent in the request.
                    var username = ServiceLocator.Resolve<UserManagement.IUserManagementService>().Username;
                    var userRankIndex = allRank.ranking.IndexOf(info => info.username == username);

                    // If the username is not in the window, the entries keep the rank values they
                    // arrived with.
                    if (userRankIndex >= 0)
                    {
                        for (int i = 0; i < allRank.ranking.Length; i++)
                        {
                            // Treats the entries as consecutive: the player's index is pinned to
                            // allRank.rank and the others are offset from it. Example: rank 57
                            // with the player at index 3 of a seven-entry window gives ranks 54
                            // through 60.
                            allRank.ranking[i].rank = allRank.rank - userRankIndex + i;
                        }
                    }

                    deferred.Resolve(allRank);
                },
                        error =>
                        {
                            deferred.Reject();
                        });
        return deferred.Promise();
    }
}
