/*
 * Brick actor driven by Unity callbacks through the shared BeginPlay, InternalTick and EndPlay
 * lifecycle. As a renderable, it names the player pawn and its child whose name starts with
 * "switch_RHand_Fist|" as forward transform, and reports itself scalable.
 */
using UnityEngine;

public class Brick : Actor, IRenderable
{
    #region Unity methods
    // Use this for initialization
    private void Start()
    {
        BeginPlay();
        
    }
    
    // Update is called once per frame
    private void Update()
    {
        InternalTick();
    }

    private void OnDestroy()
    {
        EndPlay();
    }
    #endregion
    
    public ForwardTransformInfo GetForwardTransformInfo()
    {
        return new ForwardTransformInfo { 
                                        BaseRenderable = GameInfo.PlayerController.Pawn,
                                        ForwardTransforms = new[] { GameInfo.PlayerController.Pawn.transform.FindChildStartWithRecursive("switch_RHand_Fist|") }
                                        };
    }

    public bool IsScalable { get { return true; } }
}
