/*
 * ProjectileUnit subclass whose Awake and Update only call the base versions and add nothing.
 */
using RALRENOR.Entities;
using RALRENOR.Entities.AI;
using RALRENOR.Units.Goals;
using UnityEngine;

namespace RALRENOR.Units
{
  public class Medic : ProjectileUnit {
    public override void Awake() {
      base.Awake();
    }

    public override void Update() {
      base.Update();
    }
  }
}
