using System;
using Task;
using UnityEngine;

/// <summary>
/// Owns one pawn. Its transform.rotation.x holds the facing (1 right, -1 left), so a controller
/// lives on its own GameObject.
/// </summary>
public class Controller : Actor
{
    private ErrorDeferred<MoveToFinishType> _moveToDeferred;
    private Vector3 _moveToTarget;

    public Pawn Pawn { get; private set; }

    public static Controller CreateControllerAndPosse(string controllerClassName, Pawn pawn)
    {
        return CreateControllerAndPosse(Type.GetType(controllerClassName), pawn);
    }

    /// <summary>
    /// Creates the controller facing right, possesses the pawn at once and registers AI controllers
    /// with the game info.
    /// </summary>
    public static Controller CreateControllerAndPosse(Type controllerType, Pawn pawn)
    {
        var controller = CreateController(controllerType);
        controller.Posse(pawn);
        var aiController = controller as AiController;
        if (aiController != null)
        {
            controller.GameInfo.RegisterAiController(aiController, true);
        }
        return controller;
    }

    public static Controller CreateController(Type controllerType)
    {
        var controller = (Controller)new GameObject(controllerType.Name).AddComponent(controllerType);
        controller.transform.rotation = new Quaternion(1, 0, 0, 0);
        return controller;
    }

    public void Posse(Pawn pawn)
    {
        Pawn = pawn;
        PawnChanged(pawn);
        pawn.Posse(this);
        PawnPossed(pawn);
    }

    public virtual void PawnPossed(Pawn pawn)
    {
    }

    protected virtual void PawnChanged(Pawn pawn)
    {
    }

    public virtual void PawnDied(Controller causer)
    {
        StopMoveTo(MoveToFinishType.Canceled);
    }

    /// <summary>
    /// Walks the pawn to the target's x and y. Resolves on arrival; rejects with the reason when
    /// cancelled, replaced by another MoveTo, or when the controller or its pawn goes away.
    /// </summary>
    public ErrorPromise<MoveToFinishType> MoveTo(Vector3 target)
    {
        StopMoveTo(MoveToFinishType.CanceledByAnotherMoveTo);
        _moveToDeferred = new ErrorDeferred<MoveToFinishType>();
        _moveToTarget = target;
        return _moveToDeferred.Promise();
    }

    public void CancelMoveTo()
    {
        StopMoveTo(MoveToFinishType.Canceled);
    }

    protected override void Tick()
    {
        base.Tick();
        if (_moveToDeferred == null)
        {
            return;
        }
        if (Pawn == null)
        {
            StopMoveTo(MoveToFinishType.Canceled);
        }
        else if ((Vector2)Pawn.transform.position == (Vector2)_moveToTarget)
        {
            var deferred = _moveToDeferred;
            _moveToDeferred = null;
            Pawn.CancelMoveTo();
            deferred.Resolve();
        }
        else
        {
            Pawn.MoveToTarget(_moveToTarget);
        }
    }

    protected override void EndPlay()
    {
        StopMoveTo(MoveToFinishType.CanceledByEndPlay);
        var aiController = this as AiController;
        if (aiController != null && GameInfo != null)
        {
            GameInfo.RegisterAiController(aiController, false);
        }
        base.EndPlay();
    }

    private void StopMoveTo(MoveToFinishType reason)
    {
        if (_moveToDeferred == null)
        {
            return;
        }
        var deferred = _moveToDeferred;
        _moveToDeferred = null;
        if (Pawn != null)
        {
            Pawn.CancelMoveTo();
        }
        deferred.Reject(reason);
    }
}
