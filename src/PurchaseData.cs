/*
 * Serializable containers for purchase records. Each PurchaseData holds a token, payload, status
 * and package id, and PurchaseDataList wraps a list of them.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PurchaseData
{
    public string PurchaseTokenData { get; set; }

    public string PurchasePayload { get; set; }

    public PurchaseDataStatus Status { get; set; }

    public string PackageId { get; set; }
}

[Serializable]
public class PurchaseDataList
{
    public PurchaseDataList()
    {
        PurchaseDatas = new List<PurchaseData>();
    }

    public List<PurchaseData> PurchaseDatas { get; set; }
}
