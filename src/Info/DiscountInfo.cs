/*
 * Holds a discount ratio, cause and expiry; EmptyDiscount treats null, or an ExpireTime already
 * passed by local DateTime.Now, as no discount.
 */
using System;

namespace Info
{
    public class DiscountInfo
    {
        public int DiscountRatio { get; set; }
        public DiscountCause Cause { get; set; }
        public DateTime ExpireTime { get; set; }
    }

    public static class DiscountInfoExtenstions
    {
        public static bool EmptyDiscount(this DiscountInfo discountInfo)
        {
            return discountInfo == null ||
                   (DateTime.Now > discountInfo.ExpireTime);
        }
    }
}
