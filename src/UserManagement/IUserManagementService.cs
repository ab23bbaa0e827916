/*
 * Contract for the user account: registration state and identity, registration with typed errors,
 * and lookups of regions and extra info. It also covers updates to extra info and character
 * configuration, and every call that reaches beyond local state returns a promise.
 */
using Task;

namespace UserManagement
{
    public interface IUserManagementService
    {
        bool IsRegistered { get; }
        string Username { get; }
        bool IsLoggedIn { get; }
        int UserId { get; }
        int Score { get; }

        ErrorPromise<RegisterationErrorResultStatus> Register(AuthenticationData registerationData);
        ComplitionPromise<RegionInfo[]> ResolveRegions();
        ComplitionPromise<UserExtraInfo> ResolveExtraInfo();
        Promise UpdadeExtraInfo(UserExtraInfo extraInfo);
        Promise UpdateCharacterConfig(string characterConfig);
    }
    public enum RegisterationErrorResultStatus
    {
        CannotConnectToServer,
        UsernameIsInUse
    }
}
