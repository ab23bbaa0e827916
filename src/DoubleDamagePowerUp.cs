/*
 * Hands Unity's Start, Update and OnDestroy to the inherited BeginPlay, InternalTick and EndPlay.
 */
using UnityEngine;

public class DoubleDamagePowerUp : ThugPowerUp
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
