/*
 * A card component that shifts the encounter's starting hand size by a fixed or conditionally
 * resolved amount, which may be negative. PlayCard applies the change and adds a sentence to the
 * result; Use runs the same work with no card, and ModifyEffectDescription builds the card text.
 */
using MINELIX.Tragic.Model.Events;
using System;

namespace MINELIX.Tragic.Model.Component
{
    /// <summary>
    /// Changes the number of cards drawn into the hand at the start of each turn of the encounter.
    /// </summary>
    public class ChangeHandCount : IAmountComponent,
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
        public ChangeHandCount()
        {
            Amount = 0;
            ConditionalAmount = ConditionalValueMethod.None;
            AppliesTo = TargetType.Self;
            Trigger = ComponentTrigger.CardPlay;
        }
        public ChangeHandCount(ChangeHandCount other)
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
                // A conditional amount replaces Amount entirely, resolved from the current
                // encounter's history.
                amount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }

            // Lasts for this encounter: each encounter starts from its template's hand size.
            encounter.StartingHandSize += amount;
            // The sentence gives the size of the change with "fewer" or "more": -1 gives "You draw
            // 1 fewer card at the start of each turn.", and 2 gives "2 more cards".
            result.AddNarrative(string.Format("You draw {0} {1} card{2} at the start of each turn.",
                (amount < 0 ? -amount : amount),
                (amount < 0 ? "fewer" : "more"),
                (amount == 1 || amount == -1 ? string.Empty : "s")));
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            // Use needs an encounter: PlayCard writes its StartingHandSize, which throws on null.
            var result = new PlayCardResult(encounter,null, target);
            PlayCard(encounter, null, target,result);
            return new GameEventResult(result);
        }

        public string ModifyEffectDescription(string source)
        {
            if(string.IsNullOrEmpty(source))
            {
                // With no source text a default is built, such as "Draw 2 more cards each turn";
                // Amount 0 reads "Draw 0 more cards each turn".
                return string.Format("Draw {0} {1} card{2} each turn",
                    (Amount < 0 ? -Amount : Amount),
                    (Amount < 0 ? "fewer" : "more"),
                    (Amount == 1 || Amount == -1 ? string.Empty : "s"));
            }
            else
            {
                // A given text only has its {Amount} placeholder replaced with the signed Amount,
                // for example "-1".
                return source.Replace("{Amount}", Amount.ToString());
            }
        }
#endregion

#region IComponent
        public IComponent MakeCopy()
        {
            return new ChangeHandCount(this);
        }
#endregion

    }
}
