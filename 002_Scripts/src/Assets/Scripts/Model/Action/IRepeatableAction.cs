/*
 * Adds a settable repeat count to a character action.
 */
namespace MINELIX.Tragic.Model.Action
{
    public interface IRepeatableAction : ICharacterAction
    {
        int Repeat { get; set; }
    }
}
