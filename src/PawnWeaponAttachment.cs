/*
 * Serializable data for one weapon attachment. KerimPawn picks the first entry whose PawnCodeNames
 * contains its character code, then reads the force shown and force blocked child name lists.
 */
using UnityEngine;

[System.Serializable]
public class PawnWeaponAttachment
{
    public string[] PawnCodeNames;
    public string AttachmentBone;
    public string[] ForwardedTransformNames;
    public float AttachmentAngle;
    public Vector3 AttachmentOffset;

    public string[] ForceBlockedTransforms;
    public string[] ForceShownTransforms;

    public string[] CharacterAttackAnimations;
    public string[] CharacterExtraAttackAnimations;
    public string CharacterIdleAnimation;
    public string[] CharacterExtraIdleAnimations;
}
