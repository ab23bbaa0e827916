/*
 * Unity component that starts, ticks and ends controller play with its GameObject's lifecycle, and
 * destroys itself once its pawn dies.
 */
using UnityEngine;

public class AiController : Controller {

  public float? ForceFaceDirection { get; set; }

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

  public override void PawnDied(Controller causer)
  {
    base.PawnDied(causer);
    DestroyObject(this);
  }
}
