/*
 * Changes the encounter's current energy when a card is played or the component is used, and
 * describes that change in card text. PlayCard resolves the amount, caps the new total at
 * MaxEnergy and adds a gain or lose narrative. A negative amount lowers energy.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Linq;

namespace MINELIX.Tragic.Model.Component
{
    public class AddEnergy : IAmountComponent,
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
        public AddEnergy()
        {
            Amount = 0;
            ConditionalAmount = ConditionalValueMethod.None;
            AppliesTo = TargetType.Self;
            Trigger = ComponentTrigger.CardPlay;

        }
        /// <summary>
        /// Sets the amount after the default constructor has set the other defaults.
        /// </summary>
        public AddEnergy(int amount) : this()
        {   
            Amount = amount;
        }
        public AddEnergy(AddEnergy other)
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
            
            // Only the upper bound is applied. Example: CurrentEnergy 2 and MaxEnergy 3 give 3 for
            // amount 2 and 1 for amount -1.
            encounter.CurrentEnergy = Math.Min(encounter.MaxEnergy, encounter.CurrentEnergy+amount);
            // The sign picks the verb and the size of the change is printed, so -2 reads "You lose
            // 2 energy."
            result.AddNarrative(string.Format("You {0} {1} energy.",  (amount < 0 ? "lose" : "gain"), (amount < 0 ? -amount : amount) ));
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            var result = new PlayCardResult(encounter,null, target);
            PlayCard(encounter, null, target,result);
            return new GameEventResult(result);
        }

        public string ModifyEffectDescription(string source)
        {
            // Generated text follows the same sign rule, so Amount -1 gives "Lose 1 energy". For a
            // non-empty source, {EnergyAmount} is replaced by the signed Amount.
            if(string.IsNullOrEmpty(source))
            {
                return string.Format("{0} {1} energy", 
                    (Amount < 0 ? "Lose" : "Gain"), 
                    (Amount < 0 ? -Amount : Amount));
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
            return new AddEnergy(this);
        }
#endregion

    }
}
