/*
 * Adds new player cards to the encounter's discard pile, draw pile or hand when a card is played
 * or the component is used directly. PlayCard works out how many cards to make and asks
 * CreatePlayerCard for each one, which returns either a copy of one named template or a random
 * pick from the card pool. PlayCard then places each card and writes one narrative line to the
 * shared PlayCardResult. ModifyEffectDescription builds the card text from the same settings, and
 * AddLinkedEffects exposes the linked effects of a named template card. Instances are set up
 * through their properties and duplicated with MakeCopy.
 */
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text;

namespace MINELIX.Tragic.Model.Component
{
    public class AddCard : IAmountComponent,
        IComponent,
        ICardPlayable,
        IUseableComponent,
        IEffectDescriptionModifier,
        ILinkedEffectComponent
    {

#region Properties
        public ComponentTrigger Trigger { get; set; }
        public TargetType AppliesTo { get; set; }
        public int Amount {get; set;}
        /// <summary>
        /// When set, every created card is a copy of this template from the card pool and
        /// Classification and Rarity are ignored; when null or empty a random standard card is
        /// picked instead.
        /// </summary>
        public string PlayerCardID { get; set; }
        public CardType? Classification { get; set; }
        public AddCardDestination Destination { get; set; }
        /// <summary>
        /// Only has an effect when Destination is Hand: the added cards then cost 0 energy for the
        /// current turn.
        /// </summary>
        public bool IsFirstTurnFree { get; set; }
        /// <summary>
        /// Any value other than None replaces Amount at play time with a value resolved from the
        /// current encounter history.
        /// </summary>
        public ConditionalValueMethod ConditionalAmount { get; set; }
        public Rarity? Rarity { get; set; }
        #endregion

#region Constructors
        /// <summary>
        /// The defaults give one random card of any classification and rarity, put on top of the
        /// discard pile when the card is played.
        /// </summary>
        public AddCard()
        {
            Amount = 1;
            AppliesTo = TargetType.Self;
            Trigger = ComponentTrigger.CardPlay;
            PlayerCardID = null;
            Classification = null;
            Destination = AddCardDestination.Discard;            
            ConditionalAmount = ConditionalValueMethod.None;
            IsFirstTurnFree = false;
            Rarity = null;
        }
        /// <summary>
        /// Used by MakeCopy to duplicate every setting; throws when given null.
        /// </summary>
        public AddCard(AddCard other)
        {
            if(other==null)
            {
                 throw new ArgumentNullException("other");
            }
            Amount = other.Amount;
            PlayerCardID = other.PlayerCardID;
            Classification = other.Classification;
            Destination = other.Destination;
            IsFirstTurnFree = other.IsFirstTurnFree;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
            ConditionalAmount = other.ConditionalAmount;
            Rarity=other.Rarity;
        }
#endregion

#region Methods
        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // Counts cards meant for the Hand that went to the Discard pile because the hand had
            // already reached MaxHandSize.
            int handFullCount=0;
            int amount = Amount;
            if(ConditionalAmount != ConditionalValueMethod.None)
            {
                amount = GameData.GetInstance().History.CurrentEncounterHistory.ResolveConditionalValue(ConditionalAmount, target, result);
            }
            // Kept so that the single-card narrative can name the card that was created.
            List<PlayerCard> addedCards = new List<PlayerCard>();
            for(int i=0;i<amount;i++)
            {
                PlayerCard newCard = CreatePlayerCard();
                addedCards.Add(newCard);
                // The cost cut is applied before the hand check. If the card then overflows into
                // the discard pile, the branch below resets the delta to 0 so the card keeps its
                // normal cost there.
                if(IsFirstTurnFree && Destination == AddCardDestination.Hand)
                {
                    newCard.EnergyCostDelta = -1*newCard.BaseEnergyCost; // energy cost becomes 0 if playing it from the hand
                    newCard.IsEnergyDeltaCurrentTurnOnly = true; // the cost reduction only lasts for the current turn
                }
                if(Destination == AddCardDestination.Discard)
                {
                    encounter.DiscardDeck.AddTop(newCard);
                }
                else if(Destination == AddCardDestination.Draw)
                {
                    // Draw-pile cards are inserted at a shuffled position rather than on top.
                    encounter.DrawDeck.AddShuffled(newCard);
                }
                else if(Destination == AddCardDestination.Hand && encounter.Hand.Count<encounter.MaxHandSize)
                {
                    encounter.Hand.AddTop(newCard);
                }
                else if(Destination == AddCardDestination.Hand)
                {
                    encounter.DiscardDeck.AddTop(newCard);
                    newCard.EnergyCostDelta=0;
                    handFullCount++;
                }
                else throw new Exception("Unknown AddCardDestination");
            }

            // Picks one of three messages: some cards overflowed, all cards overflowed, or none
            // did. Example: amount 3 with handFullCount 1 gives "You attempt to add 3 cards to
            // your Hand but 1 card did not fit and was instead added to the Discard pile."
            if(handFullCount > 0)
            {
                if(handFullCount < amount)
                {
                    result.AddNarrative(
                        string.Format("You attempt to add {0} card{1} to your Hand but {2} card{3} did not fit and {4} instead added to the Discard pile.", 
                            amount, amount == 1 ? string.Empty : "s", 
                            handFullCount, handFullCount == 1 ? string.Empty : "s", 
                            handFullCount == 1 ? "was" :"were"));
                }
                else
                {
                    result.AddNarrative(
                        string.Format("Your hand was full, so {0} card{1} {2} added to the Discard pile instead.", 
                            handFullCount, handFullCount == 1 ? string.Empty : "s", 
                            handFullCount == 1 ? "was" :"were"));

                }
            }
            else
            {
                string destinationString = "your Hand";
                if(Destination == AddCardDestination.Discard)
                    destinationString = "the Discard pile";
                else if(Destination == AddCardDestination.Draw)
                    destinationString = "the Draw pile";

                // Only a single card is named. If a conditional value resolves to 0, the loop
                // makes no cards and the message reads "0 cards were added".
                if(amount==1)
                    result.AddNarrative(string.Format("A {0} card was added to {1}.", addedCards[0].Name, destinationString));
                else
                    result.AddNarrative(string.Format("{0} cards were added to {1}.", amount,destinationString));
            }
        }

