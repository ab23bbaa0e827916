// Does Unity's part of the first scene: its named objects with blank art and LevelTransition, then frames
// until the next scene loads. Data folder: the first argument, or ./game-data.
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "game-data");
var root = new GameObject("UI Root");
root.AddComponent<UIRoot>();
root.AddComponent<UIPanel>();
T Widget<T>(string name) where T : Component
{
    var g = new GameObject(name);
    g.transform.parent = root.transform;
    return g.AddComponent<T>();
}
var label = Widget<UILabel>("ProgressLabel");
var bar = Widget<UIProgressBar>("LoaderBackground");
bar.backgroundWidget = bar.gameObject.AddComponent<UISprite>();
Widget<UITexture>("Logo").mainTexture = new Texture2D(512, 256);
Widget<UITexture>("Logo_Back").mainTexture = new Texture2D(512, 256);
new GameObject("LevelTransition").AddComponent<LevelTransition>();

for (var end = DateTime.Now.AddSeconds(30); SceneManager.GetActiveScene().name == "" && DateTime.Now < end; Thread.Sleep(5))
    EngineLoop.Frame();
foreach (var line in Debug.Logs)
    Console.WriteLine(line);
Console.WriteLine($"Loaded {label.text}%, scene: {SceneManager.GetActiveScene().name}, data: {Application.persistentDataPath}");
return Debug.Exceptions.Count == 0 && SceneManager.GetActiveScene().name != "" ? 0 : 1;
