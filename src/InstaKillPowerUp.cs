/*
 * ThugPowerUp variant; its settings come from the config field InstaKillPowerUpInfo, found by this
 * class's name.
 */
using PowerUp;
using UnityEngine;

public class InstaKillPowerUp : ThugPowerUp
{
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
}
