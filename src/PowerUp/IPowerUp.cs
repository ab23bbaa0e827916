/*
 * Contract for a power-up that exposes its info and how long it stays active.
 */
using System;
using UnityEngine;

namespace PowerUp
{
    public interface IPowerUp
    {
        Info.PowerUpInfo PowerUpInfo { get; }

        TimeSpan GetActiveDuration();
    }
}
