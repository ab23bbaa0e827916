/*
 * Wraps an orthographic Unity camera for 2D views. When the camera is assigned it records the
 * aspect and base orthographic size. It places the camera at a logical position plus an offset,
 * zooms by a ratio of the base size, and works out view extents, bounds and visibility from the
 * recorded values. It also maps world points into the HUD UIRoot's coordinates. Camera must be
 * assigned before Position or OrthographicRatio is set, and Start must run before
 * GetNGuiScreenPosition is used.
 */
using System;
using UnityEngine;

public class MainCamera : MonoBehaviour {

    private UIRoot _uiRoot;
    private Camera _camera;
    private Vector3 _position;
    private float _orthographicRatio = 1.0f;

    public Vector3 CameraOffset { get; set; }

    /// <summary>
    /// The setter records the camera's size at that moment as the base size, so OrthographicRatio
    /// always scales from this value and not from the current zoom.
    /// </summary>
    public Camera Camera
    {
        get { return _camera; }
        set { _camera = value;
              Aspect = value.aspect; 
              OrthographicSize = value.orthographicSize;
        }
    }

    /// <summary>
    /// The stored value leaves out CameraOffset, while the camera transform gets value plus
    /// CameraOffset. Boundary and IsInCameraView use the stored value.
    /// </summary>
    public Vector3 Position
    {
        get{ return _position; }
        set { _position = value; SetCameraMainPosition(value);}
    }

    private void SetCameraMainPosition(Vector3 value)
    {
        Camera.transform.position = value + CameraOffset;
    }

    public float Aspect { get; private set; }
    public float OrthographicSize { get; private set; }

    public float OrthographicRatio
    {
        get { return _orthographicRatio;}
        set 
        { 
            _orthographicRatio = value; 
            // Base size 5 with ratio 2 gives 10, and setting ratio 1 afterwards gives 5 again, so
            // repeated sets do not build on each other. The extent methods below use the recorded
            // base size.
            _camera.orthographicSize = OrthographicSize*OrthographicRatio;
        }
    }

    void Start()
    {
        _uiRoot = GameObject.Find("HUD UI Root").GetComponent<UIRoot>();
    }

    public float HalfWidth()
    {
        return Aspect * OrthographicSize;
    }

    public float HalfHeight()
    {
        return OrthographicSize;
    }

    public float Width()
    {
        return Aspect*OrthographicSize*2;
    }

    public float Height()
    {
        return OrthographicSize*2;
    }

    public Boundary Boundary()
    {
        var halfHeight = HalfHeight();
        var halfWidth = HalfWidth();
        return new Boundary{Bottom = Position.y - halfHeight, Top = Position.y + halfHeight, Left = Position.x - halfWidth, Right = Position.x + halfWidth};
    }

    public bool IsInCameraView(Vector3 position)
    {
        return Math.Abs(position.x - Position.x) <= HalfWidth() && Math.Abs(position.y - Position.y) <= HalfHeight();
    }

    /// <summary>
    /// Takes the offset from the camera transform, offset included, and scales it so a point one
    /// half-width away maps to manualWidth. With HalfWidth 8 and manualWidth 1024, a point 4 units
    /// to the right maps to x = 512.
    /// </summary>
    public Vector3 GetNGuiScreenPosition(Vector3 position)
    {
        var cameraX = Camera.transform.position.x;
        var cameraY = Camera.transform.position.y;
        var newPosition = new Vector3(position.x - cameraX, position.y - cameraY);
        return new Vector3(newPosition.x*_uiRoot.manualWidth/HalfWidth(), newPosition.y*_uiRoot.manualHeight/HalfHeight());
    }
}
