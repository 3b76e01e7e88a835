/*
 * Runs the player's side of a card-based enemy encounter: it checks whether a card may target a
 * character, plays and finishes cards, draws, discards and burns them, and handles enemy deaths
 * and undead removal. A card is played in two steps: PlayCard fires the card's CardPlay components
 * and item reactions, then FinishPlayOfCard spends energy and burns or discards the card. Draw,
 * discard and burn each fire card and item components tied to their trigger, and keep only events
 * that produced narrative in a TriggeredEventCollection the caller passes down. Four boolean flags
 * on the instance stop a reaction from re-entering the same loop while it runs. Draw, discard and
 * burn clear a card from every pile before placing it, so the card ends up in one pile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;
using MINELIX.Tragic.Model.Component;
using MINELIX.Tragic.Model.Events;

namespace MINELIX.Tragic.Encounter
{
    /// <summary>
    /// Holds no pile state of its own; every pile, the hand and the energy live on the
    /// EnemyEncounter passed to each call.
    /// </summary>
    public class CombatManager
    {
        /// <summary>
        /// Supplies the main player, the effect pool, the turn history and the random source;
        /// several methods read the player through GameData.GetInstance() instead, sometimes in the
        /// same call.
        /// </summary>
        private GameData Data { get; set; }
        public Attacks AttackManager { get; private set; }
        public TurnCompletion TurnManager { get; private set; }
        /// <summary>
        /// Set while DrawCard runs a drawn card's own CardDraw components, so a nested DrawCard on
        /// this instance skips that loop but still places its card.
        /// </summary>
        private bool InCardDrawCardRecursion { get; set; }
        /// <summary>
        /// Set while DrawCard runs item CardDraw reactions, so an item that draws a card does not
        /// fire item reactions again for that inner draw.
        /// </summary>
        private bool InItemDrawCardRecursion {get;set;}
        /// <summary>
        /// Set while DiscardCard runs item CardDiscarded reactions; the card's own CardDiscarded
        /// components are not guarded by it.
        /// </summary>
        private bool InDiscardCardRecursion { get; set; }
        /// <summary>
        /// Set while BurnCard runs item CardDestroyed reactions; the burned card's own components
        /// run even when nested.
        /// </summary>
        private bool InBurnCardRecursion { get; set; }

        /// <summary>
        /// Attacks and TurnCompletion get the same GameData; the discard and burn flags start false
        /// as the bool default.
        /// </summary>
        public CombatManager(GameData data)
        {
            Data = data;
            AttackManager = new Attacks(data);
            TurnManager = new TurnCompletion(data);
            InItemDrawCardRecursion = false;
            InCardDrawCardRecursion = false;
        }

        /// <summary>
        /// Runs a fixed series of checks and returns false at the first that fails. A null target
        /// means "no target". For example, an Effect card played while the player has NoEffects is
        /// rejected before its target type is looked at.
        /// </summary>
        public bool IsValidTargetForCard(PlayerCard card, Character targetCharacter)
        {
            if (card == null)
                throw new ArgumentNullException("card");

            if (card.HasComponent<Inert>())
                return false;

            // The condition is checked only when Conditional is the card's sole component; a card
            // with other components passes here whatever the condition says.
            if (card.Components.Count == 1 && card.HasComponent<Conditional>() && !card.GetComponent<Conditional>().Evaluate(Data.CurrentEnemyEncounter, targetCharacter))
                    return false;

            if (card.Classification == CardType.Attack && Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.NoAttacks))
                return false;

            if (card.Classification == CardType.Effect && Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.NoEffects))
                return false;

            // Applies to any target, so a Self card is also refused while the player carries
            // Protected.
            if (targetCharacter != null && targetCharacter.Effects.ContainsKey(CharacterEffectID.Protected))
                return false;

            if (targetCharacter != null && targetCharacter.HitPoints == 0)
                return false;

            // Target-type checks come last, after every effect-based refusal has had its chance to
            // return false.
            if (card.Targets == TargetType.NoTarget)
                return targetCharacter == null;

            if (card.Targets == TargetType.Self)
                return targetCharacter == Data.MainPlayer;

            // AllOpponents cards still take a single Enemy as their target here, the same as
            // SingleOpponent.
            if (card.Targets == TargetType.SingleOpponent || card.Targets == TargetType.AllOpponents)
                return targetCharacter is Enemy;

            // Reached only for a TargetType not listed above.
            throw new Exception("Unexpected card TargetType");
        }

        /// <summary>
        /// Creates the result and sends triggered item events into that result's own collection.
        /// </summary>
        public PlayCardResult PlayCard(EnemyEncounter encounter, PlayerCard card, Character targetCharacter)
        {
            PlayCardResult result = new PlayCardResult(encounter, card, targetCharacter);
            return PlayCard(encounter, card, targetCharacter, result, result.TriggeredEvents);
        }


        public PlayCardResult PlayCard(EnemyEncounter encounter, PlayerCard card, Character targetCharacter, PlayCardResult result)
        {
            return PlayCard(encounter, card, targetCharacter, result, result.TriggeredEvents);
        }

        /// <summary>
        /// Fires the card's effects without spending energy or moving the card; FinishPlayOfCard
        /// does those. Returns the result object it was given, now filled in.
        /// </summary>
        public PlayCardResult PlayCard(EnemyEncounter encounter, PlayerCard card, Character targetCharacter, PlayCardResult result, TriggeredEventCollection events)
        {
            if (card.HasComponent<Inert>())
                throw new Exception("Should not be able to play an inert card");

            // A failed sole condition ends the play with only a narrative: no TotemWard penalty,
            // no card components and no item reactions.
            if (card.Components.Count == 1 && card.HasComponent<Conditional>() && !card.GetComponent<Conditional>().Evaluate(encounter, targetCharacter))
            {
                result.AddNarrative(String.Format("The condition for {0} has not been met.", card.Name));
                return result;
            }

            if (card.Classification == CardType.Effect)
            {
                // Each living or dead enemy that carries TotemWard adds one C_DISTRACTION card to
                // the discard pile; with two such enemies, Amount is 2. This runs before the
                // card's own components.
                int totemCount = encounter.Enemies.Count<Enemy>(e => e.Effects.ContainsKey(CharacterEffectID.TotemWard));
                if (totemCount > 0)
                {
                    new AddCard
                    {
                        Amount = totemCount,
                        PlayerCardID = "C_DISTRACTION",
                        Destination = AddCardDestination.Discard,
                        IsFirstTurnFree = false,
                        AppliesTo = TargetType.Self,
                        Trigger = ComponentTrigger.Use
                    }.PlayCard(encounter, null, Data.MainPlayer, result);
                }
            }

            // Only ICardPlayable components triggered on CardPlay run, each against the chosen
            // target and writing into the same result.
            bool foundUsableComponent = false;
            foreach (ICardPlayable playable in card.Components.OfType<ICardPlayable>().Where(c => c.Trigger == ComponentTrigger.CardPlay))
            {
                foundUsableComponent = true;
                playable.PlayCard(encounter, card, targetCharacter, result);
            }

            // A card with no such component is still played, and only this narrative records it.
            if(!foundUsableComponent)
                result.AddNarrative(String.Format("You play your {0} card to remove it from your hand.", card.Name));

            // An item reacts to the general CardPlay trigger or to the one matching this card's
            // type, for example CardPlayAttack for an Attack card.
            foreach (Item item in GameData.GetInstance().MainPlayer.Items.Values)
            {
                var useable = item.Components.OfType<IUseableComponent>()
                                      .Where(c => c.Trigger == ComponentTrigger.CardPlay
                                      || (card.Classification == CardType.Attack && c.Trigger == ComponentTrigger.CardPlayAttack)
                                      || (card.Classification == CardType.Curse && c.Trigger == ComponentTrigger.CardPlayCurse)
                                      || (card.Classification == CardType.Effect && c.Trigger == ComponentTrigger.CardPlayEffect)
                                      );
                foreach (IUseableComponent use in useable)
                {
                    // The event is tagged CardPlay even when a type-specific trigger matched.
                    TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.CardPlay, item);
                    evt.CardSource = card;
                    evt.EventResult.MergeNarratives(use.Use(encounter, encounter.DetermineTargetForPlayer(use.AppliesTo)));

                    // Reactions that returned no narrative are dropped and never reach the events
                    // collection.
                    if (evt.EventResult.Narrative.Count > 0)
                        events.Add(evt);
                }
            }
            return result;
        }

        /// <summary>
        /// Uses a fresh result with the player as target, so any narrative and events from this
        /// finish are not returned to the caller.
        /// </summary>
        public void FinishPlayOfCard(EnemyEncounter encounter, PlayerCard card)
        {
            FinishPlayOfCard(encounter, card, new PlayCardResult(encounter, card, GameData.GetInstance().MainPlayer));
        }

        public void FinishPlayOfCard(EnemyEncounter encounter, PlayerCard card, PlayCardResult result)
        {
            // Explosive drains all energy whatever the cost: with 5 energy and cost 2 the player
            // ends at 0, where a normal card would leave 3.
            if (card.HasComponent<Explosive>())
            {
                encounter.CurrentEnergy = 0;
            }
            else
            {
                encounter.CurrentEnergy -= card.EnergyCost;
            }

            // Taken out of the hand before it is moved, so it cannot be left in the hand as well
            // as in the discard or destroyed pile.
            if (encounter.Hand.Cards.Contains(card))
                encounter.Hand.Remove(card);

            // A cost change meant for this turn only is cleared once the card is played.
            if (card.EnergyCostDelta != 0 && card.IsEnergyDeltaCurrentTurnOnly)
                card.EnergyCostDelta = 0;

            // Incinerate removes the card from the player's permanent deck; it still passes
            // through burn or discard below for this encounter's piles.
            if (card.HasComponent<Incinerate>())
            {
                GameData.GetInstance().MainPlayer.RemoveFromDeck(card); 
                result.AddNarrative(String.Format("Playing your {0} card incinerates it, permanently removing it from your Deck.", card.Name));
            }
                
            // Discard here passes triggerOnDiscard false, so a played card fires no CardDiscarded
            // reactions and is not logged as discarded.
            if (card.HasComponent<Burn>())
                BurnCard(encounter, card, result.TriggeredEvents);
            else
                DiscardCard(encounter, card, false, result.TriggeredEvents);

            // Logged as played after it has been moved to its final pile.
            Data.History.CurrentEncounterHistory.CurrentTurnHistory.CardsPlayed.Add(card);
        }

        /// <summary>
        /// Events from this draw go into a throwaway collection.
        /// </summary>
        public Card DrawCard(EnemyEncounter encounter)
        {
            return DrawCard(encounter, new TriggeredEventCollection());
        }

        /// <summary>
        /// Returns null when drawing is blocked or no card is left in the draw and discard piles;
        /// callers must handle null.
        /// </summary>
        public Card DrawCard(EnemyEncounter encounter, TriggeredEventCollection events)
        {
            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            if (player.Effects.ContainsKey(CharacterEffectID.NoCardDraw))
            {
                string msg = String.Format("You are unable to draw any additional cards due to being {0}.", player.Effects[CharacterEffectID.NoCardDraw].Name);
                // The message is added once per collection, so a loop of blocked draws sharing one
                // collection shows it only once.
                if(!events.Narratives.Contains(msg))
                    events.AddNarrative(msg);
                return null;
            }
                

            // An empty draw pile is refilled from a shuffled discard pile; if both are empty the
            // second check returns null.
            if (encounter.DrawDeck.Count == 0)
                RefillDrawDeck(encounter);

            if (encounter.DrawDeck.Count == 0)
                return null;

            // The top card goes through the full draw handling and lands on top of the hand.
            Card card = encounter.DrawDeck.TakeTop();
            return DrawCard(encounter, card, events);
        }

        /// <summary>
        /// Draws a given card, not the top of the draw pile, placing it on top of the hand with a
        /// throwaway event collection.
        /// </summary>
        public Card DrawCard(EnemyEncounter encounter, Card card)
        {
            return DrawCard(encounter, card, new TriggeredEventCollection(), true);
        }

        public Card DrawCard(EnemyEncounter encounter, Card card, TriggeredEventCollection events)
        {
            return DrawCard(encounter, card, events, true);
        }

        /// <summary>
        /// Applies draw effects to a card taken from anywhere, then moves it to the hand or, if the
        /// hand is full, to the discard pile. NoCardDraw is checked again because this overload can
        /// be called directly; here the message is not de-duplicated.
        /// </summary>
        public Card DrawCard(EnemyEncounter encounter, Card card, TriggeredEventCollection events, bool addToTop)
        {
            GameData GameData = GameData.GetInstance();
            PlayerCard pCard = card as PlayerCard;
            PlayerCharacter player = GameData.GetInstance().MainPlayer;

            //  Immediately after taking a card from the deck
            if (player.Effects.ContainsKey(CharacterEffectID.NoCardDraw))
            {
                events.AddNarrative(String.Format("You were unable to draw a card due to {0}.", player.Effects[CharacterEffectID.NoCardDraw].Name));
                return null;
            }

            // Next(4) rolls 0 to 3, and the delta is set so base cost plus delta equals the roll:
            // base 2 rolled to 0 gives a delta of -2.
            if(Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.RandomEnergyCost))
            {
                int cost = GameData.GameRandom.Next(4);
                pCard.EnergyCostDelta = cost - pCard.BaseEnergyCost;
            }

            // One 50% roll per draw; on success every reversible component on the card flips
            // together.
            if(Data.MainPlayer.Effects.ContainsKey(CharacterEffectID.RandomPolarity) 
                && pCard.HasComponent<IDamageTypeReversable>()
                && GameData.GameRandom.NextDouble() < 0.50)
            {
                foreach (var reverse in pCard.Components.OfType<IDamageTypeReversable>())
                {
                    reverse.ReverseDamageType();
                }
            }

            // Runs the card's own CardDraw components; Curse cards also match CardDrawCurse. A
            // non-Self component hits a random entry of encounter.Enemies, which therefore must
            // not be empty.
            if (!InCardDrawCardRecursion)
            {
                InCardDrawCardRecursion = true;//  Prevent recursion
                // The flag is cleared only after the loop, so any draw a component makes from
                // inside it skips this block.
                foreach (ICardPlayable playable in pCard.Components.OfType<ICardPlayable>().Where(c =>
                                (c.Trigger == ComponentTrigger.CardDraw ||
                                (pCard.Classification == CardType.Curse && c.Trigger == ComponentTrigger.CardDrawCurse)
                                )
                                ))
                {
                    TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.CardDraw, pCard);

                    if (playable.AppliesTo == TargetType.Self)
                        evt.EventResult.MergeNarratives(playable.Use(encounter, Data.MainPlayer));
                    else
                        evt.EventResult.MergeNarratives(playable.Use(encounter, encounter.Enemies[Data.GameRandom.Next(encounter.Enemies.Count)]));

                    if (evt.EventResult.Narrative.Count > 0)
                        events.Add(evt);
                }
                InCardDrawCardRecursion = false;
            }

            // Items react to every drawn card, and also to CardDrawCurse when the card is a Curse.
            if (!InItemDrawCardRecursion)
            {
                InItemDrawCardRecursion = true;//  Prevent recursion
                foreach (Item item in player.Items.Values)
                {
                    var useable = item.Components.OfType<IUseableComponent>()
                                                 .Where(c =>
                                        (c.Trigger == ComponentTrigger.CardDraw ||
                                        (pCard.Classification == CardType.Curse && c.Trigger == ComponentTrigger.CardDrawCurse)
                                        ));
                    foreach (IUseableComponent use in useable)
                    {
                        TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.CardDraw, item);
                        evt.CardSource = pCard;
                        evt.EventResult.MergeNarratives(use.Use(encounter, encounter.DetermineTargetForPlayer(use.AppliesTo)));

                        if (evt.EventResult.Narrative.Count > 0)
                            events.Add(evt);
                    }
                }
                InItemDrawCardRecursion = false;
            }

            // The card is cleared from every pile first, so it ends up in the hand or the discard
            // pile but not in both.
            RemoveCardFromAllDecks(encounter, card);

            // With MaxHandSize 10 and 10 cards held, the drawn card goes to the discard pile, with
            // no discard triggers.
            if (encounter.Hand.Count < encounter.MaxHandSize)
            {
                if (addToTop)
                    encounter.Hand.AddTop(card);
                else
                    encounter.Hand.AddBottom(card);
            }
            else
            {
                events.AddNarrative("Your hand was too full and so a card you drew was placed in the Discard pile instead.");
                DiscardCard(encounter, card, false, events);
            }

            // Returned even when it went to the discard pile, so a non-null result does not mean
            // the card is in the hand.
            return card;
        }

        /// <summary>
        /// Events from this discard go into a throwaway collection.
        /// </summary>
        public void DiscardCard(EnemyEncounter encounter, Card card, bool triggerOnDiscard)
        {
            DiscardCard(encounter, card, triggerOnDiscard, new TriggeredEventCollection());
        }
        
        /// <summary>
        /// With triggerOnDiscard, the card's CardDiscarded components run first, then item
        /// reactions; without it, the card is only moved. The move and the energy reset happen
        /// either way.
        /// </summary>
        public void DiscardCard(EnemyEncounter encounter, Card card, bool triggerOnDiscard, TriggeredEventCollection events)
        {
            if (triggerOnDiscard)
            {
                if (card.Components.OfType<IUseableComponent>().Count(c => c.Trigger == ComponentTrigger.CardDiscarded) > 0)
                {
                    foreach (IUseableComponent use in card.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.CardDiscarded))
                    {
                        TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.CardDiscarded, card as PlayerCard);
                        // A Self component targets the player; any other target type picks a
                        // random enemy, including enemies at zero hit points.
                        if (use.AppliesTo == TargetType.Self)
                        {
                            evt.EventResult.MergeNarratives(use.Use(encounter, Data.MainPlayer));
                        }
                        else
                        {
                            Enemy enemy = encounter.Enemies[GameData.GetInstance().GameRandom.Next(encounter.Enemies.Count)];
                            evt.EventResult.MergeNarratives(use.Use(encounter, enemy));
                        }
                        if (evt.EventResult.Narrative.Count > 0)
                            events.Add(evt);
                    }
                }

                // Item reactions are skipped for a discard made from inside another item's discard
                // reaction.
                if (!InDiscardCardRecursion)
                {
                    InDiscardCardRecursion = true;//  Prevent recursion
                    foreach (Item item in GameData.GetInstance().MainPlayer.Items.Values)
                    {
                        var useable = item.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.CardDiscarded);
                        foreach (IUseableComponent use in useable)
                        {
                            TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.CardDiscarded, item);
                            evt.CardSource = card as PlayerCard;
                            evt.EventResult.MergeNarratives(use.Use(encounter, encounter.DetermineTargetForPlayer(use.AppliesTo)));

                            if (evt.EventResult.Narrative.Count > 0)
                                events.Add(evt);
                        }
                    }
                    InDiscardCardRecursion = false;
                }
            }

            
            PlayerCard pCard = card as PlayerCard;
            // A this-turn-only cost change does not last once the card leaves the hand.
            if (pCard.EnergyCostDelta != 0 && pCard.IsEnergyDeltaCurrentTurnOnly)
                pCard.EnergyCostDelta = 0;

            // Cleared from all piles, then placed on top of the discard pile.
            RemoveCardFromAllDecks(encounter, card);
            encounter.DiscardDeck.AddTop(card);

            // Only triggered discards are logged, so cards moved here by FinishPlayOfCard or an
            // overfull hand don't count as discarded.
            if(triggerOnDiscard)
                Data.History.CurrentEncounterHistory.CurrentTurnHistory.CardsDiscarded.Add(card as PlayerCard);

        }

        /// <summary>
        /// Events from this burn go into a throwaway collection.
        /// </summary>
        public void BurnCard(EnemyEncounter encounter, Card card)
        {
            BurnCard(encounter, card, new TriggeredEventCollection());
        }
        
        /// <summary>
        /// Always fires destruction triggers: the card's own CardDestroyed components, or
        /// CardDestroyedCurse for a Curse, then item reactions. The card then goes to
        /// DestroyedCards and is logged as destroyed.
        /// </summary>
        public void BurnCard(EnemyEncounter encounter, Card card, TriggeredEventCollection events)
        {
            PlayerCard pCard = card as PlayerCard;

            foreach (IUseableComponent use in card.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.CardDestroyed
                || ( pCard.Classification == CardType.Curse && c.Trigger == ComponentTrigger.CardDestroyedCurse)))
            {
                // Tagged CardDestroyed even when the Curse-specific trigger matched.
                TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.CardDestroyed, pCard);
                if (use.AppliesTo == TargetType.Self)
                {
                    evt.EventResult.MergeNarratives(use.Use(encounter, Data.MainPlayer));
                }
                else
                {
                    Enemy enemy = encounter.Enemies[GameData.GetInstance().GameRandom.Next(encounter.Enemies.Count)];
                    evt.EventResult.MergeNarratives(use.Use(encounter, enemy));
                }
                if (evt.EventResult.Narrative.Count > 0)
                    events.Add(evt);
            }

            // Only item reactions are guarded, so a burn made from an item's burn reaction skips
            // item reactions for that card.
            if (!InBurnCardRecursion)
            {
                InBurnCardRecursion = true;//  Prevent recursion
                foreach (Item item in GameData.GetInstance().MainPlayer.Items.Values)
                {
                    foreach (IUseableComponent use in item.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.CardDestroyed
                                        || (pCard.Classification == CardType.Curse && c.Trigger == ComponentTrigger.CardDestroyedCurse)))
                    {
                        TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.CardDestroyed, item);
                        evt.CardSource = card as PlayerCard;
                        evt.EventResult.MergeNarratives(use.Use(encounter, encounter.DetermineTargetForPlayer(use.AppliesTo)));

                        if (evt.EventResult.Narrative.Count > 0)
                            events.Add(evt);
                    }
                }
                InBurnCardRecursion = false;
            }

            // The this-turn cost change is cleared the same way as on discard.
            if (pCard.EnergyCostDelta != 0 && pCard.IsEnergyDeltaCurrentTurnOnly)
                    pCard.EnergyCostDelta = 0;

            RemoveCardFromAllDecks(encounter, card);
            // Destroyed cards are kept in their own pile for the encounter, not deleted.
            encounter.DestroyedCards.AddTop(card);
            Data.History.CurrentEncounterHistory.CurrentTurnHistory.CardsDestroyed.Add(card as PlayerCard);
        }

        /// <summary>
        /// Events from this death go into a throwaway collection; only the returned narrative lines
        /// remain.
        /// </summary>
        public List<string> HandleEnemyDeath(EnemyEncounter encounter, Enemy enemy)
        {
            return HandleEnemyDeath(encounter, enemy, new TriggeredEventCollection());
        }

        /// <summary>
        /// Runs death effects in a fixed order: Protector, Protective, DamageOnDeath,
        /// DecreaseDefenseOnDeath, boss fealty, the enemy's hidden components, then items.
        /// Narrative lines are returned; triggered events go into events. The dying enemy should
        /// already be at 0 hit points or below, or it counts as a living Protector below.
        /// </summary>
        public List<string> HandleEnemyDeath(EnemyEncounter encounter, Enemy enemy, TriggeredEventCollection events)
        {
            List<string> notations = new List<string>();
            if (enemy.Effects.ContainsKey(CharacterEffectID.Protector))
            {
                // Protected is lifted from every ally only once no living enemy still holds
                // Protector.
                if (!encounter.Enemies.Any<Enemy>(e => e.HitPoints > 0 && e.Effects.ContainsKey(CharacterEffectID.Protector)))
                {
                    bool removedEffect = false;
                    foreach (Enemy protectedEnemy in encounter.Enemies.Where<Enemy>(e => e.Effects.ContainsKey(CharacterEffectID.Protected)))
                    {
                        removedEffect = true;
                        protectedEnemy.Effects.Remove(CharacterEffectID.Protected);
                    }

                    if (removedEffect)
                    {
                        GameData Data = GameData.GetInstance();
                        CharacterEffect prot = Data.CharacterEffectPool[CharacterEffectID.Protector];
                        CharacterEffect eff = Data.CharacterEffectPool[CharacterEffectID.Protected];
                        notations.Add(String.Format("The death of the final enemy with {0} removes {1} from all of its allies.", prot.Name, eff.Name));
                    }
                }
            }
            // Each living ally with Protective gains IncreasePhysicalDealt equal to its Protective
            // count: Protective 2 over an existing 1 gives 3; without one, a new effect starts at
            // 2.
            foreach (Enemy e in encounter.Enemies.Where<Enemy>(e => e.HitPoints > 0 && e.Effects.ContainsKey(CharacterEffectID.Protective)))
            {
                CharacterEffect eff = e.Effects[CharacterEffectID.Protective];
                string effectName = null;
                if (!e.Effects.ContainsKey(CharacterEffectID.IncreasePhysicalDealt))
                {
                    CharacterEffect power = Data.CharacterEffectPool[CharacterEffectID.IncreasePhysicalDealt].CreateFromTemplate();
                    effectName = power.Name;
                    power.ApplicationCount = eff.ApplicationCount;
                    e.Effects[power.ID] = power;
                }
                else
                {
                    CharacterEffect power = e.Effects[CharacterEffectID.IncreasePhysicalDealt];
                    effectName = power.Name;
                    power.ApplicationCount += eff.ApplicationCount;
                }

                notations.Add(String.Format("Seeing the death of it's ally {0}, the {1} increases its {2} by {3}.", enemy.Name, e.Name, effectName, eff.ApplicationCount));
            }

            // Every living enemy takes physical damage equal to the dying enemy's maximum hit
            // points; with MaxHitPoints 12, each ally takes 12, with the dying enemy as source.
            if (enemy.Effects.ContainsKey(CharacterEffectID.DamageOnDeath))
            {
                CharacterEffect eff = GameData.GetInstance().CharacterEffectPool[CharacterEffectID.DamageOnDeath];
                notations.Add(String.Format("The infected {0} dies with {1} causing {2} physical damage to all its allies.", enemy.Name, eff.Name, enemy.MaxHitPoints));
                Attacks attacks = new Attacks(Data);
                foreach (Enemy e in encounter.Enemies.Where<Enemy>(e => e.HitPoints > 0))
                {
                    AttackResultDamage attack = new AttackResultDamage(e);
                    attacks.ApplyPhysicalDamage(enemy.MaxHitPoints, e, attack, enemy, events);
                }
            }

            // The player gets ReduceDefenseGained stacks equal to the cause's count, added to any
            // existing stacks: 3 on top of 2 gives 5.
            if (enemy.Effects.ContainsKey(CharacterEffectID.DecreaseDefenseOnDeath))
            {
                GameData GameData = GameData.GetInstance();
                CharacterEffect causeEff = enemy.Effects[CharacterEffectID.DecreaseDefenseOnDeath];
                CharacterEffect applyEff = new CharacterEffect(GameData.CharacterEffectPool[CharacterEffectID.ReduceDefenseGained]) { ApplicationCount = causeEff.ApplicationCount };
                notations.Add(String.Format("The {0} dies, releasing a corrosive spray that lands on you and applies {1} {2}.", enemy.Name, causeEff.ApplicationCount, applyEff.Name));
                if (GameData.MainPlayer.Effects.ContainsKey(applyEff.ID))
                    GameData.MainPlayer.Effects[applyEff.ID].ApplicationCount += applyEff.ApplicationCount;
                else
                    GameData.MainPlayer.Effects[applyEff.ID] = applyEff;
            }

            // When a boss dies, each living Fealty enemy is set to 0 hit points; its own death
            // effects are not run by this method.
            if (enemy.IsBoss)
            {
                List<Enemy> fealtyMembers = encounter.Enemies.Where(e => e.HitPoints > 0 && e.Effects.ContainsKey(CharacterEffectID.Fealty)).ToList();
                foreach (Enemy feal in fealtyMembers)
                {
                    feal.HitPoints = 0;
                }   
                
                if(fealtyMembers.Count == 1)
                    notations.Add(String.Format("Seeing the {0} die, the {1} runs away in fear.", enemy.Name, fealtyMembers[0].Name));
                else if(fealtyMembers.Count > 1)
                    notations.Add(String.Format("Seeing the {0} die, several minions run away in fear", enemy.Name));
            }

            // Hidden components fire on death; SingleOpponent means the player, and any other
            // target type means the dying enemy itself.
            foreach (BasicComponentGroup group in enemy.HiddenComponents)
            {
                var useable = group.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.EnemyDeath);
                foreach (IUseableComponent use in useable)
                {
                    TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.EnemyDeath, enemy);
                    Character target = enemy;
                    if (use.AppliesTo == TargetType.SingleOpponent)
                        target = Data.MainPlayer;
                    evt.EventResult.MergeNarratives(use.Use(encounter, target));

                    if (evt.EventResult.Narrative.Count > 0)
                        events.Add(evt);
                }
            }

            // Items react to every enemy death; the dead enemy is kept as the event's character
            // source.
            foreach (Item item in Data.MainPlayer.Items.Values)
            {
                var useable = item.Components.OfType<IUseableComponent>().Where(c => c.Trigger == ComponentTrigger.EnemyDeath);
                foreach (IUseableComponent use in useable)
                {
                    TriggeredEvent evt = new TriggeredEvent(ComponentTrigger.EnemyDeath, item);
                    evt.CharacterSource = enemy;
                    evt.EventResult.MergeNarratives(use.Use(encounter, encounter.DetermineTargetForPlayer(use.AppliesTo)));

                    if (evt.EventResult.Narrative.Count > 0)
                        events.Add(evt);
                }
            }

            return notations;
        }

        /// <summary>
        /// Returns the dead enemies to take out of the encounter. Undead enemies are kept while any
        /// enemy still lives; they are set to 0 hit points, given Revive at count 2 if they lack
        /// it, and lose Protector.
        /// </summary>
        public List<Enemy> GetEnemiesToRemove(EnemyEncounter encounter)
        {
            List<Enemy> removeFromEncounter = encounter.Enemies.FindAll(e => e.HitPoints <= 0 && !e.Effects.ContainsKey(CharacterEffectID.Undead));
            List<Enemy> undead = encounter.Enemies.FindAll(e => e.HitPoints <= 0 && e.Effects.ContainsKey(CharacterEffectID.Undead));
            if (undead.Count > 0)
            {
                // Living enemies are counted in Data.CurrentEnemyEncounter rather than in the
                // encounter argument.
                if (Data.CurrentEnemyEncounter.Enemies.Count(e => e.HitPoints > 0) == 0)
                {
                    //  No living enemies remain to bring the undead back, so they are removed too.
                    removeFromEncounter.AddRange(undead);
                }
                else
                {
                    bool removeProtector = false;

                    foreach (Enemy e in undead)
                    {
                        // Negative hit points are raised to 0, so a kept undead enemy starts from
                        // exactly 0.
                        e.HitPoints = Math.Max(0, e.HitPoints);
                        if (!e.Effects.ContainsKey(CharacterEffectID.Revive))
                        {
                            e.Effects[CharacterEffectID.Revive] = new CharacterEffect(Data.CharacterEffectPool[CharacterEffectID.Revive]) { ApplicationCount = 2 };
                        }

                        if (e.Effects.ContainsKey(CharacterEffectID.Protector))
                        {
                            e.Effects.Remove(CharacterEffectID.Protector);
                            removeProtector = true;
                        }
                    }

                    // Unlike HandleEnemyDeath, any enemy still holding Protector counts here,
                    // alive or not, when deciding whether Protected is lifted.
                    if (removeProtector)
                    {
                        if(encounter.Enemies.Count(e =>  e.Effects.ContainsKey(CharacterEffectID.Protector)) == 0)
                        {
                            foreach (Enemy p in encounter.Enemies.Where<Enemy>(e => e.Effects.ContainsKey(CharacterEffectID.Protected)))
                            {
                                p.Effects.Remove(CharacterEffectID.Protected);
                            }                    
                        }   
                    }
                }
            }
            return removeFromEncounter;
        }
        
        /// <summary>
        /// Checks the hand, discard, draw and destroyed piles and removes the card from each pile
        /// that holds it; the hand goes through Hand.Remove, the other piles through their Cards
        /// list.
        /// </summary>
        private void RemoveCardFromAllDecks(EnemyEncounter encounter, Card card)
        {
            if (encounter.Hand.Cards.Contains(card))
                encounter.Hand.Remove(card);

            if (encounter.DiscardDeck.Cards.Contains(card))
                encounter.DiscardDeck.Cards.Remove(card);

            if (encounter.DrawDeck.Cards.Contains(card))
                encounter.DrawDeck.Cards.Remove(card);

            if (encounter.DestroyedCards.Cards.Contains(card))
                encounter.DestroyedCards.Cards.Remove(card);
        }

        /// <summary>
        /// The whole discard pile moves into the draw pile, which is then shuffled; cards already
        /// in the draw pile are shuffled in too.
        /// </summary>
        private void RefillDrawDeck(EnemyEncounter encounter)
        {
            encounter.DiscardDeck.MoveAll(encounter.DrawDeck);
            encounter.DrawDeck.Shuffle();
        }
    }
}
