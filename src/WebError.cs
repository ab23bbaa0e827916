/// <summary>
/// Failure detail; ConnectionService sets Status and Error only for StatusError.
/// </summary>
public class WebError
{
    public WebError() {}

    public int Status { get; set; }

    public string Error { get; set; }

    public WebErrorType WebErrorType { get; set; }
}
