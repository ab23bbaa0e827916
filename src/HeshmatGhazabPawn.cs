/*
 * Boss pawn with a rush mode switched through IsInRush. Turning rush on drops the fixed velocity,
 * raises MaxSpeed to RushMaxSpeed and swaps the move animations. Turning it off restores the
 * MaxSpeed saved in BeginPlay. The duration, acceleration and cooldown fields are read by the AI
 * controller. At sequence index 4 the pawn plays a random clip from its last-scene audio.
 */
using Audio;
using UnityEngine;

public class HeshmatGhazabPawn : RegularBossPawn
{
    /// <summary>
    /// One clip is picked at random when sequence 4 plays.
    /// </summary>
    public AudioData[] BabakaramLastSceneAudio;
    public string RushMoveAnimation;
    public string RushReverseMoveAnimation;
    public float RushDuration;
    public float RushMaxSpeed;
    public float RushAcceleration;
    /// <summary>
    /// Read by the AI controller as the seconds between rush hits.
    /// </summary>
    public float RushAttackAttackCoolDown;

    public HeshmatGhazabPawn()
    {
    }

    private bool _isInRush;
    /// <summary>
    /// Recorded in BeginPlay and restored whenever rush is turned off.
    /// </summary>
    private float _lastMaxSpeed;

    public bool IsInRush
    {
        get { return _isInRush; }
        // No change check: setting false without a prior rush still forces FixedVelocity true and
        // resets MaxSpeed.
        set
        {
            _isInRush = value;

            if (_isInRush)
            {
                FixedVelocity = false;
                MaxSpeed = RushMaxSpeed;
            }
            else
            {
                FixedVelocity = true;
                MaxSpeed = _lastMaxSpeed;
            }
        }
    }

    public override void InventoryInitialized()
    {
        base.InventoryInitialized();
    }

    protected override string GetMovingAnimationName()
    {
        if (!IsInRush)
            return base.GetMovingAnimationName();
        return RushMoveAnimation;
    }

    protected override string GetReverseMovingAnimationName()
    {
        if (!IsInRush)
            return base.GetReverseMovingAnimationName();
        return RushReverseMoveAnimation;
    }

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
        // The normal speed is saved before the base BeginPlay runs.
        _lastMaxSpeed = MaxSpeed;
        base.BeginPlay();
    }

    public override void BabakaramSequencePlaying(int sequenceIndex)
    {
        base.BabakaramSequencePlaying(sequenceIndex);
        // Skips the audio when no clips are assigned.
        if (sequenceIndex == 4 && BabakaramLastSceneAudio != null)
        {
            ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
                                                         {
                                                             Actor = Controller,
                                                             AudioData = this.Random(BabakaramLastSceneAudio),
                                                             GameCategory = AudioGameCategory.HeshmatGhazabBabakaramLastScene
                                                         });
        }
    }
}
