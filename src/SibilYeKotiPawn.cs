/*
 * Boss pawn for SibilYeKoti. After inventory setup it deactivates both weapon slots. BeginPlay
 * finds named head and hand meshes and shows the head with the mustache. MustachWeaponStarted and
 * MustachWeaponFinished, called by MustachWeapon, swap between the mustache-free head and the
 * others. It also supplies animation transform overrides that swap hand meshes when the coat is
 * inactive.
 */
using UnityEngine;

public class SibilYeKotiPawn : RegularBossPawn, IAnimationTransformConstraintProvider
{
    /// <summary>
    /// The controller reads this as the rush timeout in seconds.
    /// </summary>
    public double MoveDuration;
    private Transform _mustachFree;
    private Transform[] _mustachNoneFree;
    private Transform _mustachTextureTransform;
    private Transform _coatHandTransform;
    private Transform _coatFreeHandTransform;
    private GameObject _sibilGameObject;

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

    public override void InventoryInitialized()
    {
        // Both slots start inactive.
        InventoryManager.Inventories[0].Activate(false);
        InventoryManager.Inventories[1].Activate(false);
        base.InventoryInitialized();
    }

    protected override void BeginPlay()
    {
        _coatHandTransform = transform.FindChildStartWithRecursive("switch_LHand_coatGrab|");
        _coatFreeHandTransform = transform.FindChildStartWithRecursive("switch_LHand_Fist|");
        base.BeginPlay();
        _mustachTextureTransform = transform.FindChildStartWithRecursive("txtr_Mustache|");
        _mustachFree = transform.FindChildStartWithRecursive("switch_head_without_mustache|");
        // Every mesh listed here, the mustache texture included, is toggled opposite to
        // _mustachFree.
        _mustachNoneFree = new []
        {
            transform.FindChildStartWithRecursive("switch_head_forward|"),
            transform.FindChildStartWithRecursive("switch_head_closed|"),
            transform.FindChildStartWithRecursive("switch_head_camera|"),
            _mustachTextureTransform
        };
        // Starts with the mustache shown on the head.
        MustachWeaponFinished();
    }

    public void MustachWeaponStarted()
    {
        _mustachFree.GetComponent<MeshRenderer>().enabled = true;
        foreach (var noneFreeMustach in _mustachNoneFree)
        {
            noneFreeMustach.GetComponent<MeshRenderer>().enabled = false;
        }
    }
    
    public void MustachWeaponFinished()
    {
        _mustachFree.GetComponent<MeshRenderer>().enabled = false;
        foreach (var noneFreeMustach in _mustachNoneFree)
        {
            noneFreeMustach.GetComponent<MeshRenderer>().enabled = true;
        }
    }

    protected override void StateChanged(State oldState, State newState, StateMachine stateMachine)
    {
        Debug.Log(newState.Name);
        base.StateChanged(oldState, newState, stateMachine);
    }

    public System.Collections.Generic.Dictionary<Transform, bool> GetAnimationTransformEnablity()
    {
        // An active coat in slot 1 gives an empty map, meaning no overrides. Otherwise the
        // coat-grab hand is hidden and the fist shown.
        if (InventoryManager.Inventories[1].IsActive)
        {
            return new System.Collections.Generic.Dictionary<Transform, bool>();
        }
        return new System.Collections.Generic.Dictionary<Transform, bool>
        {
            { _coatHandTransform , false},
            { _coatFreeHandTransform , true},
        };
    }
}
