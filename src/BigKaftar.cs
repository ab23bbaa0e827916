using UnityEngine;

/// <summary>
/// The fat pigeon ("powermode"/"FatKaftar"). It hovers while dropping (Ridan) and owns the dropped
/// object, which goes when the pigeon is destroyed.
/// </summary>
public class BigKaftar : Kaftar
{
    public AnimationHelper AnimationHelper { get; private set; }

    public GameObject KaftarShitGameObject { get; set; }

    protected override bool IsFlying()
    {
        return State != KaftarState.Ridan;
    }

    protected override void BeginPlay()
    {
        AnimationHelper = gameObject.AddComponent<AnimationHelper>();
        base.BeginPlay();
    }

    protected override void EndPlay()
    {
        if (KaftarShitGameObject != null)
        {
            Destroy(KaftarShitGameObject);
        }
        base.EndPlay();
    }
}
