/*
 * Logs in and sends typed GET or POST requests to server methods.
 */
using System.Collections.Generic;

public interface IConnectionService
{
    Task.ErrorPromise<LoginErrorResultStatus> Login();
    Task.ErrorPromise<LoginErrorResultStatus> Login(AuthenticationData authenticationData);
    /// <summary>
    /// The promise yields either a T or a WebError.
    /// </summary>
    Task.Promise<T, WebError> Post<T>(MethodData methodInfo, Dictionary<string, object> parameters);
    Task.Promise<T, WebError> Get<T>(MethodData methodInfo, Dictionary<string, object> parameters);
}
