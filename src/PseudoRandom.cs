/*
 * Draws elements from an array without repeating any until every distinct element has been drawn,
 * then starts over. The remaining pool is kept per array instance in _sudoRandoms, so the sequence
 * only continues when the same array object is passed again. Elements implementing IRandomnesInfo
 * are drawn by ChancePick weight, and ChanceOfRemove can leave a pick in the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PseudoRandom
{
    private class SudoRandom
    {
        public Dictionary<object, object> PickedData { get; set; }
    }

    private readonly Dictionary<object, SudoRandom> _sudoRandoms = new Dictionary<object, SudoRandom>();

    public T Random<T>(T[] array)

    {
        // Null or empty input returns default(T) and creates no pool.
        if (array == null || array.Length == 0) return default(T);

        SudoRandom sudoRandom;
        if (!_sudoRandoms.TryGetValue(array, out sudoRandom))
        {
            sudoRandom = new SudoRandom
            {
                PickedData = array.Distinct().ToDictionary(element => (object) element, element => (object) element)
            };
            _sudoRandoms[array] = sudoRandom;
        }

        // An emptied pool is refilled here, which starts a new round.
        if (sudoRandom.PickedData.Count == 0)
        {
            sudoRandom.PickedData = array.Distinct().ToDictionary(element => (object) element, element => (object) element);
        }

        var random = new System.Random();

        if (typeof(IRandomnesInfo).IsAssignableFrom(typeof(T)))
        {
            var randomnessInfos =  sudoRandom.PickedData.Select(pair => pair.Key).OfType<IRandomnesInfo>().ToList();
            
            IRandomnesInfo selected;
            // Only entries with a positive ChancePick compete. Example: weights 2 and 3 sum to 5;
            // a pick of 2.5 is not below the first total of 2, so it stops at 5 and chooses the
            // second.
            if (randomnessInfos.Any(info => info.ChancePick > 0))
            {
                randomnessInfos = randomnessInfos.Where(info => info.ChancePick > 0).ToList();

                selected = randomnessInfos.First();
                var pick = UnityEngine.Random.Range(0, randomnessInfos.Sum(info => info.ChancePick));
                float totalChance = 0;
                for (var i = 0; i < randomnessInfos.Count; i++)
                {
                    totalChance += randomnessInfos[i].ChancePick;
                    if(!(totalChance > pick)) continue;
                    selected = randomnessInfos[i];
                    break;
                }    
            }
            else
            {
                selected = randomnessInfos[random.Next(randomnessInfos.Count)];    
            }

            // A ChanceOfRemove of 0.25 removes the pick one time in four; a value of 0 or less
            // always removes it.
            if (selected.ChanceOfRemove > 0)
            {
                if(UnityEngine.Random.value < selected.ChanceOfRemove)
                    sudoRandom.PickedData.Remove(selected);
            }
            else
            { 
                sudoRandom.PickedData.Remove(selected);
            }
            return (T) selected;
        }

        // Plain elements are drawn uniformly and removed, so {a, b, c} yields each one once over
        // three calls.
        var pickeds = sudoRandom.PickedData.Select(pair => pair.Key).ToList();
        var result = pickeds[random.Next(pickeds.Count)];
        sudoRandom.PickedData.Remove(result);
        return (T)result;
    }
}
