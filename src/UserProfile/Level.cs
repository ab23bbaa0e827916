using System;

namespace UserProfile
{
    /// <summary>
    /// A saved level entry, matched by Name.
    /// </summary>
    [Serializable]
    public class Level
    {
        public string Name;
    }
}
