using UnityEngine;

/// <summary>
/// A pigeon of the Kaftar power action ("powermode"/"Kaftar"). It flies toward +x at Speed.
/// </summary>
public class Kaftar : Actor
{
    public enum KaftarState
    {
        Flying,
        Ridan,
        EndFlying
    }

    public float Speed = 5;

    public KaftarState State { get; set; }

    protected virtual bool IsFlying()
    {
        return true;
    }

    protected override void Tick()
    {
        base.Tick();
        if (IsFlying())
        {
            transform.position = transform.position + new Vector3(Speed * Time.deltaTime, 0, 0);
        }
    }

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
}
