/*
 * Runs a delayed horizontal throw for a boss weapon. Trigger waits 600 ms, then detaches the
 * weapon from its parent, shows the "Chuck" child and saves the parent and scale. Tick then moves
 * the weapon along ThrowCurve for ThrowDuration seconds, spinning it and hitting the player at
 * most once per throw. When the time runs out, Tick restores the saved parent and scale;
 * DeActivate does the same if the throw is cut short. The owning pawn, cast to NazemAdasiPawn, is
 * told when a throw starts and when it ends.
 */
#region Usings

using System;
using UnityEngine;

#endregion

// ReSharper disable once CheckNamespace
public class ChuckWeapon : RegularBossWeapon
{
    #region Public

    /// <summary>
    /// Used for moving parabul
    /// </summary>
    public AnimationCurve ThrowCurve;

    /// <summary>
    /// Used for move parabul duration
    /// </summary>
    public float ThrowDuration;

    /// <summary>
    /// Replaces the weapon's scale on every throw tick; the scale saved at throw start is put back
    /// when the throw ends.
    /// </summary>
    public Vector3 DetachScale;
    /// <summary>
    /// Damage info sent to the player on the first bounds overlap of a throw.
    /// </summary>
    public Info.AttackInfo AttackInfo;

    #endregion

    #region Private

    /// <summary>
    /// Found in BeginPlay and visible only while a throw is running.
    /// </summary>
    private GameObject _chuckGameObject;
    /// <summary>
    /// Saved when the throw starts, so that both ending paths can restore the weapon under its old
    /// parent.
    /// </summary>
    private Vector3 _lastScale;
    private Transform _lasTransform;
    /// <summary>
    /// Set after the first hit and cleared when the throw ends, so each throw deals damage at most
    /// once.
    /// </summary>
    private bool _isAttackInRound;
    /// <summary>
    /// Seconds since the throw began; it is both the ThrowCurve input and the value tested against
    /// ThrowDuration.
    /// </summary>
    private float _animationPosition;
    /// <summary>
    /// X component of the controller's rotation quaternion, read at throw start; it multiplies the
    /// curve value, so its sign sets the throw direction and its size scales the reach.
    /// </summary>
    private float _throwDirection;

    #endregion

    #region Members

    public ChuckWeapon()
    {
    }

    public override void Trigger(int index)
    {
        // Ignores triggers while a throw is running; the flag is set only once the delayed
        // callback runs.
        if (IsTriggered) return;

        SetTimer(TimeSpan.FromMilliseconds(600), () =>
                                                 {
                                                     IsTriggered = true;
                                                     _lastScale = transform.localScale;
                                                     _lasTransform = transform.parent;
                                                     // Unparenting makes the later world-position writes
                                                     // independent of the pawn's movement.
                                                     transform.parent = null;
                                                     _animationPosition = 0;
                                                     transform.position = PawnAttachmentBoneTransform.position;
                                                     _throwDirection = Pawn.Controller.transform.rotation.x;
                                                     _chuckGameObject.SetActive(true);
                                                     // Lets the pawn react to the start of the throw.
                                                     Pawn.Cast<NazemAdasiPawn>().OnChuckTriggered();
                                                 }, true);
    }

    #endregion


    #region Overriden methods

    public override void DeActivate()
    {
        // Only a running throw needs undoing before the base deactivation.
        if (IsTriggered)
        {
            _chuckGameObject.SetActive(false);
            IsTriggered = false;
            transform.parent = _lasTransform;
            transform.localScale = _lastScale;
            _isAttackInRound = false;
            Pawn.Cast<NazemAdasiPawn>().OnChuckTriggerFinished();
        }

        base.DeActivate();
    }

    #endregion

    #region UnityEvents

    void Start()
    {
        BeginPlay();
    }

    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }

    protected override void BeginPlay()
    {
        // The child named "Chuck" stays hidden until a throw starts.
        _chuckGameObject = transform.FindChildRecursive("Chuck").gameObject;
        _chuckGameObject.SetActive(false);
    }

    protected override void Tick()
    {
        base.Tick();

        if (IsTriggered)
        {
            _animationPosition += Time.deltaTime;

            // For example, with ThrowDuration 1.2 at 60 fps the throw lasts about 72 ticks.
            if (_animationPosition >= ThrowDuration)
            {
                IsTriggered = false;
                transform.parent = _lasTransform;
                transform.localScale = _lastScale;
                _isAttackInRound = false;
                _chuckGameObject.SetActive(false);
                Pawn.Cast<NazemAdasiPawn>().OnChuckTriggerFinished();
            }
            else
            {
                // Spins 45 degrees on each frame, so the spin rate depends on the frame rate.
                transform.Rotate(new Vector3(0, 0, 1), 45);
                // X is the bone x plus direction times curve value; for example bone 5, direction
                // 0.5 and curve 4 give 7. With no parent, localPosition equals the world position,
                // so y and z keep their throw-start values.
                transform.position = new Vector3(PawnAttachmentBoneTransform.position.x + _throwDirection * ThrowCurve.Evaluate(_animationPosition), transform.localPosition.y, transform.localPosition.z);
                transform.localScale = DetachScale;

                if (!_isAttackInRound)
                {
                    BasePawn pawn = GameInfo.PlayerController.Pawn as BasePawn;
                    if (pawn != null)
                    {
                        // A bounds overlap with the player's pawn counts as the hit.
                        if (Bounds3D.Intersects(pawn.Bounds3D))
                        {
                            _isAttackInRound = true;
                            pawn.ApplyDamage(new BaseDamageInfo { AttackInfo = AttackInfo, CauseBy = Pawn.Controller, CauseWith = this });
                        }
                    }
                }
            }
        }
    }


    #endregion
}
