/*
 * Defines move-to cancellation reasons and latent task callbacks, with or without context.
 */
using UnityEngine;

public enum MoveToFinishType
{
    Canceled,
    CanceledByAnotherMoveTo,
    CanceledByEndPlay
}

public delegate void LatentTastCallback<in T>(T latentTaskContext);
public delegate void LatentTastCallback();
