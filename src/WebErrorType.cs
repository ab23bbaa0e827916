/// <summary>
/// Web request failures: the connection failed, or an error status came back.
/// </summary>
public enum WebErrorType
{
    ConnectionFaild,
    StatusError
}
