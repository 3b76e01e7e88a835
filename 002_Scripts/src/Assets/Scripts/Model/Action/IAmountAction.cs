/*
 * Adds a current amount to a character action, together with maximum and minimum values.
 */
namespace MINELIX.Tragic.Model.Action
{
    public interface IAmountAction : ICharacterAction
    {
        int Amount { get; set; }
        int MaxAmount { get; set; }
        int MinAmount { get; set; }
    }
}
