/*
 * Describes a buyable post-process effect: Id reads from PostProcessId and ignores writes, and the
 * effect is given by a class name string plus name/value string parameter pairs.
 */
using System;

namespace Info
{
    [Serializable]
    [AnalyticPurchasable(Category = "Post Process")]
    public class PostProcessPurchasableItem : NoneLevelBasePurchasableItem
    {
        public string Name;
        public int PostProcessId;
        public string PostProcessClass;
        public PostProcessParameter[] PostProcessParameters;

        public override long Id
        {
            get { return PostProcessId; }
            set { }
        }

        public override string GetName()
        {
            return Name;
        }
    }

    [Serializable]
    public class PostProcessParameter
    {
        public string Name;
        public string Value;
    }
}
