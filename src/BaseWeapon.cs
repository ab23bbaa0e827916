/*
 * A Unity base for player weapons that links a purchasable weapon item to the level stored in the
 * player character's profile config. Info fetches the item, and PurchasableLevelInfo picks its
 * level entry through GetInfoLevelIndex, which caches the level per object. BeginPlay sets up the
 * AnimationHelper before the base setup runs, and ResolveAttackInfo builds attack data from the
 * level entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Info;
using UnityEngine;
using UserProfile;

public abstract class BaseWeapon<TPurchasableItem, TPurchasableLevelInfo> : PlayerWeapon where TPurchasableItem : WeaponPurchasableItem where TPurchasableLevelInfo : WeaponPurchasableLevelInfo
{
    public AnimationHelper AnimationHelper { get; private set; }


    public TPurchasableItem Info


    {
        get { return InfoResolver.ThugInfo.GetLevelBasePurchasableItemInfo<TPurchasableItem>(); }
    }

    public TPurchasableLevelInfo PurchasableLevelInfo
    {
        get
        {
            return (TPurchasableLevelInfo)Info.GetPurchasableLevelInfos()[GetInfoLevelIndex()];
        }
    }

    protected override void Tick()
    {
        base.Tick();
    }

    protected override void BeginPlay()
    {
        AnimationHelper = ResolveAnimationHelper();

        base.BeginPlay();
    }

    /// <summary>
    /// By default this adds a new AnimationHelper component on each call; subclasses can override
    /// it to supply their own.
    /// </summary>
    protected virtual AnimationHelper ResolveAnimationHelper()
    {
        return gameObject.AddComponent<AnimationHelper>();
    }

    private readonly Dictionary<Type, int> _levelIndex = new Dictionary<Type, int>();

    public int GetInfoLevelIndex()
    {
        int index;
        if (_levelIndex.TryGetValue(GetType(), out index))
        {
            return index;
        }

        // The player pawn must be a BasePawn, and the profile must hold a config for its character
        // code; otherwise First throws.
        var characterConfig = ServiceLocator.Resolve<IUserProfileService>().ResolveCharactersConfig().First(
            config => config.CharacterCode == ((BasePawn)GameInfo.PlayerController.Pawn).CharacterInfo.Code);

        index = characterConfig.PurchasableWeaponLevel;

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

    /// <summary>
    /// Damage passes through GetDamageAmount, while the other fields are copied unchanged from the
    /// current level entry.
    /// </summary>
    protected virtual AttackInfo ResolveAttackInfo()
    {
        return new AttackInfo
        {
            IsVibration = PurchasableLevelInfo.Isvibration,
            DamgeAmount = GetDamageAmount(PurchasableLevelInfo.DamageAmount),
            Distance = PurchasableLevelInfo.DamageDistance,
            ImpactPosition = PurchasableLevelInfo.ImpactPosition,
            ImpactParticle = PurchasableLevelInfo.ImpactParticle,
            ImpactParticleDelay = PurchasableLevelInfo.ImpactParticleDelay
        };
    }
}
