/*
 * Configuration for power-ups: PowerUpInfo holds each one's prefab, effect, tint, shader, duration
 * and lifetime, and PowerUpsConfig gathers one instance per power-up type with the spawn chance
 * settings. Most subclasses add no fields and exist as distinct types for PowerUpsConfig's fields;
 * only FreezPowerUpInfo and HealthPowerUpInfo add values of their own.
 */
using System;
using UnityEngine;

namespace Info
{
    [Serializable]
    public class PowerUpInfo
    {
        public string DisplayName;
        public AssetPrefabInfo Prefab;
        public float Duration;
        public float LifeTime;
        public Color ColorTint;
        public Shader Shader;
        public string TransformName;
        public AssetPrefabInfo EffectPrefab;
    }

    [Serializable]
    public class PowerUpsConfig
    {
        /// <summary>
        /// Unlike EnemyKillSpawnPowerUpsChance below, this holds several chance values rather than
        /// one.
        /// </summary>
        public int[] SpawnPowerUpsInSceneChances;
        public int EnemyKillSpawnPowerUpsChance;
        /// <summary>
        /// A Vector2, so the pick distance has separate x and y components.
        /// </summary>
        public Vector2 PowerUpPickDistance;
        public DoubleDamagePowerUpInfo DoubleDamagePowerUpInfo;
        public DoubleScorePowerUpInfo DoubleScorePowerUpInfo;
        public FreeSuperPowerUpInfo FreeSuperPowerUpInfo;
        public FreezPowerUpInfo FreezPowerUpInfo;
        public InstaKillPowerUpInfo InstaKillPowerUpInfo;
        public ShieldPowerUpInfo ShieldPowerUpInfo;
        public HealthPowerUpInfo HealthPowerUpInfo;
        public LifePowerUpInfo LifePowerUpInfo;
    }

    [Serializable]
    public class DoubleDamagePowerUpInfo : PowerUpInfo
    {
    }

    [Serializable]
    public class DoubleScorePowerUpInfo : PowerUpInfo
    {
    }

    [Serializable]
    public class FreeSuperPowerUpInfo : PowerUpInfo
    {
    }

    [Serializable]
    public class FreezPowerUpInfo : PowerUpInfo
    {
        public float SpeedScale;
        public float AudioSpeedScale;
    }

    [Serializable]
    public class InstaKillPowerUpInfo : PowerUpInfo
    {
    }

    [Serializable]
    public class ShieldPowerUpInfo : PowerUpInfo
    {
    }

    [Serializable]
    public class HealthPowerUpInfo : PowerUpInfo
    {
        public float HealthPersent;
    }

    [Serializable]
    public class LifePowerUpInfo : PowerUpInfo
    {
    }
}
