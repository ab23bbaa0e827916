/*
 * Computes the camera position on each frame for a side-scrolling view. An initialized power
 * action takes over entirely; otherwise x follows the player pawn smoothly, never falls below the
 * base calculation's x and stops at the scene's right edge.
 */
using UnityEngine;

public class BaseCameraManager : CameraManager
{
    private float _cameraToSceneXVelocity;
    private float _currentSceneXposition;
    private bool _isCameraLockOnPlayer;

  public override void InitializeCamera()
  {
    base.InitializeCamera();
    Camera.Position = new Vector3(Pawn.transform.position.x, Camera.Position.y, Camera.Position.z);
    _isCameraLockOnPlayer = true;
  }

  public override Vector3 CalculateCameraPosition(Vector3 currentPosition)
    {
        currentPosition = base.CalculateCameraPosition(currentPosition);
        var powerAction = FindObjectOfType<BasePowerAction>();
        if (powerAction != null && powerAction.IsInitialized)
        {
            return powerAction.CalculateCameraPosition(currentPosition);    
        }

        if (Pawn == null)
        {
            return currentPosition;
        }

        // SmoothDamp with a 0.3 second smoothing time makes the camera trail the pawn;
        // _cameraToSceneXVelocity carries the damping velocity from one frame to the next.
        if (_isCameraLockOnPlayer)
        {
            _currentSceneXposition = Mathf.SmoothDamp(_currentSceneXposition, Pawn.transform.position.x,
              ref _cameraToSceneXVelocity, 0.3f);
        }

        if (currentPosition.x > _currentSceneXposition)
        {
            _currentSceneXposition = currentPosition.x;
        }

        // Keeps the camera's right edge inside the scene: a SceneXLimit of 100 and a half width of
        // 8 cap x at 92. The returned y is always 0.
        var rightLimit = Pawn.GameInfo.LevelInfo.SceneCutSpawner.SceneXLimit - Camera.HalfWidth();
        if (_currentSceneXposition > rightLimit)
        {
            _currentSceneXposition = rightLimit;
        }

        return new Vector3(_currentSceneXposition, 0f, currentPosition.z);
    }
}
