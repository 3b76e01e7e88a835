/*
 * Names three heal modes: lowest health, biggest drop and random.
 */
namespace MINELIX.Tragic.Model.Action
{
    public enum HealMode
    {
        LowestHealth,
        BiggestDrop,
        Random,
    }
}
