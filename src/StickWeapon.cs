/*
 * A player melee stick that flies out and back when a swing misses. If a swing hits no enemy and
 * no flight is pending, a timer 310 ms later detaches the stick. It then follows a three-point
 * curve 20 units out in the facing direction and back to the attachment bone over 3 seconds.
 * During the flight each AI pawn whose bounds it touches is damaged once, with one sound per frame
 * that has a hit. When the flight time ends, or on DeActivate, the parent, scale, local position
 * and "stand" animation are restored. While detached, the attack animation is overridden and
 * IsAttachToPawn reports false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using UnityEngine;

// ReSharper disable InvokeAsExtensionMethod

public class StickWeapon : MeleeWeapon<Info.StickPurchasableItem, Info.StickPurchasableLevelInfo>
{
    #region Variables

    /// <summary>
    /// Applied on every flight tick, replacing the scale.
    /// </summary>
    public Vector3 DetachScale;

    private Vector3 _lastLocalPosition;
    private CurveManager _curveManager;
    private float _stickDuration;
    private float _stickTimer;
    /// <summary>
    /// World-scale sizes without sign, captured in BeginPlay and written back as localScale on
    /// detach and reattach.
    /// </summary>
    private Vector3 _scale;
    private Transform _lasTransform;
    /// <summary>
    /// Used as a set of the controllers hit in the current flight; cleared when a flight starts and
    /// ends.
    /// </summary>
    private Dictionary<Controller, Controller> _attackedAi = new Dictionary<Controller, Controller>();

    #endregion

    #region Members

    public StickWeapon()
    {
        Attached = true;
        // Flight length is 3 seconds.
        _stickDuration = 3;
    }

    public bool Attached { get; private set; }

    /// <summary>
    /// Set when a miss schedules a detach and cleared on reattach, so only one detach can be
    /// pending at a time.
    /// </summary>
    public bool DetachAttachStarted { get; set; }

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
        // Deferred through InvokeLater. Abs removes the mirror sign, so a lossyScale of (-1,1,1)
        // is stored as (1,1,1).
        InvokeLater(() => { _scale = new Vector3(Mathf.Abs(transform.lossyScale.x), Mathf.Abs(transform.lossyScale.y), Mathf.Abs(transform.lossyScale.z)); });
        base.BeginPlay();
        AnimationHelper.PlayAnimation("stand", true);
    }
    #endregion

    /// <summary>
    /// Leaves the base idle animation unplayed.
    /// </summary>
    public override void PlayIdleAnimation()
    {
        // Nothing
    }

    public override void DeActivate()
    {
        // A deactivation mid-flight puts the stick back before the base runs.
        if (!Attached)
        {
            _attackedAi.Clear();
            transform.parent = _lasTransform;
            transform.localScale = _scale;
            Attached = true;
            DetachAttachStarted = false;
            transform.localPosition = _lastLocalPosition;
            AnimationHelper.PlayAnimation("stand", true);
        }

        base.DeActivate();
    }

    protected override void Tick()
    {
        base.Tick();

        if (!Attached)
        {
            // Advances the flight clock; the flight ends once it reaches 3 seconds.
            _stickTimer += Time.deltaTime;
            if (_stickTimer >= _stickDuration)
            {
                transform.parent = _lasTransform;
                transform.localScale = _scale;
                Attached = true;
                DetachAttachStarted = false;
                transform.localPosition = _lastLocalPosition;
                AnimationHelper.PlayAnimation("stand", true);
                _attackedAi.Clear();
            }
            else
            {
                // The end point follows the bone on every frame, so the stick returns to wherever
                // the pawn is now.
                _curveManager.CurvePoints[2] = PawnAttachmentBoneTransform.position;
                // The curve parameter runs from 0 to 1; at 1.5 s of 3 it is 0.5, the middle of the
                // curve.
                transform.position = _curveManager.GetValue(_stickTimer / _stickDuration);
                transform.localScale = DetachScale;

                bool attackHappened = false;

                foreach (AiController controller in GameInfo.AiControllers)
                {
                    BasePawn pawn = controller.Pawn as BasePawn;
                    if (pawn != null)
                    {
                        if (Bounds3D.Intersects(pawn.Bounds3D))
                        {
                            // Pawns already hit in this flight are skipped.
                            if (_attackedAi.ContainsKey(controller)) continue;
                            _attackedAi.Add(controller, controller);
                            controller.Pawn.ApplyDamage(new BaseDamageInfo { AttackInfo = ResolveAttackInfo(), CauseBy = Pawn.Controller, CauseWith = this });
                            attackHappened = true;
                        }
                    }
                }

                // One sound per frame, however many pawns were hit in it.
                if (attackHappened)
                    ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                                                                 {
                                                                     Actor = this,
                                                                     AudioData = this.Random(TriggerSound),
                                                                     GameCategory = AudioGameCategory.Attack
                                                                 });
            }
        }
    }

    protected override void EnemyCountAffectedByMelleAttack(Controller[] enemies)
    {
        // A swing that hits something plays its sound and never detaches.
        if (enemies.Length > 0)
            PlayTriggerSound(enemies);

        if (enemies.Length == 0 && !DetachAttachStarted)
        {
            // A Unity object converts to true while it is not destroyed, so this sets the flag to
            // true.
            DetachAttachStarted = (bool)transform;

            SetTimer(TimeSpan.FromMilliseconds(310), () =>
            {
                // Control points are the bone, a point 20 units to the side and the bone again.
                // The side is +20 when the controller's rotation x is above 0, otherwise -20.
                _curveManager = new CurveManager(new[]
                                                     {
                                                         PawnAttachmentBoneTransform.position,
                                                         new Vector3(PawnAttachmentBoneTransform.position.x + (Pawn.Controller.transform.rotation.x > 0 ? 20 : -20), PawnAttachmentBoneTransform.position.y, PawnAttachmentBoneTransform.position.z),
                                                         PawnAttachmentBoneTransform.position
                                                     });
                _attackedAi.Clear();
                Attached = false;
                // The parent and local position are saved so that reattaching puts the stick back
                // exactly.
                _lasTransform = transform.parent;
                _lastLocalPosition = transform.localPosition;
                transform.parent = null;
                transform.localScale = _scale;
                _stickTimer = 0;
                AnimationHelper.PlayAnimation("rotate", true);
            }, true);
        }
    }

    public override string OverrideAttackAnimation(BasePawn pawn, int triggerIndex)
    {
        if (!Attached)
        {
            // Uses the first attachment listing this pawn's code and returns its first extra
            // animation when it has one, otherwise an empty string.
            PawnWeaponAttachment attachment = PawnWeaponAttachments.FirstOrDefault(attachmentItem => attachmentItem.PawnCodeNames.Contains(pawn.CharacterInfo.Code));
            if (attachment != null && attachment.CharacterExtraAttackAnimations != null
                  && attachment.CharacterExtraAttackAnimations.Length > 0
                  && !string.IsNullOrEmpty(attachment.CharacterExtraAttackAnimations[0]))
                return attachment.CharacterExtraAttackAnimations[0];

            return string.Empty;
        }

        return base.OverrideAttackAnimation(pawn, triggerIndex);
    }

    protected override bool IsAttachToPawn()
    {
        // Reports detached during a flight.
        return Attached;
    }
}
