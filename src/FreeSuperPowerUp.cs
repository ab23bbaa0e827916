/*
 * Forwards Start, Update and OnDestroy to the inherited BeginPlay, InternalTick and EndPlay.
 */
using UnityEngine;
public class FreeSuperPowerUp : ThugPowerUp
{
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
}
