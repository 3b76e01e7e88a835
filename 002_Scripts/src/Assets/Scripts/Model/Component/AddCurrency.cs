/*
 * Gives the main player soul essence (currency) when a card is played or the component is used.
 * The amount is either the fixed Amount or, when ConditionalAmount is set, a value resolved from
 * the current encounter history. The result is flagged so that the character sheet gets refreshed.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;

namespace MINELIX.Tragic.Model.Component
{
    public class AddCurrency : IAmountComponent,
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
        public AddCurrency()
        {
            // The default adds nothing; AddCurrency(int) sets the amount on top of these defaults.
            Amount = 0;
            ConditionalAmount = ConditionalValueMethod.None;
            AppliesTo = TargetType.Self;
            Trigger = ComponentTrigger.CardPlay;

        }
        public AddCurrency(int amount) : this()
        {            
            Amount = amount;
        }
        public AddCurrency(AddCurrency other)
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
                // A resolved conditional value replaces Amount rather than adding to it.
                amount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }
            
            // The currency always goes to the main player, whatever the target and AppliesTo are.
            GameData.GetInstance().MainPlayer.AddCurrency(amount);
            // Tells the caller that the displayed currency is now out of date.
            result.IsCharacterSheetUpdateRequired = true;            
            result.AddNarrative(string.Format("You gain {0} soul essence.",amount));
        }

        /// <summary>
        /// Lets the same gain run outside card play, with no source card.
        /// </summary>
        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            var result = new PlayCardResult(encounter,null, target);
            PlayCard(encounter, null, target,result);
            return new GameEventResult(result);
        }

        public string ModifyEffectDescription(string source)
        {
            // An empty source gives generated text such as "Add 5 soul essence". Otherwise the
            // {EnergyAmount} token in the source is replaced by Amount, not by any conditional
            // value.
            if(string.IsNullOrEmpty(source))
            {
                return string.Format("Add {0} soul essence", Amount);
            }
            else
            {
                return source.Replace("{EnergyAmount}", Amount.ToString());
            }
        }
        #endregion

#region IComponent
        public IComponent MakeCopy()
        {
            return new AddCurrency(this);
        }
#endregion

    }
}
