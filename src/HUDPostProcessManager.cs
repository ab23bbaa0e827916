/*
 * Renders the camera image through a black-and-white shader material while IsActive is true and
 * copies it unchanged otherwise; Start creates the material.
 */
using UnityEngine;

public class HUDPostProcessManager:MonoBehaviour
{
    #region Instance Members

    private Material _material;

    #endregion

    #region Properties

    public bool IsActive { get; set; }

    #endregion

    #region Event Handlers

    private void Start()
    {
        _material=new Material(Shader.Find("Thug/BlackAndWhite"));
    }

    private void Update()
    {
    }

    private void OnRenderImage(RenderTexture source,RenderTexture destination)
    {
        if (IsActive)
            Graphics.Blit(source, destination, _material);
        else
        {
            Graphics.Blit(source, destination);
        }
    }

    #endregion
}
