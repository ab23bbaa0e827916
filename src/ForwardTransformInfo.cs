/*
 * Holds a renderable together with an array of related transforms.
 */
using UnityEngine;

public class ForwardTransformInfo {
    public IRenderable BaseRenderable { get; set; }
    public Transform[] ForwardTransforms { get; set; }
}
