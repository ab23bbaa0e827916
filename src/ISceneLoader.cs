/*
 * Loads scenes by name, optionally with a context, and reports load status back.
 */
using System;

public interface ISceneLoader
{
    event EventHandler RequestExit;
    bool IsReturnActive { get; set; }
    void LoadScene(string sceneName);
    Task.ComplitionPromise<object> LoadSceneEx(string sceneName, object context = null);
    object ResolveLastLoadExContext();
    /// <summary>
    /// Reports whether the load succeeded, with an optional context.
    /// </summary>
    void ResolveSceneStatus(bool secceded, object context = null);
}
