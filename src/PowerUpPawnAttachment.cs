/*
 * Actor that runs the Unity lifecycle and reports its ForwardTransform as forward-transform info,
 * with its Pawn as the base renderable. It returns null while no Pawn is set, and IsScalable is
 * always true.
 */
using UnityEngine;

public class PowerUpPawnAttachment : Actor, IRenderable
{
    public Pawn Pawn { get; set; }
    public Transform ForwardTransform { get; set; }

    private void Start()
	{
	    BeginPlay();
	}

	private void Update()
	{
	    InternalTick();
	}

	private void OnDestroy()
	{
	    EndPlay();
	}

	public ForwardTransformInfo GetForwardTransformInfo()
	{
	    if (Pawn == null) return null;

	    return new ForwardTransformInfo
	    {
	        BaseRenderable = Pawn,
            ForwardTransforms = new[] { ForwardTransform }
	    };
	}

	public bool IsScalable
	{
	    get { return true; }
	}
}
