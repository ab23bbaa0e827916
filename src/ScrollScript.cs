/*
 * Moves this object along x in proportion to how far the main camera has moved since Start.
 */
using UnityEngine;


public class ScrollScript : MonoBehaviour
{
    private MainCamera _camera;
    public MainCamera Camera
    {
        get { return _camera ?? (_camera = GameObject.Find("Main Camera").GetComponent<MainCamera>()); }
    }

    public float speed;
    private float _oldXPosition;
    private float _cameraXOffset;

    void Start()
    {
        _oldXPosition = transform.position.x;
    }

    // Update is called once per frame
    void Update()
    {
        _cameraXOffset = (Camera.Position.x - _oldXPosition);
        // With speed 0.5 and the camera 10 units past its start, x becomes 5; y and z are always
        // reset to 0.
        transform.position = new Vector3(_cameraXOffset * speed, 0, 0);
    }

}
