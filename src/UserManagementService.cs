/*
 * Reads account state from the storage service afresh on every property access. Stored
 * AuthenticationData means registered, a stored non-empty token means logged in, and stored
 * UserData gives the id and the server score. Requests go through the connection service, and each
 * method returns its own deferred's promise, resolved from the reply. Failures collapse into a
 * bare rejection or, for registration, a status.
 */
using System.Collections.Generic;
using Task;
using UnityEngine;

namespace UserManagement
{
    /// <summary>
    /// The player's account: read from the stored credentials, token and UserData; registration and
    /// profile calls go to the server's user/ addresses.
    /// </summary>
    public class UserManagementService : MonoBehaviour, IUserManagementService
    {
        /// <summary>
        /// Both dependencies are used without null checks, so they must be injected before any
        /// member is called, or a NullReferenceException follows.
        /// </summary>
        [Dependent]
        private IStorageService _storageService;
        [Dependent]
        private IConnectionService _connectionService;

        public bool IsRegistered
        {
            // True as soon as credentials are stored, whether or not a token is.
            get { return _storageService.ResolveData<AuthenticationData>() != null; }
        }

        public string Username
        {
            get
            {
                var authenticationData = _storageService.ResolveData<AuthenticationData>();
                return authenticationData == null ? string.Empty : authenticationData.Username;
            }
        }

        public bool IsLoggedIn
        {
            get
            {
                var accessInfo = _storageService.ResolveData<AccessInfo>();
                // A stored AccessInfo whose token is null or empty still counts as logged out.
                return accessInfo != null && !string.IsNullOrEmpty(accessInfo.AccessToken);
            }
        }

        public int UserId
        {
            get
            {
                var userData = _storageService.ResolveData<UserData>();
                return userData == null ? 0 : userData.userId;
            }
        }

        /// <summary>
        /// The server's score plus the score earned locally and not yet uploaded.
        /// </summary>
        public int Score
        {
            get
            {
                var userData = _storageService.ResolveData<UserData>();
                // For example, a stored score of 120 and 30 locally added points give 150; with no
                // UserData stored the result is just the 30.
                return (userData == null ? 0 : userData.score) + ((UserProfile.UserProfileService)ServiceLocator.Resolve<UserProfile.IUserProfileService>()).GetAddedScore();
            }
        }

        /// <summary>
        /// Like a login, a registration stores the token, the credentials and (as its reply) UserData.
        /// </summary>
        public ErrorPromise<RegisterationErrorResultStatus> Register(AuthenticationData registerationData)
        {
            var deferred = new ErrorDeferred<RegisterationErrorResultStatus>();
            // Sent without login info, with the credentials in the form. On failure every
            // StatusError, whatever its code, becomes UsernameIsInUse, and any other error type
            // becomes CannotConnectToServer.
            _connectionService.Post<UserData>(new MethodData { PersistType = PersistType.SaveNotLoad, ContainLoginInfo = false, ServiceAddress = "user/register" },
                new Dictionary<string, object>
                {
                    {"username", registerationData.Username},
                    {"password", registerationData.Password},
                    {"region", registerationData.RegionId}
                }).Then(data =>
                {
                    // The token is stored first, then the credentials (password included), so
                    // IsLoggedIn and IsRegistered are both true before the promise resolves.
                    _storageService.UpdateData(new AccessInfo { AccessToken = data.access_token });
                    _storageService.UpdateData(registerationData);
                    deferred.Resolve();
                }, webError => deferred.Reject(webError.WebErrorType == WebErrorType.StatusError
                    ? RegisterationErrorResultStatus.UsernameIsInUse
                    : RegisterationErrorResultStatus.CannotConnectToServer));
            return deferred.Promise();
        }

        public ComplitionPromise<RegionInfo[]> ResolveRegions()
        {
            var deferred = new ComplitionDeferred<RegionInfo[]>();
            // The reply array goes straight to the caller; error details are dropped and the
            // promise is rejected without a value.
            _connectionService.Get<RegionInfo[]>(new MethodData { PersistType = PersistType.Save, ContainLoginInfo = false, ServiceAddress = "user/regions" },
                new Dictionary<string, object>()).Then(deferred.Resolve, error => deferred.Reject());
            return deferred.Promise();
        }

        public ComplitionPromise<UserExtraInfo> ResolveExtraInfo()
        {
            var deferred = new ComplitionDeferred<UserExtraInfo>();
            _connectionService.Get<UserExtraInfo>(new MethodData { PersistType = PersistType.None, ServiceAddress = "user/extra-info" },
                new Dictionary<string, object>()).Then(deferred.Resolve, error => deferred.Reject());
            return deferred.Promise();
        }

        public Promise UpdadeExtraInfo(UserExtraInfo extraInfo)
        {
            // All five fields are sent even when null or empty; sex keeps its -1 value unless the
            // caller changed it.
            return Post<UserExtraInfo>("user/update-extra-info", new Dictionary<string, object>
            {
                {"name", extraInfo.name},
                {"familyName", extraInfo.familyName},
                {"email", extraInfo.email},
                {"mobile", extraInfo.mobile},
                {"sex", extraInfo.sex}
            });
        }

        public Promise UpdateCharacterConfig(string characterConfig)
        {
            // Post discards the UserData reply, so only success or failure reaches the caller.
            return Post<UserData>("user/update-character-config", new Dictionary<string, object> { {"characterConfig", characterConfig} });
        }

        /// <summary>
        /// Shared by the two update calls: posts with PersistType.None, then reduces the typed
        /// result to a plain Promise, dropping both the reply and the error.
        /// </summary>
        private Promise Post<T>(string serviceAddress, Dictionary<string, object> parameters)
        {
            var deferred = new Deferred();
            _connectionService.Post<T>(new MethodData { PersistType = PersistType.None, ServiceAddress = serviceAddress }, parameters)
                .Then(result => deferred.Resolve(), error => deferred.Reject());
            return deferred.Promise();
        }
    }
}
