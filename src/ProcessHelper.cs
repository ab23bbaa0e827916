/// <summary>
/// Groups shared enums for message boxes, power-ups, packages, store navigation, persistence, power
/// actions and login errors.
/// </summary>
public enum MessageBoxButtonType
{
    Ok,
    YesNo,
    YesNoCancel
}
public enum MessageBoxResultType
{
    /// <summary>
    /// None is the first value, so it is the default of an unset MessageBoxResultType.
    /// </summary>
    None,
    Ok,
    Cancel,
    No,
    Yes
}
public enum MessageBoxIcon
{
    Error,
    Warning,
    Information
}
public enum PowerUpSpawnCause
{
    EnemyKilled,
    SceneCutSpawn
}
public enum PackageType
{
    Base, Discount, SkinnerBox
}
public enum ItemPurchaseNavigationPage
{
    Sets, Weapon, PowerMode, CameraEffect
}
public enum PersistType
{
    None,
    Load,
    Save,
    SaveNotLoad
}
public enum PowerActionType
{
    Custom,
    CameraBackMove
}
public enum LoginErrorResultStatus
{
    CannotConnectToServer,
    InvalidUsernameOrPassword
}
