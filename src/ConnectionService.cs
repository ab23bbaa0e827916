/*
 * Sends GET and POST calls to the game server through Unity's WWW, turns each response into the
 * requested type and reports the outcome through promises. The public Post and Get overloads all
 * go through LoginCaptureCall, which runs the InternalCall coroutine and decides what to do on
 * failure: log in again and retry once after a 401, or serve stored data when there is no answer.
 * InternalCall builds the URL and headers, registers a Complition in _complitions, waits for the
 * request and then reads the status. Update counts down those pending entries and fails any entry
 * still waiting after InternalTimeOut, and the Failed flag keeps the coroutine from calling back a
 * second time. Every response or missing response sets IsConnected, which raises
 * ConnectionStatusChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;

using Newtonsoft.Json;
using Object = System.Object;
using EventHandler = System.EventHandler;

/// <summary>
/// Describes one service call: its path under the services root, how InternalCall and
/// LoginCaptureCall store or reuse its result, and whether the bearer token is sent.
/// </summary>
public class MethodData
{
    public MethodData()
    {
        // Defaults to true, so a call sends the stored token and takes part in the 401 re-login
        // retry unless the caller turns this off, as Login does.
        ContainLoginInfo = true;
    }

    public string ServiceAddress { get; set; }

    public PersistType PersistType { get; set; }

    public bool ContainLoginInfo { get; set; }
}

public class ConnectionService : MonoBehaviour, IConnectionService
{
    /// <summary>
    /// Tracks one request in flight; whichever finishes first, the response or Update's timeout,
    /// invokes Action and removes the entry, and Failed tells the other side to stay silent.
    /// </summary>
    public class Complition
    {
        public Action<WebError, object> Action { get; set; }

        public bool Failed { get; set; }

        public float Timer { get; set; }
    }
    /// <summary>
    /// Shared between the InternalCall coroutines and Update, so that Update can time out requests
    /// that are still waiting.
    /// </summary>
    private List<Complition> _complitions = new List<Complition>();
    private const bool EncryptData = false;
    /// <summary>
    /// Seconds a request may stay in _complitions before Update fails it with ConnectionFaild.
    /// </summary>
    private const float InternalTimeOut = 20;
    [Dependent]
    private IStorageService _storageService;
    [Dependent]
    private UserProfile.IUserProfileService _userProfileService;
    /// <summary>
    /// Assigned only through IsConnected, so that every change raises ConnectionStatusChanged.
    /// </summary>
    private bool _isConnected;

    public event EventHandler ConnectionStatusChanged;

    /// <summary>
    /// Native byte transform applied to each byte of the secure_code header in InternalCall.
    /// </summary>
    [DllImport("native")]
    private static extern byte Change(byte data);

    /// <summary>
    /// Logs in with the credentials stored by an earlier successful login; LoginCaptureCall calls
    /// this to get a fresh token after a 401.
    /// </summary>
    public Task.ErrorPromise<LoginErrorResultStatus> Login()
    {
        return Login(_storageService.ResolveData<AuthenticationData>());
    }

    public Task.ErrorPromise<LoginErrorResultStatus> Login(AuthenticationData authenticationData)
    {
        var promise = new Task.ErrorDeferred<LoginErrorResultStatus>();
        // Without credentials, the promise is rejected at once and no request is sent.
        if (authenticationData == null)
        {
            promise.Reject(LoginErrorResultStatus.CannotConnectToServer);
            return promise.Promise();
        }

        // ContainLoginInfo is false, so no old token is sent, and a 401 here goes to the caller
        // instead of starting another login inside LoginCaptureCall.
        Post<UserManagement.UserData>(new MethodData
                                                    {
                                                        PersistType = PersistType.Save,
                                                        ContainLoginInfo = false,
                                                        ServiceAddress = "user/login"
                                                    }, new Dictionary<string, object>()
                                                    {
                                                        {"username", authenticationData.Username},
                                                        {"password", authenticationData.Password}
                                                    }).Then(
            data =>
                {
                    // Both writes happen before Resolve, so a call retried by LoginCaptureCall
                    // finds the new token in storage when InternalCall builds its headers.
                    _storageService.UpdateData(new AccessInfo {AccessToken = data.access_token});

                    _storageService.UpdateData(authenticationData);

                    promise.Resolve();
                },
            webError =>
                {
                    // An unreachable server maps to CannotConnectToServer, and any error status,
                    // not only 401, maps to InvalidUsernameOrPassword.
                    switch (webError.WebErrorType)
                    {
                        case WebErrorType.ConnectionFaild:
                            promise.Reject(LoginErrorResultStatus.CannotConnectToServer);
                            break;
                        case WebErrorType.StatusError:
                            promise.Reject(LoginErrorResultStatus.InvalidUsernameOrPassword);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                });

        return promise.Promise();
    }

    public Task.Promise<T, WebError> Post<T>(MethodData methodInfo, Dictionary<string, object> parameters)
    {
        var promise = new Task.Deferred<T, WebError>();
        // false selects POST; the cast turns the object that came from ResolveValue or from
        // storage back into T.
        LoginCaptureCall(methodInfo, parameters, false, false, typeof(T)).Then(callResult => promise.Resolve((T)callResult), error => promise.Reject(error));
        return promise.Promise();
    }

    public Task.Promise<T, WebError> Get<T>(MethodData methodInfo, Dictionary<string, object> parameters)
    {
        var promise = new Task.Deferred<T, WebError>();
        LoginCaptureCall(methodInfo, parameters, false, true, typeof(T)).Then(callResult => promise.Resolve((T)callResult), error => promise.Reject(error));
        return promise.Promise();
    }

    public Task.ErrorPromise<WebError> Post(MethodData methodInfo, Dictionary<string, object> parameters)
    {
        var promise = new Task.ErrorDeferred<WebError>();
        // typeof(void) makes ResolveValue return null without reading the body, so callers learn
        // only success or failure.
        LoginCaptureCall(methodInfo, parameters, false, false, typeof(void)).Then(callResult => promise.Resolve(), error => promise.Reject(error));
        return promise.Promise();
    }

    public Task.ErrorPromise<WebError> Get(MethodData methodInfo, Dictionary<string, object> parameters)
    {
        var promise = new Task.ErrorDeferred<WebError>();
        LoginCaptureCall(methodInfo, parameters, false, true, typeof(void)).Then(callResult => promise.Resolve(), error => promise.Reject(error));
        return promise.Promise();
    }

    /// <summary>
    /// A 401 on a call that sends the token triggers one re-login and one retry; secondaryCall
    /// prevents a second retry. A call that got no answer falls back to stored data when
    /// PersistType allows loading; an error status from the server reaches the caller.
    /// </summary>
    private Task.Promise<Object, WebError> LoginCaptureCall(MethodData methodInfo, Dictionary<string, object> parameters, bool secondaryCall, bool isGet, Type resultType)
    {
        var promise = new Task.Deferred<Object, WebError>();
        // The coroutine runs on this MonoBehaviour, and the lambda below receives the outcome from
        // InternalCall or from Update's timeout.
        StartCoroutine(InternalCall(parameters, (webError, result) =>
        {
            if (webError == null)
            {
                promise.Resolve(result);
            }
            else if (!secondaryCall && methodInfo.ContainLoginInfo && webError.WebErrorType == WebErrorType.StatusError && webError.Status == 401)
            {
                // The retry passes secondaryCall as true, so a second 401 reaches the final else
                // and is rejected. A failed login reaches the caller as ConnectionFaild, whatever
                // the login status was.
                Login().Then(() => LoginCaptureCall(methodInfo, parameters, true, isGet, resultType).Then(obj => promise.Resolve(obj), error => promise.Reject(error)),
                             status => promise.Reject(new WebError
                                                          {
                                                              WebErrorType = WebErrorType.ConnectionFaild
                                                          }));
            }
            else if (webError.WebErrorType == WebErrorType.ConnectionFaild && methodInfo.PersistType != default(PersistType) && methodInfo.PersistType != PersistType.SaveNotLoad)
            {
                // Any PersistType except the default and SaveNotLoad serves stored data when a
                // call gets no answer.
                if (_storageService.ContainsData(resultType))
                {
                    // For example, a Get<T> that gets no answer resolves with the T that an
                    // earlier successful call stored, as if the server had answered.
                    promise.Resolve(_storageService.ResolveData(resultType));
                }
                else
                {
                    promise.Reject(webError);
                }
            }
            else
            {
                promise.Reject(webError);
            }
        }, methodInfo, isGet, resultType));
        return promise.Promise();
    }

    private string ToQueryString(Dictionary<string, object> parameters)
    {
        // Each key and each value, taken through ToString, is URL-escaped and joined with "&"; for
        // example, {"id": 5} gives "?id=5". The pairs follow the dictionary's key order.
        var pairs = parameters.Keys.Select(key => String.Format("{0}={1}", WWW.EscapeURL(key), WWW.EscapeURL(parameters[key].ToString()))).ToArray();
        return "?" + String.Join("&", pairs);
    }

    public bool IsConnected
    {
        get { return _isConnected; }
        // Raises the event on every assignment, even one with an unchanged value, so listeners
        // hear about each finished request.
        private set
        {
            _isConnected = value;
            OnConnectionStatusChanged();
        }
    }

    private static void CopyStream(Stream input, Stream output)
    {
        // Copies in 32 KB chunks until Read returns 0, which marks the end of the input stream.
        var buffer = new byte[32768];
        int read;
        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
        {
            output.Write(buffer, 0, read);
        }
    }

    private IEnumerator InternalCall(Dictionary<string, object> parameters, Action<WebError, Object> completion, MethodData methodInfo, bool isGet, Type resultType)
    {

        WWW www = null;

        if (isGet)
        {
            parameters = parameters.ToDictionary(pair => pair.Key, pair => pair.Value);

            var url = (parameters.Count > 0)
                          ? string.Format("{0}://{1}/thug/services/{2}{3}", ServerInfo.Protocol, ServerInfo.ServerAddress,
                                          methodInfo.ServiceAddress, ToQueryString(parameters))
                          : string.Format("{0}://{1}/thug/services/{2}", ServerInfo.Protocol, ServerInfo.ServerAddress, methodInfo.ServiceAddress);

            var headers = new Dictionary<string, string>();

            // The token is added only when the call asks for it and storage holds a non-empty one;
            // without it the server's 401 still drives the re-login in LoginCaptureCall.
            if (methodInfo.ContainLoginInfo)
            {
                var accessInfo = _storageService.ResolveData<AccessInfo>();
                if (accessInfo != null && !string.IsNullOrEmpty(accessInfo.AccessToken))
                {
                    headers.Add("Authorization", string.Format("Bearer {0}", accessInfo.AccessToken));
                }
            }

            // Both request kinds send the client version and bundle version code, resolved from
            // ISettingService on every call.
            headers.Add("Version", ServiceLocator.Resolve<ISettingService>().GetServerCorrespondingVersionToClient().ToString());
            headers.Add("VersionCode", ServiceLocator.Resolve<ISettingService>().GetBundleVersionCode().ToString());
            www = new WWW(url, null, headers);
        }
        else
        {
            var form = new WWWForm();


            var headers = new Dictionary<string, string>();

            // Carries the first of the form's own headers into the header set that is handed to
            // WWW with the POST body.
            var device = form.headers.First();
            headers.Add(device.Key, device.Value);

            var accessInfo = _storageService.ResolveData<AccessInfo>();
            if (methodInfo.ContainLoginInfo && accessInfo != null && !string.IsNullOrEmpty(accessInfo.AccessToken))
            {
                headers.Add("Authorization", string.Format("Bearer {0}", accessInfo.AccessToken));
            }

            headers.Add("Version", ServiceLocator.Resolve<ISettingService>().GetServerCorrespondingVersionToClient().ToString());
            headers.Add("VersionCode", ServiceLocator.Resolve<ISettingService>().GetBundleVersionCode().ToString());

            // Local time to the hour gives 10 ASCII bytes. Each byte goes through
            // AlneNixEncryptionKey.Change, and Base64 turns them into 16 characters, so the code
            // changes every hour.
            var time = DateTime.Now;
            var correctTime = time.ToString("yyyyMMddHH");

            var timeBytes = Encoding.ASCII.GetBytes(correctTime);

            for (int i = 0; i < timeBytes.Length; i++)
            {
                // Each of the ten bytes is replaced in place, so the Base64 input keeps its
                // length.
                timeBytes[i] = Change(timeBytes[i]);
            }

            var secureCode = Convert.ToBase64String(timeBytes);

            headers.Add("secure_code", secureCode);

            foreach (var pair in parameters)
            {
                // Every value is sent as a text form field through ToString.
                form.AddField(pair.Key, pair.Value.ToString());
            }

            var postData = form.data;
            www = new WWW(String.Format("{0}://{1}/thug/services/{2}", ServerInfo.Protocol, ServerInfo.ServerAddress, methodInfo.ServiceAddress), postData, headers);
        }


        var complition = new Complition
                             {
                                 Action = completion
                             };

        // Registered before the yield, so Update can time the request out while the coroutine is
        // still waiting.
        _complitions.Add(complition);

        // The coroutine resumes once WWW has finished, whether or not a response arrived.
        yield return www;

        // No response headers at all counts as no connection: the caller gets ConnectionFaild with
        // the default of resultType, and IsConnected turns false.
        if (www.responseHeaders.Count == 0)
        {
            if (!complition.Failed)
            {
                completion(new WebError { WebErrorType = WebErrorType.ConnectionFaild }, Helper.GetDefault(resultType));
                _complitions.Remove(complition);
            }
            IsConnected = false;
            yield break;
        }

        try
        {
            // Takes the second space-separated token of the STATUS header; "HTTP/1.1 404 Not
            // Found" gives 404. A missing or malformed header throws and ends up in the catch
            // below.
            var status = int.Parse(www.responseHeaders["STATUS"].Split(new[] { ' ' })[1]);
            if (status == 200)
            {
                var result = ResolveValue(www.text, resultType);
                // Save and SaveNotLoad store successful results, and LoginCaptureCall reads stored
                // data back only for persist types other than SaveNotLoad and the default.
                if (methodInfo.PersistType == PersistType.Save || methodInfo.PersistType == PersistType.SaveNotLoad)
                {
                    _storageService.UpdateData(result);
                }

                if (!complition.Failed)
                {
                    completion(null, result);
                    _complitions.Remove(complition);
                }
                // Any answer, an error status included, counts as connected; the catch below also
                // sets true, because the server did respond.
                IsConnected = true;
            }
            else
            {
                if (!complition.Failed)
                {
                    completion(new WebError {Error = www.error, Status = status, WebErrorType = WebErrorType.StatusError }, Helper.GetDefault(resultType));
                    _complitions.Remove(complition);
                }
                IsConnected = true;
            }
        }
        catch (Exception ex)
        {
            // A body that fails to parse is reported as ConnectionFaild, so LoginCaptureCall may
            // serve stored data in its place.
            Debug.LogException(ex);
            if (!complition.Failed)
            {
                completion(new WebError {WebErrorType = WebErrorType.ConnectionFaild}, Helper.GetDefault(resultType));
                _complitions.Remove(complition);
            }
            IsConnected = true;
        }
    }

    /// <summary>
    /// int, long and string are parsed directly, void ignores the body, and any other type goes
    /// through Json.NET; for example, "42" with typeof(int) gives a boxed 42.
    /// </summary>
    private object ResolveValue(string value, Type resultType)
    {
        if (resultType == typeof(int))
        {
            return int.Parse(value);
        }

        if (resultType == typeof(long))
        {
            return long.Parse(value);
        }

        if (resultType == typeof(string))
        {
            return value;
        }

        if (resultType == typeof(void))
        {
            return null;
        }

        return JsonConvert.DeserializeObject(value, resultType);
    }

    void Start()
    { 
        // Registers the static callback on ServicePointManager, which applies it to certificate
        // checks process-wide.
        ServicePointManager.ServerCertificateValidationCallback = ServerCertificateValidationCallback;
    }

    void Update()
    {
        // Loops over a copy so that entries can be removed inside the loop; Timer grows by
        // Time.deltaTime, which follows Time.timeScale.
        foreach (var complition in _complitions.ToArray())
        {
            complition.Timer += Time.deltaTime;
            if (complition.Timer > InternalTimeOut)
            {
                complition.Failed = true;
                // Failed is set before the callback, so the coroutine skips its own callback when
                // the request finishes late.
                complition.Action(new WebError {WebErrorType = WebErrorType.ConnectionFaild}, null);
                _complitions.Remove(complition);
            }
        }
    }

    protected virtual void OnConnectionStatusChanged()
    {
        if (ConnectionStatusChanged != null)
        {
            ConnectionStatusChanged(this, EventArgs.Empty);
        }
    }

    public static bool ServerCertificateValidationCallback(Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // Accepts a certificate only when the platform reported no policy errors for it.
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
