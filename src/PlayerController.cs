using System;
using UnityEngine;

/// <summary>
/// The player's controller. On possessing a pawn it sets up the camera manager named by
/// CameraManagerClass and the HUD, then moves the main camera every frame.
/// </summary>
public class PlayerController : Controller
{
    private MainCamera _camera;
    private CameraManager _cameraManager;

    public string CameraManagerClass { get; set; }

    public MainCamera Camera
    {
        get
        {
            if (_camera == null)
            {
                _camera = FindObjectOfType<MainCamera>();
            }
            return _camera;
        }
    }

    public HUD HUD { get; private set; }

    /// <summary>
    /// The camera manager is added to this object (it finds the controller there). The HUD is the
    /// one in the scene, or a new BaseHUD when the scene has none.
    /// </summary>
    public override void PawnPossed(Pawn pawn)
    {
        base.PawnPossed(pawn);
        if (_cameraManager == null)
        {
            _cameraManager = (CameraManager)gameObject.AddComponent(Type.GetType(CameraManagerClass));
            HUD = FindObjectOfType<HUD>() ?? gameObject.AddComponent<BaseHUD>();
        }
        _cameraManager.InitializeCamera();
        HUD.InitializeHUD();
    }

    public override void PawnDied(Controller causer)
    {
        base.PawnDied(causer);
        GameInfo.PawnDied(causer);
    }

    protected override void Tick()
    {
        base.Tick();
        if (_cameraManager != null)
        {
            Camera.Position = _cameraManager.CalculateCameraPosition(Camera.Position);
        }
    }
}
