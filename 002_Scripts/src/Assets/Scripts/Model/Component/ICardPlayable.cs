/*
 * A useable component that can be played with a card, given the encounter, the card, a target
 * character and a PlayCardResult.
 */
namespace MINELIX.Tragic.Model.Component
{
    internal interface ICardPlayable : IUseableComponent, IComponent
    {
        void PlayCard(EnemyEncounter encounter, PlayerCard card, Character targetCharacter, PlayCardResult result);
    }
}
