// Stand-in for Unity's Android side (AndroidJavaObject/Class/Proxy, Handheld): logs each call, returns the type's default
// (a Java object result is a stand-in object that logs its calls likewise).
namespace UnityEngine
{
    public class AndroidJavaObject : System.IDisposable
    {
        protected readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; Log("new", args); }
        AndroidJavaObject(string className, bool quiet) { this.className = className; }
        T Result<T>(string member) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(className + "." + member, true) : default;
        protected void Log(string member, object[] args) => Debug.Log($"{GetType().Name}({className}).{member}({string.Join(", ", args ?? new object[0])})");
        public void Call(string methodName, params object[] args) => Log(methodName, args);
        public T Call<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }
        public void CallStatic(string methodName, params object[] args) => Log(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) { Log(methodName, args); return Result<T>(methodName); }
        public T GetStatic<T>(string fieldName) { Log(fieldName, null); return Result<T>(fieldName); }
        /// <summary>
        /// Empty body: no Java reference is held here, whereas Unity's Dispose releases the wrapped
        /// Java object.
        /// </summary>
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
    /// <summary>Java would call the proxy's methods by name; nothing calls them here.</summary>
    public class AndroidJavaProxy
    {
        protected AndroidJavaProxy(string javaInterface) { }
    }

    public enum FullScreenMovieControlMode { Full }
    public enum FullScreenMovieScalingMode { AspectFit = 1 }
    public static class Handheld
    {
        public static void Vibrate() => Debug.Log("Handheld.Vibrate");
        /// <summary>
        /// No movie is shown and false is always returned, whereas Unity plays the movie full
        /// screen on the device.
        /// </summary>
        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        { Debug.Log($"Handheld.PlayFullScreenMovie: {path}"); return false; }
    }
}
