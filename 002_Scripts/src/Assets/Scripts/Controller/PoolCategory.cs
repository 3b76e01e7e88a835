/*
 * Lists pool categories: health, effect card, attack card, item and maximum hit points.
 */
namespace MINELIX.Tragic.Controller
{
    public enum PoolCatgeory
    {
        Health,
        EffectCard,
        AttackCard,
        Item,
        MaxHitPoints
    }
}
