/*
 * Serializable location data for a level: pools of spawnable scenery assets with their sizes,
 * scene cuts that each hold camera movements with enemy count limits, and difficulty tuning
 * values. It also holds custom spawns tied to a scene index, and an override type with a location
 * index.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Info
{
    [Serializable]
    public class LocationInfo
    {
        public SpawnableAsset[] Cars;
        public DefinitionType DefinitionType;
        public SpawnableAsset[] LightPoles;
        public int PickWindowSize;
        public SpawnableAsset[] PlayAreaBackGround;
        public int SceneCutCount;
        public Info.SceneCutInfo[] SceneCutInfos;
        public SpawnableAsset[] SideWalkBackGrounds;
        public SpawnableAsset[] SideWalkElements;
        public SpawnableAsset[] Stores;
        public SpawnableAsset[] Streams;
        public SpawnableAsset[] Trees;
        public SpawnableAsset[] ForwardObj;
        public DifficultyRatioParameters DifficultyRatioParameters;
        public Info.CustomSpawnInfo[] CustomSpawnInfos;
        public LocationOverrideType OverrideType;
        public int OverrideLocationIndex;
    }

    [Serializable]
    public class DifficultyRatioParameters
    {
        public float SignRatio;
        public float XRatio;
        public float InitializeX;
        public float SingElementRatio;
        public int IgnoreUntil;
    }

    [Serializable]
    public class SceneCutInfo
    {
        /// <summary>
        /// Tells JetBrains analyzers the field is used implicitly, so they do not flag it as
        /// unused.
        /// </summary>
        [UsedImplicitly]
        public Info.CameraMovementInfo[] CameraMovementInfos;
        public float DifficultyRatio;
        /// <summary>
        /// An auto-property, so Unity's serializer does not store it; its value has to be assigned
        /// at runtime.
        /// </summary>
        public int Index { get; set; }
        public int MaxEnemyCountInCameraMovement;
        public int MinEnemyCountInCameraMovement;
    }

    [Serializable]
    public class SpawnableAsset
    {
        public AssetPrefabInfo AssetPrefabInfo;
        public float Height;
        public float Width;
    }

    [Serializable]
    public class CameraMovementInfo
    {
        /// <summary>
        /// Held as one string rather than an array of spawn entries.
        /// </summary>
        public string EnemySpawnInfos;
        public int MaxEnemyCount;
        public int MinEnemyCount;
    }

    [Serializable]
    public class CustomSpawnInfo
    {
        public CustomSpawnType SpawnType;
        public int SceneIndex;
        public string SpawnConfig;
    }
}
