using System.Linq;
using UnityEngine;

/// <summary>
/// An item a pawn holds, kept on the pawn bone named by the attachment for the pawn's character.
/// Active inventories are shown and can be triggered; inactive ones are hidden.
/// </summary>
public abstract class Inventory : Actor
{
    public PawnWeaponAttachment[] PawnWeaponAttachments;
    private Transform _pawnAttachmentBoneTransform;

    public InventoryManager InventoryManager { get; set; }

    public Pawn Pawn
    {
        get { return InventoryManager.Pawn; }
    }

    /// <summary>
    /// Stable id of this kind of inventory.
    /// </summary>
    public string Name
    {
        get { return GetType().Name; }
    }

    public bool IsActive { get; private set; }

    protected Transform PawnAttachmentBoneTransform
    {
        get
        {
            if (_pawnAttachmentBoneTransform == null && PawnAttachment != null)
            {
                _pawnAttachmentBoneTransform = Pawn.transform.FindChildStartWithRecursive(PawnAttachment.AttachmentBone);
            }
            return _pawnAttachmentBoneTransform;
        }
    }

    private PawnWeaponAttachment PawnAttachment
    {
        get { return FindAttachment(Pawn.Cast<BasePawn>()); }
    }

    /// <summary>
    /// Shows the inventory and puts it on its bone. With deActivateOthers the pawn's other active
    /// inventories are deactivated; without it several can be active together.
    /// </summary>
    public void Activate(bool deActivateOthers)
    {
        if (deActivateOthers)
        {
            foreach (var inventory in InventoryManager.ActiveInventories.Where(inventory => inventory != this))
            {
                inventory.DeActivate();
            }
        }
        IsActive = true;
        gameObject.SetActive(true);
        var bone = PawnAttachmentBoneTransform;
        if (bone != null && IsAttachToPawn())
        {
            transform.parent = bone;
            transform.localPosition = PawnAttachment.AttachmentOffset;
            transform.localRotation = Quaternion.Euler(0, 0, PawnAttachment.AttachmentAngle);
        }
    }

    public virtual void DeActivate()
    {
        IsActive = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// The idle clip of the attachment for this pawn, or an empty name.
    /// </summary>
    public virtual string OverrideIdleAnimation(BasePawn pawn)
    {
        var attachment = FindAttachment(pawn);
        return attachment != null ? attachment.CharacterIdleAnimation : string.Empty;
    }

    public virtual void PlayIdleAnimation()
    {
    }

    public virtual void OnAttackCanceled()
    {
    }

    protected virtual bool IsAttachToPawn()
    {
        return true;
    }

    private PawnWeaponAttachment FindAttachment(BasePawn pawn)
    {
        return PawnWeaponAttachments.FirstOrDefault(attachment => attachment.PawnCodeNames.Contains(pawn.CharacterInfo.Code));
    }
}
