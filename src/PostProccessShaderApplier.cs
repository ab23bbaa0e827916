using UnityEngine;

public class PostProccessShaderApplier : MonoBehaviour
{
    public Material[] Materials;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Every material blits from the same source into destination, so each pass overwrites the last
    /// and only the final material's output remains.
    /// </summary>
    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // No materials means the image passes through unchanged.
        if (Materials.Length == 0)
        {
            Graphics.Blit(source, destination); //copy source into destination
            return;
        }
        foreach (Material m in Materials)
            Graphics.Blit(source, destination, m); //copy source into destination, using the specified material
    }
}
