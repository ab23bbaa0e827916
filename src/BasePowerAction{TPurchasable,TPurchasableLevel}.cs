/*
 * A Unity component that runs one special power from start to cleanup. On start, BeginPlay plays
 * looping trigger audio and takes the active inventories of the player and of AI pawns out of use.
 * For the camera-back-move type, CalculateCameraPosition then eases the camera's x away from the
 * scene, holds it there, and eases it back once ReturnToScene is called. FinalizePowerAction, run
 * by a subclass or by AutoFinalize on return, restores the inventories, ends power mode on every
 * pawn, damages enemies and bosses, reports kills and destroys the object. Start, Update and
 * OnDestroy route to BeginPlay, InternalTick and EndPlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Audio;
using Info;
using UnityEngine;
using UserProfile;

public abstract class BasePowerAction<TPurchasable, TPurchasableLevel> : BasePowerAction where TPurchasable : PowerModePurchasableItem where TPurchasableLevel : PowerModePurchasableLevelInfo
{
    /// <summary>
    /// Records one AI inventory that BeginPlay disabled, so that FinalizePowerAction can turn it
    /// back on; InventoryPowerBehaviour stays null for inventories without that interface.
    /// </summary>
    public class InventoriesDeactivationData
    {
        public Controller Controller { get; set; }
        public Inventory Inventory { get; set; }
        public IInventoryPowerBehaviour InventoryPowerBehaviour { get; set; }
    }

    /// <summary>
    /// SmoothDamp velocity kept between frames; the back and forward moves share it, so the return
    /// starts with whatever velocity is left.
    /// </summary>
    private float _cameraToSceneXVelocity;

    /// <summary>
    /// Filled in BeginPlay and replayed in FinalizePowerAction.
    /// </summary>
    private readonly List<InventoriesDeactivationData> _inventoriesDeactivationDatas =
        new List<InventoriesDeactivationData>();

    /// <summary>
    /// GetType() never changes for one object, so this per-instance cache holds at most one entry
    /// and the profile is read once per object.
    /// </summary>
    private readonly Dictionary<Type, int> _levelIndex = new Dictionary<Type, int>();
    private float _currentSceneXposition;
    private float _initialSceneXposition;

    /// <summary>
    /// Target x of the back move: two camera widths to the left of the starting x.
    /// </summary>
    private float _backSceneXposition;
    private MovementStatus _movementStatus;
    /// <summary>
    /// Names of the player's active inventories when the power started; they stay null unless
    /// InActiveWeapons was set and an active inventory existed.
    /// </summary>
    private string[] _lastInventoryNames;
    /// <summary>
    /// SmoothDamp smooth times in seconds; a larger value gives a slower camera move.
    /// </summary>
    protected float BackSpeed = 0.3f;
    protected float ForwardSpeed = 0.3f;

    protected PowerActionType PowerActionType { get; set; }
    /// <summary>
    /// When true, the player's weapons are put away for the power and reactivated by name at
    /// finalization; it must be set before BeginPlay runs.
    /// </summary>
    protected bool InActiveWeapons { get; set; }

    public override PowerModePurchasableItem PurchasableInfo => Info;
    public override PowerModePurchasableLevelInfo PowerModePurchasableLevelInfo => PurchasableLevelInfo;

    /// <summary>
    /// When true, reaching the initial x on return finalizes the power; otherwise a subclass must
    /// call FinalizePowerAction itself.
    /// </summary>
    protected bool AutoFinalize { get; set; }

    public TPurchasable Info => InfoResolver.ThugInfo.GetLevelBasePurchasableItemInfo<TPurchasable>();

    /// <summary>
    /// Uses the cached level index to pick the level entry, so an index past the end of the level
    /// list throws.
    /// </summary>
    public TPurchasableLevel PurchasableLevelInfo => (TPurchasableLevel)Info.GetPurchasableLevelInfos()[GetInfoLevelIndex()];

    protected int GetInfoLevelIndex()
    {
        int index;
        if (_levelIndex.TryGetValue(GetType(), out index))
        {
            return index;
        }

        index = ServiceLocator.Resolve<IUserProfileService>().GetLevelBasePurchasableItemLevel<TPurchasable>().Value;

        _levelIndex[GetType()] = index;

        return index;
    }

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

    protected override void BeginPlay()
    {
        base.BeginPlay();

        // Loop is set, so the trigger sound keeps playing and is tied to this actor.
        ServiceLocator.Resolve<IAudioService>().Play(new GameAudioPlayBackInfo
        {
            Actor = this,
            AudioData = Random(Info.TriggerAudio),
            GameCategory = AudioGameCategory.PowerAction,
            Loop = true
        });

        if (GameInfo.PlayerController.Pawn != null && GameInfo.PlayerController.Pawn.InventoryManager.ActiveInventory != null &&
            InActiveWeapons)
        {
            // Names of every active inventory are saved before the current ActiveInventory is
            // deactivated, so the names are still readable.
            _lastInventoryNames =
                GameInfo.PlayerController.Pawn.InventoryManager.ActiveInventories.Select(inventory => inventory.Name)
                    .ToArray();
            GameInfo.PlayerController.Pawn.InventoryManager.ActiveInventory.DeActivate();
        }

        foreach (var controller in GameInfo.AiControllers)
        {
            if (controller.Pawn != null)
            {
                foreach (var inventory in controller.Pawn.InventoryManager.ActiveInventories)
                {
                    // An inventory with power behaviour chooses for itself whether it is fully
                    // deactivated and always gets PowerDeActivate; any other inventory is
                    // deactivated outright.
                    var powerBehaviour = inventory as IInventoryPowerBehaviour;
                    if (powerBehaviour != null)
                    {
                        _inventoriesDeactivationDatas.Add(new InventoriesDeactivationData
                        {
                            Controller = controller,
                            Inventory = inventory,
                            InventoryPowerBehaviour = powerBehaviour
                        });

                        if (powerBehaviour.DeActivateOnStartup())
                        {
                            inventory.DeActivate();
                        }

                        powerBehaviour.PowerDeActivate();
                    }
                    else
                    {
                        _inventoriesDeactivationDatas.Add(new InventoriesDeactivationData
                        {
                            Controller = controller,
                            Inventory = inventory
                        });

                        inventory.DeActivate();
                    }

                }
            }
        }

        // PowerActionType must be set before BeginPlay; any other value throws here, before
        // IsInitialized is set. Example: camera x 10 and width 5 give a back target of 0.
        switch (PowerActionType)
        {
            case PowerActionType.Custom:
                _currentSceneXposition = GameInfo.PlayerController.Camera.Position.x;
                break;
            case PowerActionType.CameraBackMove:
                _currentSceneXposition = GameInfo.PlayerController.Camera.Position.x;
                _initialSceneXposition = _currentSceneXposition;
                _backSceneXposition = _initialSceneXposition - GameInfo.PlayerController.Camera.Width() * 2f;

                _movementStatus = MovementStatus.Back;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }


        IsInitialized = true;
    }

    /// <summary>
    /// Gets the camera's current position each frame and returns the position to use. The x comes
    /// from the power, the y is forced to 0, and the z is kept.
    /// </summary>
    public override Vector3 CalculateCameraPosition(Vector3 currentPosition)
    {

        if (GameInfo.PlayerController.Camera == null)
        {
            return currentPosition;
        }

        switch (PowerActionType)
        {
            case PowerActionType.Custom:
                return currentPosition;
            case PowerActionType.CameraBackMove:

                switch (_movementStatus)
                {
                    case MovementStatus.Back:

                        _currentSceneXposition = Mathf.SmoothDamp(_currentSceneXposition, _backSceneXposition,
                            ref _cameraToSceneXVelocity, BackSpeed);

                        // Within 0.1 units of the target the state changes to Hold, so
                        // BackSceneRiched runs once; the camera stays put until ReturnToScene is
                        // called.
                        if (Math.Abs(_backSceneXposition - _currentSceneXposition) < 0.1)
                        {
                            _movementStatus = MovementStatus.Hold;
                            BackSceneRiched();
                        }

                        break;
                    case MovementStatus.Forward:

                        _currentSceneXposition = Mathf.SmoothDamp(_currentSceneXposition, _initialSceneXposition,
                            ref _cameraToSceneXVelocity, ForwardSpeed);

                        // Without AutoFinalize, the camera settles at the initial x and the power
                        // goes on until something else finalizes it.
                        if (Math.Abs(_initialSceneXposition - _currentSceneXposition) < 0.1 && AutoFinalize)
                        {
                            FinalizePowerAction();
                        }

                        break;
                    case MovementStatus.Hold:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return new Vector3(_currentSceneXposition, 0, currentPosition.z);
    }

    /// <summary>
    /// Starts the move back to the initial x; it only takes effect for CameraBackMove.
    /// </summary>
    protected void ReturnToScene()
    {
        _movementStatus = MovementStatus.Forward;
    }

    /// <summary>
    /// Hook called once, when the back move ends; a subclass usually starts its effect here and
    /// later calls ReturnToScene.
    /// </summary>
    protected virtual void BackSceneRiched()
    {
    }

    /// <summary>
    /// Restores the player's saved weapons first, then the AI inventories, then ends power mode and
    /// applies the power's damage.
    /// </summary>
    protected virtual void FinalizePowerAction()
    {
        if (GameInfo.PlayerController.Pawn != null)
        {
            if (InActiveWeapons && _lastInventoryNames != null)
            {
                // The player's inventories are matched by name against those saved at start, so
                // any inventory that shares a saved name is also reactivated.
                foreach (var inventory in GameInfo.PlayerController.Pawn.InventoryManager.Inventories.Where(inventory =>
                    _lastInventoryNames.Contains(inventory.Name)))
                {
                    inventory.Activate(false);
                }
            }
        }

        foreach (var deactivationData in _inventoriesDeactivationDatas)
        {
            // Errors are swallowed per entry, so one broken inventory does not stop the others
            // from being restored.
            try
            {
                deactivationData.Inventory.Activate(false);

                if (deactivationData.InventoryPowerBehaviour != null)
                {
                    deactivationData.InventoryPowerBehaviour.PowerActivate();
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        var controller = GameInfo.PlayerController;

        try
        {
            if (controller.Pawn != null)
                ((BasePawn)controller.Pawn).FinishPowerMode();

            var killedEnemeyCount = 0;
            foreach (var aiController in GameInfo.AiControllers)
            {
                if (aiController.Pawn != null)
                {
                    var pawn = (BasePawn)aiController.Pawn;
                    pawn.FinishPowerMode();

                    // Assumes each AI pawn is a BasePawn with AiCharacterInfo; a failed cast
                    // throws into the outer catch and skips the remaining pawns.
                    var characterInfo = (AiCharacterInfo)pawn.CharacterInfo;

                    // An enemy takes damage equal to its configured Health, and a boss takes the
                    // level's BossDamage; other character types take no damage here.
                    if (characterInfo.CharacterType == AiCharacterType.Enemy)
                    {
                        pawn.ApplyDamage(new DamageInfo
                        {
                            Amount = characterInfo.Health,
                            CauseBy = controller,
                            CauseWith = this
                        });
                    }
                    else if (characterInfo.CharacterType == AiCharacterType.Boss)
                    {
                        pawn.ApplyDamage(new DamageInfo
                        {
                            Amount = PurchasableLevelInfo.BossDamage,
                            CauseBy = controller,
                            CauseWith = this
                        });
                    }

                    // Only pawns that this damage left without health count as killed.
                    if (pawn.Health <= 0)
                        killedEnemeyCount++;
                }
            }

            // Reported only when at least one pawn was counted, together with the power's name.
            if (killedEnemeyCount > 0)
            {
                ((BaseGameInfo)GameInfo).GameAchievementManager.EnemiesKilledByPowerMode(killedEnemeyCount, Info.GetName());
            }

            // Destroying the object triggers OnDestroy, then EndPlay, which clears
            // IsPowerActionStarted. If anything earlier in this try throws, the error is logged
            // and the object is destroyed all the same.
            DestroyObject(gameObject);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            DestroyObject(gameObject);
        }
    }

    /// <summary>
    /// Clears the started flag before the base teardown, so another power can begin.
    /// </summary>
    protected override void EndPlay()
    {
        GameInfo.Cast<BaseGameInfo>().IsPowerActionStarted = false;

        base.EndPlay();
    }

    /// <summary>
    /// Order used: Back, then Hold, then Forward after ReturnToScene.
    /// </summary>
    private enum MovementStatus
    {
        Back,
        Forward,
        Hold
    }
}
