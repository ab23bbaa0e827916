/*
 * Boss pawn with a rush mode. Switching it on drops the fixed velocity and sets RushMaxSpeed;
 * switching it off restores the MaxSpeed saved in BeginPlay. It also holds a chalk object that
 * ChuckWeapon hides when a throw starts and shows again when the throw ends. The first inventory
 * is activated at inventory setup.
 */
using UnityEngine;

public class NazemAdasiPawn : RegularBossPawn
{
    #region Private
    private bool _isInRush;
    private GameObject _chuckGameObject;
    #endregion

    #region Publics
    public float RushDuration;
    public float RushAcceleration;
    public float RushMaxSpeed;
    #endregion

    private float _lastMaxSpeed;

    #region Behavior
    public NazemAdasiPawn()
    {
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

    public override void InventoryInitialized()
    {
        // The first inventory is activated before the base handling runs.
        InventoryManager.Inventories[0].Activate(true);
        base.InventoryInitialized();
    }

    #endregion

    public bool IsInRush
    {
        get { return _isInRush; }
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

    protected override void BeginPlay()
    {
        _lastMaxSpeed = MaxSpeed;
        // Finds a child whose name starts with the given prefix.
        _chuckGameObject = transform.FindChildStartWithRecursive("txtr_chalk|").gameObject;
        base.BeginPlay();
    }

    protected override string GetReverseMovingAnimationName()
    {
        if (!IsInRush)
            return base.GetReverseMovingAnimationName();

        // During a rush, moving backward uses the forward move animation.
        return GetMovingAnimationName();
    }

    public void OnChuckTriggered()
    {
        // Hidden while the thrown copy is in flight.
        _chuckGameObject.SetActive(false);
    }

    public void OnChuckTriggerFinished()
    {
        _chuckGameObject.SetActive(true);
    }
}
