/*
 * Component kept next to a PlayerController that lazily finds the main camera and plays camera
 * shakes. PlayCameraShake waits out the shake's delay through the timeout service, then arms it.
 * CalculateCameraPosition drives each armed shake: it samples the shake's curves into the camera
 * offset and zoom ratio and advances the shake clock. It returns the position it was given
 * unchanged.
 */
using System;
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    private MainCamera _camera;
    private PlayerController _playerController;

    public MainCamera Camera
    {
        // Looks up the object named "Main Camera" on first access only and caches the result.
        get { return _camera ?? (_camera = GameObject.Find("Main Camera").GetComponent<MainCamera>()); }
    }

    public Pawn Pawn
    {
        get { return PlayerController.Pawn; }
    }

    public PlayerController PlayerController
    {
        get { return _playerController ?? (_playerController = GetComponent<PlayerController>()); }
    }

    public virtual void InitializeCamera()
    {
    }

    public virtual Vector3 CalculateCameraPosition(Vector3 currentPosition)
    {
        if (_currentCameraShake != null)
        {
            Camera.CameraOffset = new Vector3(
                _currentCameraShake.X.Evaluate(_cameraShakeTime),
                _currentCameraShake.Y.Evaluate(_cameraShakeTime));
            Camera.OrthographicRatio = _currentCameraShake.ZoomRatio.Evaluate(_cameraShakeTime);
            _cameraShakeTime += Time.deltaTime;
            // For example, with Duration 0.5 the shake is cleared on the first call where the
            // elapsed time reaches 0.5.
            if (_cameraShakeTime >= _currentCameraShake.Duration)
            {
                _currentCameraShake = null;
                _cameraShakeTime = 0;
            }
        }
        return currentPosition;
    }

    private CameraShake _currentCameraShake;
    private float _cameraShakeTime;

    public void PlayCameraShake(CameraShake cameraShake)
    {
        // A shake that arrives while another is playing replaces it once its own delay ends,
        // restarting from time 0.
        ServiceLocator.Resolve <ITimeOutService>().TimeOut(TimeSpan.FromSeconds(cameraShake.DelayTime)).Then(() =>
        {
            _cameraShakeTime = 0;
            _currentCameraShake = cameraShake;
        });
    }
}
