/*
 * Buys, counts and opens boxes by id, and gives each box's activity delay.
 */
using System;

public interface ISkinnerBoxService
{
    void PurchaseBox(int boxId, PackageInfo packageInfo);
    int BoxCount(int boxId);
    Info.BoxItemInfo OpenBox(int boxId);
    TimeSpan GetBoxActivityDelay(int boxId);
}
