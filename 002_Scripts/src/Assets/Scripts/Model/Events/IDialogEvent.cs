/*
 * A story event naming the dialog sequence it uses and the entry to start from.
 */
namespace MINELIX.Tragic.Model.Events
{
    public interface IDialogEvent : IStoryEvent, IGameEvent
    {
        string DialogSequenceID { get; set; }
        string InitialEntryID { get; set; }

    }
}
