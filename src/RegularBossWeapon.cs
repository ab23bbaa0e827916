/*
 * An abstract weapon for regular bosses, with an IsTriggered flag that only subclasses can set.
 */
using UnityEngine;

public abstract class RegularBossWeapon : Weapon
{
	public bool IsTriggered { get; protected set; }

	void Start () {
		
	}
	
	void Update () {
		
	}
}
