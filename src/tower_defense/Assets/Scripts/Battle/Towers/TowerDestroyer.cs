/*
 * ProjectileTower that marks itself EntityType.TowerDestroyer after base Awake.
 */
namespace RALRENOR
{
    public class TowerDestroyer : ProjectileTower
    {
        public override void Awake()
        {
            base.Awake();
            _setType(EntityType.TowerDestroyer);
        }
    }
}
