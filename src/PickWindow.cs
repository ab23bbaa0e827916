/*
 * Gives each enemy type a spawn weight for a scene index by sampling an animation curve. Later
 * types sample earlier on the curve, and every type moves along it as scenes advance.
 * CharacterChance carries each pair of character and weight.
 */
using System.Collections.Generic;
using System.Linq;
using Info;
using UnityEngine;

public class PickWindow
{
    #region Fields

    private readonly AnimationCurve _animationCurve;

    private readonly AiCharacterInfo[] _characterInfos;

    private readonly int _sceneCount;

    #endregion Fields

    #region Constructors

    public PickWindow(AiCharacterInfo[] characterInfos, AnimationCurve animationCurve, int sceneCount)
    {
        _characterInfos = characterInfos;
        _animationCurve = animationCurve;
        _sceneCount = sceneCount;
    }

    #endregion Constructors

    #region Public Methods

    public CharacterChance[] GetEnemies(int sceneIndex)
    {
        // Past the last configured scene, only the final character type is offered, at weight 1.
        if (sceneIndex >= _sceneCount)
            return new[] { new CharacterChance { Chance = 1, CharacterInfo = _characterInfos.Last() } };

        List<CharacterChance> result = new List<CharacterChance>();
        for (int i = 0; i < _characterInfos.Length; i++)
        {
            // With 4 types and 10 scenes, type 1 at scene 4 samples x = 0.5 - 0.125 + 0.2 = 0.575.
            // Below the scene cap, x always stays strictly between 0 and 1.
            float x = 0.5f - 0.5f * (i / (float)_characterInfos.Length);
            x += sceneIndex / (float)_sceneCount * 0.5f;
            result.Add(new CharacterChance { Chance = _animationCurve.Evaluate(x), CharacterInfo = _characterInfos[i] });
        }

        return result.ToArray();
    }

    #endregion Public Methods
}

public class CharacterChance
{
    #region Constructors

    public CharacterChance()
    {

    }

    #endregion Constructors

    #region Properties

    public AiCharacterInfo CharacterInfo { get; set; }

    public float Chance { get; set; }

    #endregion Properties
}
