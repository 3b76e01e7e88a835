/*
 * A story event that also handles winning an encounter, returning a GameEventResult.
 */
namespace MINELIX.Tragic.Model.Events
{
    public interface IEventWithEncounters : IStoryEvent, IGameEvent
    {
        GameEventResult HandleEncounterWin();
    }
}
