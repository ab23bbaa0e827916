/*
 * Lazily loads the ThugInfo asset from Resources on first access, calls Initialize once, then
 * returns the cached instance.
 */
using UnityEngine;

public static class InfoResolver
{
    private static Info.ThugInfo _thugInfo;
    public static Info.ThugInfo ThugInfo
    {
        get
        {
            if (_thugInfo != null)
                return _thugInfo;
            _thugInfo = Resources.Load<Info.ThugInfo>("ThugInfo");
            _thugInfo.Initialize();
            return _thugInfo;
        }
    }
}
