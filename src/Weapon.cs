/*
 * Base for inventory items that act as weapons: subclasses implement Trigger, and Unity's
 * lifecycle calls are forwarded to BeginPlay, InternalTick and EndPlay.
 */
using System.Linq;
using UnityEngine;


public abstract class Weapon : Inventory
{
	protected Weapon ()
	{
	}

    public virtual string OverrideAttackAnimation(BasePawn pawn, int triggerIndex)
    {
        // Uses the first attachment that lists the pawn's character code, and returns an empty
        // string when none matches or the index is out of range.
        var attachment = PawnWeaponAttachments.FirstOrDefault(attachmentItem => attachmentItem.PawnCodeNames.Contains(pawn.CharacterInfo.Code));
        return attachment != null && triggerIndex < attachment.CharacterAttackAnimations.Length ? attachment.CharacterAttackAnimations[triggerIndex] : string.Empty;
    }

    public abstract void Trigger(int index);


    void Start()
    {
        BeginPlay();
    }

    void Update()
    {
        InternalTick();
    }

    void OnDestroy()
    {
        EndPlay();
    }
}
