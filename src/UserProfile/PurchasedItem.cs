/*
 * A serializable class that declares no fields or members.
 */
using System;

namespace UserProfile
{
    [Serializable]
    public class PurchasedItem
    {
    }
}
