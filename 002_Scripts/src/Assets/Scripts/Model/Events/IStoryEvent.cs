/*
 * A game event that also carries a settable ID and title.
 */
namespace MINELIX.Tragic.Model.Events
{
    public interface IStoryEvent : IGameEvent
    {
        string ID { get; set; }
        string Title { get; set; }
    }
}
