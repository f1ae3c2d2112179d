using UnityEngine;
using RALRENOR.Audio;
using RALRENOR.Entities;
using RALRENOR.OptNet;

namespace RALRENOR {
///<summary>
/// This class is just for simpler code organization. This tower functions pretty much exactly the same as a ProjectileTower.
/// </summary>


public class CannonTower : ProjectileTower {
    public override void Awake() {
        base.Awake();
        // Set after base.Awake, so this type overwrites any type set there.
        _setType(EntityType.CannonTower);
    }
}
}
