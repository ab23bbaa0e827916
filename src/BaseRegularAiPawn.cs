/*
 * Regular AI pawn that shows a floating NGUI health bar above itself for a while after each hit.
 * ApplyDamage restarts a countdown. BeginPlay finds the highest child transform, loads the bar
 * object and measures how far above that transform the bar should sit. Tick then counts down,
 * places, fills and colours the bar each frame, and hides it when the countdown ends or health
 * reaches zero. EndPlay destroys the bar. The serializable config class holds AI tuning values,
 * read through the AiConfig property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BaseRegularAiPawn : BaseAiPawn
{
    public BaseRegularAiConfig AiConfig
    {
        // The cast assumes CharacterInfo is an Info.AiCharacterInfo; any other type throws
        // InvalidCastException.
        get { return ((Info.AiCharacterInfo)CharacterInfo).AiConfig; } 
    }

    public override void ApplyDamage(DamageInfo damageInfo)
    {
        // Each hit resets the countdown to the full display time; it does not add to the time
        // left.
        _healthBarTimer = InfoResolver.ThugInfo.EnemyDamageHitInfo.HealthBarTime;
        base.ApplyDamage(damageInfo);
    }

    protected override bool DestroyControllerOnDie()
    {
        return true;
    }

    private GameObject _healthBarGameObject;
    private float _healthBarYOffset;
    private Transform _topTransform;
    private float _healthBarTimer;

    protected override void BeginPlay()
    {
        base.BeginPlay();
        var transforms = new List<Transform>();
        MergeAllTransforms(transforms, transform);
        // Picks the child with the greatest world y at startup. First() throws if the collected
        // list is empty.
        _topTransform = transforms.OrderByDescending(t => t.position.y).First();
        _healthBarGameObject = ServiceLocator.Resolve<IAssetBundleManager>().ResolveObject<GameObject>("ui_items", "EnemyHealthBarBack");
        // Parks the bar far off to the side until Tick first places it.
        _healthBarGameObject.transform.position = new Vector3(1000, 0);
        var unityCollider = GetComponent<Collider>();
        var bounds = unityCollider.bounds;
        // The offset lifts the bar to 0.1 above the collider's top edge. For example, bounds
        // center y 1, extents y 0.5 and top transform y 1.2 give 1.6 - 1.2 = 0.4. The offset is
        // measured once, so the bar then follows the top transform. A Collider component is
        // required.
        _healthBarYOffset = (bounds.center.y + bounds.extents.y + 0.1f) - _topTransform.position.y;
    }

    protected override void Tick()
    {
        base.Tick();
        if (_healthBarTimer > 0)
        {
            _healthBarTimer -= Time.deltaTime;
            _healthBarGameObject.SetActive(true);
            // The two-argument Vector3 sets z to 0, so only the top transform's x and its raised y
            // reach the screen conversion.
            _healthBarGameObject.transform.localPosition = GameInfo.PlayerController.Camera.GetNGuiScreenPosition(new Vector3(_topTransform.position.x, _topTransform.position.y + _healthBarYOffset));
            // Health as a fraction; for example 50 of 100 gives a slider value of 0.5.
            _healthBarGameObject.GetComponent<UISlider>().value = Health / MaxHealth;
            // Above 66% health uses the full colour and above 33% the medium colour; anything else
            // is low. For example, 40 of 100 falls into the medium band.
            if (Health > 0.66 * MaxHealth)
            {
                _healthBarGameObject.transform.GetChild(0).GetComponent<UISprite>().color = InfoResolver.ThugInfo.EnemyDamageHitInfo.FullHealthColor;
            } 
            else if (Health > 0.33 * MaxHealth)
            {
                _healthBarGameObject.transform.GetChild(0).GetComponent<UISprite>().color = InfoResolver.ThugInfo.EnemyDamageHitInfo.MediumHealthColor;
            }
            else
            {
                _healthBarGameObject.transform.GetChild(0).GetComponent<UISprite>().color = InfoResolver.ThugInfo.EnemyDamageHitInfo.LowHealthColor;
            }
            // Once dead the bar is hidden right away, though the countdown keeps running down.
            if (Health <= 0)
            {
                _healthBarGameObject.SetActive(false);
            }
        }
        else if (_healthBarGameObject != null)
        {
            _healthBarGameObject.SetActive(false);
        }
    }

    protected override void EndPlay()
    {
        Destroy(_healthBarGameObject);
        base.EndPlay();
    }

    void Start()
    {
        BeginPlay();
    }

    // Update is called once per frame
    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }
}

/// <summary>
/// Inspector-serialized AI tuning values with their defaults. IsRange and the two range delay
/// fields default to false and 0.
/// </summary>
[Serializable]
public class BaseRegularAiConfig
{
    public float DelayDuration = 2;
    public float WaitDuration = 1;
    public float AttackAreaXSize = 2.5f;
    public float AttackAreaYSize = 1;
    public float NearAreaXSize = 4.5f;
    public float NearAreaYSize = 3;
    public int MaxSerialAttack = 3;
    public bool IsRange;
    public float RangeMaxDelayAttack;
    public float RangeMinDelayAttack;
}
