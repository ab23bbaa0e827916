/// <summary>
/// Initialization stages in order: not initialized, initializing, initialized.
/// </summary>
public enum SoomlaInitializationState
{

    NotInitialized,
    Initializing,
    Initialized
}
