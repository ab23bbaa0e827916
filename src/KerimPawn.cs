/*
 * Player pawn that scales a mustache child with how loud its dialog audio is, and reports which
 * child transforms the active weapon's attachment forces shown or hidden. Unity's Start, Update
 * and OnDestroy call BeginPlay, InternalTick and EndPlay. Each Tick, after the base tick, scales
 * the mustache while IsDialogPlaying is true and sets it back to unit scale otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class KerimPawn : PlayerPawn, IAnimationTransformConstraintProvider
{
    public float MustachScale;

    private void Start()
    {
        BeginPlay();
    }

    private void Update()
    {
        InternalTick();
    }

    private void OnDestroy()
    {
        EndPlay();
    }

    /// <summary>
    /// Returns an empty map in three cases: no weapon is active, a stick weapon is partway through
    /// a detach or attach, or no attachment lists this pawn's CharacterInfo.Code. Otherwise it maps
    /// each named child to true for force shown or false for force blocked.
    /// </summary>
    public Dictionary<Transform, bool> GetAnimationTransformEnablity()
    {
        var stickWeapom = InventoryManager.ActiveInventory as StickWeapon;

        if (InventoryManager.ActiveInventory == null || stickWeapom != null && stickWeapom.DetachAttachStarted)
            return new Dictionary<Transform, bool>();

        var weaponAttachment = InventoryManager.ActiveInventory.PawnWeaponAttachments
            .FirstOrDefault(attachment => attachment.PawnCodeNames.Contains(CharacterInfo.Code));

        if (weaponAttachment == null)
            return new Dictionary<Transform, bool>();

        var transforms = new Dictionary<Transform, bool>();

        foreach (var forceShownTransform in weaponAttachment.ForceShownTransforms)
        {
            // Dictionary.Add throws if the same child transform is found twice, for example from a
            // name that is in both the shown and blocked lists.
            transforms.Add(transform.FindChildStartWithRecursive(forceShownTransform), true);
        }

        foreach (var forceBlockedTransform in weaponAttachment.ForceBlockedTransforms)
        {
            transforms.Add(transform.FindChildStartWithRecursive(forceBlockedTransform), false);
        }

        return transforms;
    }

    protected override void BeginPlay()
    {
        base.BeginPlay();
    }

    protected override void Tick()
    {
        base.Tick();

        if (IsDialogPlaying)
        {
            var rawData = new float[1024];

            var readLouds = new List<float>();
            // Reads 1024 samples from each of output channels 0 and 1 and keeps each channel's
            // peak absolute value, so the loudness is the largest magnitude across both channels.
            for (int i = 0; i < 2; i++)
            {
                AudioSource.GetOutputData(rawData, i);
                readLouds.Add(rawData.Select(f => Mathf.Abs(f)).Max());
            }

            var readLoud = readLouds.Max();

            var t = transform.FindChildRecursive("TalkingMustache");
            // Scale grows in x and y only. A peak of 0.5 with MustachScale 2 gives 1 + 0.5 × 2 =
            // 2, so the scale is (2, 2, 1).
            t.localScale = new Vector3(1 + readLoud*MustachScale, 1 + readLoud*MustachScale, 1);
        }
        else
        {
            var t = transform.FindChildRecursive("TalkingMustache");
            t.localScale = new Vector3(1, 1, 1);
        }
    }
}
