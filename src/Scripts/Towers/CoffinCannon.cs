/*
 * Behaves as a ProjectileTower whose Awake also tags it as EntityType.CoffinCannon.
 */
namespace RALRENOR {
public class CoffinCannon : ProjectileTower
{
        public override void Awake()
        {
                base.Awake();
                _setType(EntityType.CoffinCannon);
        }
}
}
