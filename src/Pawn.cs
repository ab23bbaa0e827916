/*
 * Base for characters that move and take damage. Each frame, Tick folds Accelaration and friction
 * into Velocity, caps the speed at GetMaxSpeed, moves the transform with its z kept, clamps y to
 * the play area and, for player-controlled pawns, clamps x between the camera's left edge and the
 * scene limit. Tick sets Accelaration back to zero, so AddForce or MoveToTarget must be called
 * again on every frame the pawn should keep pushing. ApplyDamage lowers Health, never below zero,
 * and calls Died at zero, which tells the Controller and destroys the objects. Unity's Start,
 * Update and OnDestroy are forwarded to BeginPlay, InternalTick and EndPlay.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class Pawn : Actor, IRenderable
{
    /// <summary>
    /// Input for the current frame only; Tick uses it and then resets it to zero.
    /// </summary>
    public Vector3 Accelaration;
    public bool FixedVelocity;
    public float Friction;
    private InventoryManager _inventoryManager;
    public float MaxSpeed;
    public Vector3 NutralAccelaration;
    public Vector3 NutralFriction;
    public Vector3 Velocity;
    /// <summary>
    /// Set by MoveToTarget; Tick stops the pawn on the target's x or y when a frame's step would
    /// pass it.
    /// </summary>
    private Vector3? _destinationPoint;

    public Pawn()
	{
		Health = 100;
		MaxHealth = 100;
        Friction = 10;
        MaxSpeed = 15;
	}

    public float Health { get; set; }

    public float MaxHealth { get; set; }

    public float GetTransformZOffset(Transform bone)
    {
        return bone.position.z - transform.position.z;
    }

    public InventoryManager InventoryManager
    {
        get
        {
            // Resolved on first access and then cached.
            return _inventoryManager ?? (_inventoryManager = ResolveInventoryManager());
        }
    }

    public Controller Controller { get; private set; }

    /// <summary>
    /// Returns the health actually removed; Health 30 with 50 damage gives Health 0 and returns 30.
    /// </summary>
    protected virtual float ApplyDamageHealthReduction(float damageAmount)
    {
        var oldHealth = Health;
        Health -= damageAmount;
		if( Health < 0 )
		{
			Health = 0;
		}
        return (oldHealth - Health);
    }

    public override void ApplyDamage(DamageInfo damageInfo)
    {
        base.ApplyDamage(damageInfo);

        ApplyDamageHealthReduction(damageInfo.Amount);

        if (Health <= 0)
        {
            Died(damageInfo.CauseBy);
        }
    }

    public virtual void AddForce(Vector3 direction)
    {
        // Clears any target so that Tick stops snapping the pawn toward it.
        _destinationPoint = null;
        Accelaration = direction;
    }

    public virtual void MoveToTarget(Vector3 point)
    {
        // Compares only x and y, so a point that differs only in z is ignored.
        if ((Vector2)point == (Vector2)transform.position)
        {
            return;
        }

        _destinationPoint = point;
        // The push grows with distance: a target 3 units to the right gives an x acceleration of 3
        // for this frame.
        Accelaration = _destinationPoint.Value - transform.position;
    }

    public void CancelMoveTo()
    {
        _destinationPoint = null;
    }

    public void Posse(Controller controller)
    {
        // Controller is assigned before the Possed hook runs, so overrides can already read it.
        Controller = controller;
        Possed(controller);
    }

    public virtual void Possed(Controller controller)
    {
    }

    protected virtual bool DestroyInventoriesOnDestroy()
    {
        return true;
    }

    protected override void EndPlay()
    {
        if (DestroyInventoriesOnDestroy())
        {
            InventoryManager.DestroyAllInventories();
        }

        base.EndPlay();
    }

    protected override void BeginPlay()
    {
        base.BeginPlay();
    }

    private void GetTransformsRecursive(List<Transform> transforms, Transform trans)
    {
        transforms.Add(trans);
        for (int i = 0; i < trans.childCount; i++)
        {
            GetTransformsRecursive(transforms, trans.GetChild(i));
        }
    }
    protected virtual InventoryManager ResolveInventoryManager()
    {
        var manager = GetComponent<InventoryManager>();

        if (manager == null)
        {
            // A newly added component is fetched again and returned, so the caller always receives
            // a manager.
            gameObject.AddComponent<InventoryManager>();
            manager = GetComponent<InventoryManager>();
        }

        return manager;
    }

    protected override void Tick()
    {
        base.Tick();

        // z is saved here and restored after the move, so movement never changes the pawn's depth.
        var oldLayer = transform.position.z;

        var maxSpeed = GetMaxSpeed();

        if (!FixedVelocity)
        {
            // While coasting, friction works against the whole velocity.
            if (Velocity != Vector3.zero && Accelaration == Vector3.zero)
            {
                NutralFriction = -Friction * Velocity.normalized;
            }
            else
            {
                // While pushing, friction applies only on axes where the push works against the
                // motion; Velocity (5,0) with Accelaration (-10,0) and Friction 10 gives a net x
                // of -20.
                var pureFriction = -Friction * Velocity.normalized;

                NutralFriction = Vector3.zero;

                if (Accelaration.x * Velocity.x < 0)
                {
                    NutralFriction.x = pureFriction.x;
                }
                if (Accelaration.y * Velocity.y < 0)
                {
                    NutralFriction.y = pureFriction.y;
                }
            }

            NutralAccelaration = Accelaration + NutralFriction;

            var velocityDirection = Velocity;

            Velocity = NutralAccelaration * Time.deltaTime + Velocity;
            // An axis that changed sign this frame is set to zero, so friction brings it to rest
            // instead of reversing it; x 0.1 minus 10 × 0.02 would be -0.1 and becomes 0.
            if (Velocity.x * velocityDirection.x < 0)
            {
                Velocity.x = 0;
            }
            if (Velocity.y * velocityDirection.y < 0)
            {
                Velocity.y = 0;
            }

            // Scales the velocity back to maxSpeed, keeping its direction.
            if (Velocity.sqrMagnitude > maxSpeed * maxSpeed)
            {
                Velocity = Velocity.normalized * maxSpeed;
            }
        }
        else
        {
            // Moves at full speed in the x-y direction of Accelaration, and stands still when
            // there is no push.
            Velocity = ((Vector2)Accelaration).normalized * maxSpeed;
        }

        var startPos = transform.position;

        transform.position = Velocity * Time.deltaTime + transform.position;

        // Resets the per-frame push.
        Accelaration = Vector3.zero;

        // At the upper or lower edge, the pawn is placed on the limit and loses its vertical
        // speed.
        if (transform.position.y > GameInfo.LevelInfo.SceneCutSpawner.MaxPlayAreaY)
        {
            Velocity = new Vector3(Velocity.x, 0);
            transform.position = new Vector3(transform.position.x, GameInfo.LevelInfo.SceneCutSpawner.MaxPlayAreaY);
        }

        if (transform.position.y < GameInfo.LevelInfo.SceneCutSpawner.MinPlayAreaY)
        {
            Velocity = new Vector3(Velocity.x, 0);
            transform.position = new Vector3(transform.position.x, GameInfo.LevelInfo.SceneCutSpawner.MinPlayAreaY);
        }

        transform.position = new Vector3(transform.position.x, transform.position.y, oldLayer);

        if (Controller is PlayerController)
        {
            var playerController = (PlayerController) Controller;
            if (playerController.Camera != null)
            {
                // The camera's left edge is its x minus aspect × orthographic size, which is half
                // the visible width.
                var leftPos = playerController.Camera.Position.x -
                              playerController.Camera.Aspect * playerController.Camera.OrthographicSize;

                if (transform.position.x < leftPos)
                {
                    Velocity = new Vector3(0, Velocity.y);
                    transform.position = new Vector3(leftPos, transform.position.y, transform.position.z);
                }

                var xLimit = GameInfo.LevelInfo.SceneCutSpawner.SceneXLimit;

                if (transform.position.x > xLimit)
                {
                    Velocity = new Vector3(0, Velocity.y);
                    transform.position = new Vector3(xLimit, transform.position.y, transform.position.z);
                }
            }
        }
        
        // Places the pawn on the target coordinate on each axis whose value lies between the start
        // and end of this frame's step.
        if (_destinationPoint != null)
        {
            var position = transform.position;

            if ((_destinationPoint.Value.x >= startPos.x && _destinationPoint.Value.x < transform.position.x) ||
                (_destinationPoint.Value.x <= startPos.x && _destinationPoint.Value.x > transform.position.x))
            {
                position.x = _destinationPoint.Value.x;
            }

            if ((_destinationPoint.Value.y >= startPos.y && _destinationPoint.Value.y < transform.position.y) ||
                (_destinationPoint.Value.y <= startPos.y && _destinationPoint.Value.y > transform.position.y))
            {
                position.y = _destinationPoint.Value.y;
            }

            transform.position = position;
        }
    }

    protected virtual float GetMaxSpeed()
    {
        return MaxSpeed;
    }

    protected abstract bool DestroyControllerOnDie();

    protected virtual void Died(Controller causeBy)
    {
        if (Controller != null)
        {
            Controller.PawnDied(causeBy);
            // Calls PawnDied before the Controller might be destroyed, so it still runs with the
            // controller alive.
            if (DestroyControllerOnDie())
            {
                Destroy(Controller.gameObject);
            }
        }

        Destroy(gameObject);
    }

    public virtual void InventoryInitialized()
    {
    }

    void Start()
    {
        BeginPlay();
    }

	void Update() {
		InternalTick();
	}

	void OnDestroy() {
		EndPlay();
	}

    /// <summary>
    /// IRenderable members: no forward transform info, and the pawn can always be scaled.
    /// </summary>
    public ForwardTransformInfo GetForwardTransformInfo()
    {
        return null;
    }

    public bool IsScalable
    {
        get { return true; }
    }
}
