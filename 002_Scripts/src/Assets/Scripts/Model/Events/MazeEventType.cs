/*
 * Lists maze event types: fights, boss fights, health and essence losses and gains, repellent and
 * accessory.
 */
namespace MINELIX.Tragic.Model.Events
{
    public enum MazeEventType
    {
        Fight,
        BossFight,
        HealthLoss,
        HealthGain,
        EssenceLoss,
        EssenceGain,
        Repellent,
        Accessory
    }
}
