/*
 * Contract for objects that expose a PromiseCaptureToken.
 */
namespace Task
{
    public interface IPromiseCapture
    {
        PromiseCaptureToken PromiseCaptureToken { get; }
    }
}
