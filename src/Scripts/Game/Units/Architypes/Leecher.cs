/*
 * Unit subclass whose Awake and Update only defer to Unit.
 */
using RALRENOR.Units.Goals;
using UnityEngine;

namespace RALRENOR.Units
{
  public class Leecher : Unit {
    public override void Awake() {
      base.Awake();
    }

    public override void Update() {
      base.Update();
    }
  }
}
