/*
 * Unity Start, Update and OnDestroy call the inherited BeginPlay, InternalTick and EndPlay
 * respectively.
 */
using UnityEngine;

public class FreezPowerUp : ThugPowerUp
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