        /// <summary>
        /// Runs the card-play logic with no source card and wraps the collected narrative in a
        /// GameEventResult.
        /// </summary>
        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            var result = new PlayCardResult(encounter,null, target);
            PlayCard(encounter, null, target,result);
            return new GameEventResult(result);
        }

        /// <summary>
        /// Appends to the list rather than replacing it. Adds nothing for random cards or for an ID
        /// that is not in the pool.
        /// </summary>
        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            if(!string.IsNullOrEmpty(PlayerCardID))
            {
                var gameData = GameData.GetInstance();
                if(gameData.PlayerCardPool.ContainsKey(PlayerCardID))
                {
                    effectIDs.AddRange(gameData.PlayerCardPool[PlayerCardID].LinkedEffects);
                }
            }
        }
        /// <summary>
        /// A non-empty source text is returned unchanged; otherwise the text is built from the
        /// settings. Example: for a named card, Amount 2 with Destination Hand and IsFirstTurnFree
        /// gives "Add 2 &lt;name&gt; cards to your Hand - they cost 0 this turn".
        /// </summary>
        public string ModifyEffectDescription(string source)
        {
            if(string.IsNullOrEmpty(source))
            {
                var builder = new StringBuilder();
                builder.Append("Add ");
                // A single card reads "a"; any other amount is written as a number.
                builder.Append(Amount==1 ? "a" : Amount.ToString());
                builder.Append(' ');
                if(!string.IsNullOrEmpty(PlayerCardID))
                {
                    builder.Append(GameData.GetInstance().PlayerCardPool[PlayerCardID].Name);  
                    builder.Append(" card");
                    builder.Append(Amount==1?string.Empty : "s");
                }
                else
                {
                    string rarity = PlayerCard.GetRarityName(Rarity);
                    string classification = PlayerCard.GetClassificationName(Classification);
                    builder.Append("random ");
                    // Rarity comes before classification when both have names, and either is left
                    // out when its name is empty.
                    if(!string.IsNullOrEmpty(rarity) || !string.IsNullOrEmpty(classification))
                    {
                        if(string.IsNullOrEmpty(rarity))
                        {
                            builder.Append(classification);
                        }
                        else if(string.IsNullOrEmpty(classification))
                        {
                            builder.Append(rarity);
                        }
                        else
                        {
                            builder.Append(rarity);
                            builder.Append(' ');
                            builder.Append(PlayerCard.GetClassificationName(Classification));
                        }
                    }
                    builder.Append(" card");
                    builder.Append(Amount==1?string.Empty : "s");
                }
                builder.Append(" to ");
                if(Destination == AddCardDestination.Discard)
                {
                    builder.Append("the Discard pile");
                }
                else if(Destination == AddCardDestination.Draw)
                {
                    builder.Append("the Draw pile");
                }
                else if(Destination == AddCardDestination.Hand)
                {
                    builder.Append("your Hand");
                }
                if(IsFirstTurnFree && Destination == AddCardDestination.Hand)
                {
                    builder.Append(string.Format(" - {0} cost{1} 0 this turn", Amount==1? "it": "they", Amount==1?"s":string.Empty));
                }
                
                return builder.ToString();
            }
            else
            {
                return source;
            }
        }
        #endregion

#region IComponent
        public IComponent MakeCopy()
        {
            return new AddCard(this);
        }
#endregion

#region Internal
        /// <summary>
        /// Each call asks a template for a new instance through CreateFromTemplate.
        /// </summary>
        private PlayerCard CreatePlayerCard()
        {
            var gameData = GameData.GetInstance();
            var mainChar = gameData.MainPlayer;
            var random = gameData.GameRandom;
            if(!string.IsNullOrEmpty(PlayerCardID))
            {
                return gameData.PlayerCardPool[PlayerCardID].CreateFromTemplate() as PlayerCard;
            }
            else
            {
                // A random candidate must be in the Standard group and allowed for the main
                // player's class. It must also match Classification and Rarity, but only when
                // those are set.
                var allCards = gameData.PlayerCardPool.Values.Where(
                    (c) => c.IsAllowedForClass(mainChar.Class)
                        && c.Group== CardGroup.Standard
                        && (Classification != null  ? c.Classification == Classification : true)
                        && (Rarity != null  ? c.Rarity == Rarity : true)
                ).ToList();
                // Picks uniformly over the filtered list using the shared game random source.
                return allCards[random.Next(allCards.Count)].CreateFromTemplate() as PlayerCard;
            }

        }
#endregion
    }
}
