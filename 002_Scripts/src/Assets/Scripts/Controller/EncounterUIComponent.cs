/*
 * Names the encounter UI parts that can be shown one at a time, as the tutorial does through
 * ShowUIComponent.
 */
namespace MINELIX.Tragic.Controller
{
    public enum EncounterUIComponent
    {
        PlayerCharacter,
        OpponentCharacter,
        OpponentIntention,
        CardAction,
        CardActionDrag,
        EnergyDisplay,
        DeckDisplay,
        DiscardDisplay,
        EndTurnButton,
    }
}
