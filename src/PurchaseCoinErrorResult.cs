/*
 * Reasons a coin purchase can fail, including another purchase already in progress.
 */
using UnityEngine;

public enum PurchaseCoinErrorResult
{
    Failed,
    Canceled,
    AnotherPurchaseInAction,
    NotRegisterdUser,
    BazzarError
}
