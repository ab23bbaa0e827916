using System;

namespace UserProfile
{
    /// <summary>
    /// Resume state of an endless level; Reseted means start over.
    /// </summary>
    [Serializable]
    public class SceneSavedData : ICloneable
    {
        public bool Reseted;
        public int LastSceneIndex;
        public int ReviveByCoinCount;
        public int ReviveByVideoCount;
        public int Lifes;
        public int MaxLifes;
        public float PowerModeCoolDown;
        public float GameTimer;
        public float Health;

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}
