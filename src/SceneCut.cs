/*
 * Tracks one segment of a level: its info, index and start position, the camera movements built
 * from that info, and the game objects spawned into it. Dispose destroys those objects. The
 * segment's width is the camera width times the movement count. Other code fills in spawn, boss
 * and power-up state through the public setters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using UnityEngine;

#region using

#endregion

public class SceneCut : IDisposable
{
    #region Fields

    private readonly List<GameObject> _sceneCutElements = new List<GameObject>();

    private readonly MainCamera _camera;

    #endregion Fields

    #region Constructors

    public SceneCut(MainCamera camera, SceneCutInfo info, int sceneIndex, float startPoint)
    {
        Info = info;
        SceneIndex = sceneIndex;
        StartPoint = startPoint;

        _camera = camera;
        if (info.CameraMovementInfos != null && info.CameraMovementInfos.Length > 0)
        {
            // Each movement resolves its enemy ids against the shared thug info. With no movement
            // infos, CameraMovements stays null.
            CameraMovements = info.CameraMovementInfos.Select(movementInfo => new CameraMovement(movementInfo, InfoResolver.ThugInfo)).ToArray();
        }

        PowerUps = new List<PowerUp.IPowerUp>();
    }

    #endregion Constructors

    #region Properties

    public float Size
    {
        get
        {
            // A cut with three movements and a camera 20 units wide spans 60 units; null movements
            // give 0.
            return CameraMovements == null ? 0 : _camera.Width() * CameraMovements.Length;
        }
    }

    public SceneCutInfo Info { get; private set; }

    public int SceneIndex { get; private set; }

    public float StartPoint { get; private set; }

    #endregion Properties

    #region Public Methods

    public void AddSceneCutElement(GameObject element)
    {
        _sceneCutElements.Add(element);
    }

    public void Dispose()
    {
        // Only destroys the objects; the list keeps its references afterwards.
        foreach (var gameObjectElement in _sceneCutElements)
            UnityEngine.Object.Destroy(gameObjectElement);
    }

    #endregion Public Methods

    #region Others

    public PickWindow PickWindow { get; set; }

    public CameraMovement[] CameraMovements { get; set; }

    public bool NextSceneCutGenerated { get; set; }

    public int RemainingEnemy { get; set; }

    public List<PowerUp.IPowerUp> PowerUps
    {
        get; private set;
    }

    public bool IsBossScene { get; set; }

    public AiCharacterInfo[] PossibleCharacters { get; set; }

    #endregion Others
}
