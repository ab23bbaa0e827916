/*
 * Abstract weapon base adding camera shakes and a trigger delay, plus per-level weapon stats such
 * as damage, cooldown, use count, impact and spawned item.
 */
using System;

namespace Info {
	[Serializable]
	[AnalyticPurchasable(Category = "Weapon")]
	public abstract class WeaponPurchasableItem : LevelBasePurchasableItem {
		public CameraShake[] CameraShakes;
		public float TriggerDelay;
	}

	[Serializable]
	public class WeaponPurchasableLevelInfo : PurchasableLevelInfo {
		public bool Isvibration;
		public AssetPrefabInfo SpawnableItem;
		/// <summary>
		/// The four AttributeInfo-tagged stats carry Persian display labels; CoolDown is also
		/// marked ReverseDuration, and untagged fields carry neither.
		/// </summary>
		[AttributeInfo(DisplayName = "قدرت")]
		public float DamageAmount;
		[AttributeInfo(DisplayName = "فاصله")]
		public float DamageDistance;
		[AttributeInfo(DisplayName = "زمان آماده سازی", AttributeType = AttributeType.ReverseDuration)]
		public float CoolDown;
		[AttributeInfo(DisplayName = "تعداد استفاده")]
		public float UseCount;
		public ImpactPosition ImpactPosition;
		public AssetPrefabInfo ImpactParticle;
		public float ImpactParticleDelay;
	}
}
