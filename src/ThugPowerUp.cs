/*
 * Base for pickup power-ups that expire. Each tick adds the frame time to a lifetime counter and
 * flickers the first child during the final stretch. When the lifetime runs out, the power-up
 * removes itself from SceneCutSpawner.PowerUps and destroys its GameObject. The lifetime is
 * FixDuration when UseFixDuration is set; otherwise it comes from a PowerUpInfo found by
 * reflection on the concrete class name.
 */
using System;
using System.Reflection;
using Info;
using PowerUp;
using UnityEngine;

public abstract class ThugPowerUp : Actor, IPowerUp
{
    public bool UseFixDuration { get; set; }
    public float FixDuration { get; set; }
    
    private float _lifeTime;
    private PowerUpInfo _powerUpInfo;

    protected ThugPowerUp()
    {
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

	public void ResetLifeTime()
    {
        _lifeTime = 0;
    }

    protected override void Tick()
    {
        base.Tick();

        _lifeTime += Time.deltaTime;
        if (_lifeTime > GetLifeTime())
        {
            SceneCutSpawner.PowerUps.Remove(this);
            DestroyObject(gameObject);
        }
        else
        {
            // The visual must be the first child; GetChild(0) throws when there is none.
            var renderable = transform.GetChild(0);
            if (_lifeTime > GetLifeTime() - InfoResolver.ThugInfo.PowerUpDestroyFlickerDuration)
            {
                // Example: a PowerUpDestroyFlickerSpeed of 2 gives a one-second sine period, so
                // the child is hidden for half of each second.
                if ((Math.Sin((_lifeTime - InfoResolver.ThugInfo.PowerUpDestroyFlickerDuration)*Math.PI*InfoResolver.ThugInfo.PowerUpDestroyFlickerSpeed) < 0))
                {
                    renderable.gameObject.SetActive(false);
                }
                else
                {
                    renderable.gameObject.SetActive(true);
                }
            }
            else
            {
                renderable.gameObject.SetActive(true);
            }
        }
    }

    private float GetLifeTime()
    {
        if (UseFixDuration) return FixDuration;
        return PowerUpInfo.LifeTime;
    }

    public PowerUpInfo PowerUpInfo
    {
        get
        {
            TryResolvePowerUpInfo();
            return _powerUpInfo;
        }
    }

    public TimeSpan GetActiveDuration()
    {
        TryResolvePowerUpInfo();
        return TimeSpan.FromSeconds(_powerUpInfo.Duration);
    }

    private void TryResolvePowerUpInfo()
    {
        if (_powerUpInfo == null)
        {
            // Reads the field named after the concrete class plus Info, for example
            // ShieldPowerUpInfo, and caches it. A missing field makes GetField return null, and
            // the call then throws.
            _powerUpInfo =
                (PowerUpInfo) InfoResolver      
                           .ThugInfo
                           .PowerUps
                           .GetType()
                           .GetField(GetType().Name + "Info")
                           .GetValue(InfoResolver.ThugInfo.PowerUps);
        }
    }
}
