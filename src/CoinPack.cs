using System;
using UnityEngine;

using System.Collections.Generic;

public class CoinPack : Actor
{
	private float _lifeTime;
    public int CoinCount;
    public Audio.AudioData[] PickedSound; 

    protected override void EndPlay()
    {
        // Removes this pack from the spawner's list so the list never holds a destroyed pack; when
        // the level unloads, its LevelInfo may be gone first.
        if (LevelInfo != null) SceneCutSpawner.CoinPacks.Remove(this);
        base.EndPlay();
    }

	void Start()
	{
		BeginPlay();
	}
	
	void Update()
	{
		InternalTick();
	}
	
	void OnDestroy()
	{
		EndPlay();
	}

	protected override void Tick()
	{
		base.Tick ();

		_lifeTime += Time.deltaTime;
		if(_lifeTime > InfoResolver.ThugInfo.CoinDropInfo.LifeTime)
		{
			DestroyObject(gameObject);
		}
		else
		{
			var transformToFlicker = transform.GetChild(0);
			// During the last DestroyFlickerDuration seconds, the first child toggles on the sign
			// of a sine. At speed 4 it switches every 0.25 seconds.
			if(_lifeTime > (InfoResolver.ThugInfo.CoinDropInfo.LifeTime - InfoResolver.ThugInfo.CoinDropInfo.DestroyFlickerDuration))
			{
				if(Math.Sin((_lifeTime - InfoResolver.ThugInfo.CoinDropInfo.DestroyFlickerDuration) 
				            * Math.PI * InfoResolver.ThugInfo.CoinDropInfo.DestroyFlickerSpeed) < 0)
				{
					transformToFlicker.gameObject.SetActive(false);
				}
				else
				{
					transformToFlicker.gameObject.SetActive(true);
				}
			}
		}
	}
}
