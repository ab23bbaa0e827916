/*
 * Actor for the thrown mustache piece; it runs the lifecycle and renders as scalable with default
 * forward transform info.
 */
using UnityEngine;

public class MustachWeaponPart : Actor, IRenderable
{
    private void Start()
    {
        BeginPlay();
    }

    private void Update()
    {
        InternalTick();
    }
    
    void OnDestroy()
    {
        EndPlay();
    }

    public ForwardTransformInfo GetForwardTransformInfo()
    {
        return new ForwardTransformInfo();
    }

    public bool IsScalable { get { return true; } }
}
