/*
 * A card component that raises the main player's maximum and current hit points by a fixed or
 * conditionally resolved amount. PlayCard applies it and records the change in the result; Use
 * wraps the same work for triggers without a card, and ModifyEffectDescription fills a card text's
 * {Amount} placeholder or supplies a default text.
 */
using MINELIX.Tragic.Model.Events;
using System;

namespace MINELIX.Tragic.Model.Component
{
    public class AddMaxHitPoints : IAmountComponent,
        IComponent,
        ICardPlayable,
        IUseableComponent,
        IEffectDescriptionModifier
    {
#region Properties
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; }
        public int Amount { get; set; }
        public ConditionalValueMethod ConditionalAmount { get; set; }
#endregion

#region Constructors
        public AddMaxHitPoints()
        {
            Amount = 0;
            ConditionalAmount = ConditionalValueMethod.None;
            // Defaults: a card-play trigger aimed at the player, with amount 0.
            AppliesTo = TargetType.Self;
            Trigger = ComponentTrigger.CardPlay;
        }
        public AddMaxHitPoints(AddMaxHitPoints other)
        {
            if(other==null)
            {
                 throw new ArgumentNullException("other");
            }
            Amount = other.Amount;
            ConditionalAmount = other.ConditionalAmount;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
        }
#endregion

#region Methods
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            int amount = Amount;
            if(ConditionalAmount != ConditionalValueMethod.None)
            {
                // A conditional amount replaces Amount, resolved from the current encounter's
                // history for this target and result.
                amount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }

            // The new hit points come with the raised maximum.
            PlayerCharacter mainPlayer = GameData.GetInstance().MainPlayer;
            // The main player is changed whatever target was passed; the maximum rises first so
            // the cap in IncreaseHitPoints does not cut the gain: 30 of 30 plus 5 gives 35 of 35.
            mainPlayer.IncreaseMaxHitPoints(amount);
            mainPlayer.IncreaseHitPoints(amount);
            result.IsCharacterSheetUpdateRequired = true;
            result.AddNarrative(string.Format("Your Max HP increases by {0}.", amount));
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            // No card is passed, so PlayCard runs with a null card.
            var result = new PlayCardResult(encounter,null, target);
            PlayCard(encounter, null, target,result);
            return new GameEventResult(result);
        }

        public string ModifyEffectDescription(string source)
        {
            if(string.IsNullOrEmpty(source))
            {
                return string.Format("Increase your Max HP by {0}", Amount);
            }
            else
            {
                // The description uses the fixed Amount, even when the played amount is
                // conditional.
                return source.Replace("{Amount}", Amount.ToString());
            }
        }
#endregion

#region IComponent
        public IComponent MakeCopy()
        {
            return new AddMaxHitPoints(this);
        }
#endregion

    }
}
