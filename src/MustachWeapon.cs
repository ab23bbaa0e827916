/*
 * Ranged boss weapon that throws the mustache. Trigger defers the throw, detaches the weapon from
 * its bone and spawns a spinning drop part at the bone. It also sets IsTriggered, which detaches
 * the weapon and tells the pawn to show the head without the mustache. Tick moves the part
 * sideways along FireCurve by a span of the camera's Width() over the throw. It damages the player
 * at most once per throw. The throw ends when it completes, or on DeActivate or PowerDeActivate.
 * Each ending restores the parent and scale, restores the pawn's mustache meshes and destroys the
 * part.
 */
using Info;
using UnityEngine;

public class MustachWeapon : RegularBossWeapon, IInventoryPowerBehaviour
{
    public AssetPrefabInfo MustachDropPart;
    public AttackInfo AttackInfo;

    public float ShootDuration = 2;
    public AnimationCurve FireCurve;
    public Vector3 DetachScale;
    public string PlayerAttackAnimation;

    /// <summary>
    /// Throw progress runs from -1 up to 1 and is fed to FireCurve.
    /// </summary>
    private float _animationPosition;
    private MainCamera _camera;
    private float _shootRotation;
    private Vector3 _lastScale;
    private Transform _lasTransform;
    private bool _isAttackInRound;
    private GameObject _sibilDropPart;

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

    public override void Trigger(int triggerIndex)
    {
        if (IsTriggered)
        {
            return;
        }
        InvokeLater(() =>
        {
            // A second call before this runs finds the throw already started.
            if (IsTriggered)
            {
                return;
            }
            IsTriggered = true;
            // Starting at -1 makes the throw last twice ShootDuration; for example, ShootDuration
            // 2 gives 4 seconds.
            _animationPosition = -1;
            // The scale and parent are saved so every ending of the throw can put the weapon back.
            _lastScale = transform.localScale;
            _lasTransform = transform.parent;
            transform.parent = null;
            transform.position = PawnAttachmentBoneTransform.position;
            if (Pawn.Controller.transform.rotation.x > 0)
            {
                // The sign of the controller's rotation.x sets the throw side, as in CoatWeapon's
                // facing test.
                _shootRotation = 1;
            }
            else
            {
                _shootRotation = -1;
            }
            Pawn.Cast<SibilYeKotiPawn>().MustachWeaponStarted();
            _sibilDropPart = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>(MustachDropPart);
            var actor = _sibilDropPart.GetComponent<Actor>();
            // Gives the part the pawn's z offset for the attachment bone, so it draws at the
            // bone's depth.
            actor.ZOffset = Pawn.GetTransformZOffset(PawnAttachmentBoneTransform);
            _sibilDropPart.SetActive(true);
            _sibilDropPart.transform.position = transform.position;
        });
    }

    protected override void BeginPlay()
    {
        _camera = GameInfo.PlayerController.Camera;
        base.BeginPlay();
    }

    public override void DeActivate()
    {
        if (IsTriggered)
        {
            IsTriggered = false;
            Pawn.Cast<SibilYeKotiPawn>().MustachWeaponFinished();
            transform.parent = _lasTransform;
            transform.localScale = _lastScale;
            _isAttackInRound = false;
            Destroy(_sibilDropPart);
        }
        base.DeActivate();
    }

    protected override void Tick()
    {
        base.Tick();
        if (IsTriggered)
        {
            // For example, with ShootDuration 2 a 60 fps frame adds about 0.0083.
            _animationPosition += Time.deltaTime / ShootDuration;
            if (_animationPosition >= 1)
            {
                IsTriggered = false;
                Pawn.Cast<SibilYeKotiPawn>().MustachWeaponFinished();
                transform.parent = _lasTransform;
                transform.localScale = _lastScale;
                _isAttackInRound = false;
                Destroy(_sibilDropPart);
            }
            else
            {
                // Spins 45 degrees per frame, so the spin speed depends on the frame rate.
                _sibilDropPart.transform.Rotate(new Vector3(0, 0, 1), 45);
                _sibilDropPart.transform.position = new Vector3()
                {
                    x = PawnAttachmentBoneTransform.position.x + (_shootRotation * (1f - FireCurve.Evaluate(_animationPosition))) * _camera.Width(), 
                    y = PawnAttachmentBoneTransform.position.y, 
                    z = PawnAttachmentBoneTransform.position.z
                };
                // The flag limits damage to one hit per throw. It is cleared whenever the throw
                // ends.
                if (!_isAttackInRound)
                {
                    // The as cast yields null for a missing or non-BasePawn player, and that skips
                    // the hit test.
                    var pawn = GameInfo.PlayerController.Pawn as BasePawn;
                    var bounds = _sibilDropPart.GetComponent<Actor>().Bounds3D;
                    if (pawn != null && bounds.Intersects(pawn.Bounds3D))
                    {
                        _isAttackInRound = true;
                        pawn.ApplyDamage(new BaseDamageInfo
                        {
                            AttackInfo = AttackInfo, 
                            CauseBy = Pawn.Controller,
                            CauseWith = this
                        });
                    }
                }
            }
        }
    }

    protected override bool IsAttachToPawn()
    {
        // The weapon follows the pawn bone only while no throw is in flight.
        return !IsTriggered;
    }

    public override string OverrideAttackAnimation(BasePawn pawn, int triggerIndex)
    {
        return PlayerAttackAnimation;
    }

    public bool DeActivateOnStartup()
    {
        // Unlike CoatWeapon, this weapon stays active at startup.
        return false;
    }

    public void PowerDeActivate()
    {
        // Runs the same restore steps as DeActivate but does not call base.DeActivate.
        if (IsTriggered)
        {
            IsTriggered = false;
            Pawn.Cast<SibilYeKotiPawn>().MustachWeaponFinished();
            transform.parent = _lasTransform;
            transform.localScale = _lastScale;
            _isAttackInRound = false;
            Destroy(_sibilDropPart);
        }
    }

    public void PowerActivate()
    {
        
    }
}
