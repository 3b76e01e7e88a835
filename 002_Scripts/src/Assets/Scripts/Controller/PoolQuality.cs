/*
 * Ranks pool quality in three steps: bad, good and great.
 */
namespace MINELIX.Tragic.Controller
{
    public enum PoolQuality
    {
        Bad,
        Good,
        Great
    }
}
