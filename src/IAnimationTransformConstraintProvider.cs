using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Child transforms to force shown (true) or hidden (false) after each animation frame.
/// </summary>
public interface IAnimationTransformConstraintProvider
{
    Dictionary<Transform, bool> GetAnimationTransformEnablity();
}
