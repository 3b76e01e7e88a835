/*
 * Gates a list of child components behind a condition string that is evaluated each time the card
 * is played or used. The string is split on single spaces: the first token is either a keyword
 * test (effect present, boss encounter, enemy attack intent) or a comparison operator whose one or
 * two operands are named game quantities or integer literals. When the test passes, the children
 * run in list order with the same arguments; when it fails nothing happens and Use returns an
 * empty result. Unparseable conditions or operands throw when evaluated rather than when the
 * condition is set.
 */
using MINELIX.Tragic.Encounter;
using MINELIX.Tragic.Extensions.Linq;
using MINELIX.Tragic.Model.Action;
using MINELIX.Tragic.Model.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.Model.Component
{
    //
    // Summary:
    //     Component type that extends the cards behavior based on some condition being met
    public class Conditional : ICardPlayable, IUseableComponent, IComponent, IDamageTypeReversable, ILinkedEffectComponent, IComponentParent
    {
        public ComponentTrigger Trigger { get; set; }

        public TargetType AppliesTo { get; set; }

        public string Condition { get; set; }

        public List<IComponent> ConditionalComponents { get; private set; }

        public bool IsDamageTypeReversed { get; set; }

        public bool IsDamageTypeReversable
        {
            get
            {
                return ConditionalComponents.OfType<IDamageTypeReversable>().Any((IDamageTypeReversable c) => c.IsDamageTypeReversable);
            }
        }

        //
        // Summary:
        //     Default constructor.
        public Conditional()
        {
            // The default condition "= 0 0" compares 0 with 0, so an unconfigured Conditional
            // always applies its children.
            Condition = "= 0 0";
            ConditionalComponents = new List<IComponent>();
            Trigger = ComponentTrigger.CardPlay;
            // Unlike CompoundComponent, the default target here is a single opponent.
            AppliesTo = TargetType.SingleOpponent;
            IsDamageTypeReversed = false;
        }

        //
        // Summary:
        //     Copy constructor.
        //
        // Parameters:
        //   other:
        //     Another component
        public Conditional(Conditional other)
            : this()
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            Condition = other.Condition;
            Trigger = other.Trigger;
            AppliesTo = other.AppliesTo;
            IsDamageTypeReversed = other.IsDamageTypeReversed;
            foreach (IComponent component in other.ConditionalComponents)
            {
                ConditionalComponents.Add(component.MakeCopy());
            }
        }

        public void PlayCard(EnemyEncounter encounter, PlayerCard card, Character target, PlayCardResult result)
        {
            // The condition is evaluated once per call, before any child runs, so children that
            // change the hand or hit points cannot flip the outcome mid-loop.
            if (Evaluate(encounter, target))
            {
                foreach (ICardPlayable component in ConditionalComponents.OfType<ICardPlayable>())
                {
                    component.PlayCard(encounter, card, target, result);
                }
            }
        }

        public GameEventResult Use(EnemyEncounter encounter, Character target)
        {
            GameEventResult gameEventResult = new GameEventResult();
            // When the condition fails the returned result carries no narratives.
            if (Evaluate(encounter, target))
            {
                foreach (IUseableComponent component in ConditionalComponents.OfType<IUseableComponent>())
                {
                    gameEventResult.MergeNarratives(component.Use(encounter, target));
                }
            }

            return gameEventResult;
        }

        /// <summary>
        /// Keyword tests are matched case-insensitively first; anything else is treated as an
        /// operator followed by operands. Example: "&lt; HandCount 3" splits into three tokens,
        /// left is the hand size, right is 3, and the result is true with two cards in hand.
        /// </summary>
        public bool Evaluate(EnemyEncounter encounter, Character targetCharacter)
        {
            // Splitting on a single space means doubled spaces produce empty tokens, which
            // EvaluateParameter cannot parse and will throw on.
            string[] tokens = Condition.Split(' ');
            if (string.Equals(tokens[0], "HasEffect", StringComparison.InvariantCultureIgnoreCase))
            {
                return EvaluateHasEffect(encounter, targetCharacter, tokens);
            }

            if (string.Equals(tokens[0], "IsBoss", StringComparison.InvariantCultureIgnoreCase))
            {
                // Both ordinary bosses and end bosses count as a boss encounter.
                return encounter.BossType == EncounterBossType.Boss || encounter.BossType == EncounterBossType.EndBoss;
            }

            // An optional second token narrows the check to arcane or physical attacks; a missing
            // or unrecognised second token falls through to Both, meaning any attack.
            if (string.Equals(tokens[0], "EncounterAttack", StringComparison.InvariantCultureIgnoreCase))
            {
                if (tokens.Length > 1 && string.Equals(tokens[1], "Arcane", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EvaluateIncomingAttacks(DamageType.Arcane);
                }

                if (tokens.Length > 1 && string.Equals(tokens[1], "Physical", StringComparison.InvariantCultureIgnoreCase))
                {
                    return EvaluateIncomingAttacks(DamageType.Physical);
                }

                return EvaluateIncomingAttacks(DamageType.Both);
            }

            // Every operator form needs at least one operand after the operator token.
            if (tokens.Length < 2)
            {
                throw new Exception("Unable to parse condition: " + Condition);
            }

            int left = EvaluateParameter(encounter, targetCharacter, tokens[1]);
            // A missing second operand defaults to 0, which is how the one-operand forms "even X"
            // and "odd X" are written; "> Energy" compares energy with 0.
            int right = ((tokens.Length > 2) ? EvaluateParameter(encounter, targetCharacter, tokens[2]) : 0);
            // Symbolic operators are compared exactly, while "even" and "odd" below ignore case.
            if (tokens[0] == "=")
            {
                return left == right;
            }

            if (tokens[0] == "<")
            {
                return left < right;
            }

            if (tokens[0] == ">")
            {
                return left > right;
            }

            if (tokens[0] == "<=")
            {
                return left <= right;
            }

            if (tokens[0] == ">=")
            {
                return left >= right;
            }

            // Example: "even HandCount" with five cards gives 5 % 2 == 1, so the test is false and
            // "odd HandCount" would be true.
            if (string.Equals(tokens[0], "even", StringComparison.InvariantCultureIgnoreCase))
            {
                return left % 2 == 0;
            }

            if (string.Equals(tokens[0], "odd", StringComparison.InvariantCultureIgnoreCase))
            {
                return left % 2 == 1;
            }

            throw new Exception("Unknown conditional operator: " + tokens[0]);
        }

        public void AddLinkedEffects(List<CharacterEffectID> effectIDs)
        {
            foreach (ILinkedEffectComponent component in ConditionalComponents.OfType<ILinkedEffectComponent>())
            {
                component.AddLinkedEffects(effectIDs);
            }
        }

        /// <summary>
        /// Flips this component's flag and every reversable child's flag, so two calls cancel out.
        /// </summary>
        public void ReverseDamageType()
        {
            IsDamageTypeReversed = !IsDamageTypeReversed;
            foreach (IDamageTypeReversable component in ConditionalComponents.OfType<IDamageTypeReversable>())
            {
                component.ReverseDamageType();
            }
        }

        public bool HasComponent<T>() where T : IComponent
        {
            return HasComponent<T>(deepSearch: false);
        }

        public bool HasComponent<T>(bool deepSearch) where T : IComponent
        {
            // Direct children are checked first; with deepSearch the search then descends into
            // children that are themselves component parents.
            if (Enumerable.Count(ConditionalComponents, (IComponent c) => c is T) > 0)
            {
                return true;
            }

            if (deepSearch)
            {
                foreach (IComponentParent component in ConditionalComponents.OfType<IComponentParent>())
                {
                    if (component.HasComponent<T>(deepSearch))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public List<IComponent> GetChildren()
        {
            // FindAll with an always-true predicate returns a new list holding every child, so
            // callers can modify it without touching ConditionalComponents.
            return ConditionalComponents.FindAll((IComponent c) => true);
        }

        /// <summary>
        /// Expects exactly "HasEffect &lt;Self|Target&gt; &lt;effectName&gt;"; Self resolves to the
        /// main player, Target to the character the card is aimed at, and the effect name goes
        /// through CharacterEffectID.Lookup.
        /// </summary>
        private bool EvaluateHasEffect(EnemyEncounter encounter, Character targetCharacter, string[] tokens)
        {
            if (tokens.Length != 3)
            {
                throw new ArgumentException("Wrong arguments to HasAttribute");
            }

            Character character = null;
            if (string.Equals(tokens[1], "Self", StringComparison.InvariantCultureIgnoreCase))
            {
                character = GameData.GetInstance().MainPlayer;
            }
            else if (string.Equals(tokens[1], "Target", StringComparison.InvariantCultureIgnoreCase))
            {
                character = targetCharacter;
            }

            // A name that Lookup cannot resolve throws instead of evaluating to false.
            CharacterEffectID characterEffectID = CharacterEffectID.Lookup(tokens[2]);
            if (characterEffectID == null)
            {
                throw new Exception("Unknown effect in HasAttribute: " + tokens[2]);
            }

            // The test is only whether the effect key is present in the character's Effects
            // dictionary; the effect's stack or duration is not considered.
            return character.Effects.ContainsKey(characterEffectID);
        }

        /// <summary>
        /// Resolves one operand: a case-insensitive named quantity from the encounter, the main
        /// player or the target, otherwise an integer literal such as "3" or "-2". Names without a
        /// "Target" prefix refer to the main player, not the card's target.
        /// </summary>
        private int EvaluateParameter(EnemyEncounter encounter, Character target, string param)
        {
            if (string.Equals(param, "HandCount", StringComparison.InvariantCultureIgnoreCase))
            {
                return encounter.Hand.Count;
            }

            if (string.Equals(param, "HandCountAttack", StringComparison.InvariantCultureIgnoreCase))
            {
                // Counts only hand entries that are PlayerCards classified as attacks, via
                // CountCardsOfType.
                return CountCardsOfType(encounter.Hand, CardType.Attack);
            }

            if (string.Equals(param, "HandCountEffect", StringComparison.InvariantCultureIgnoreCase))
            {
                return CountCardsOfType(encounter.Hand, CardType.Effect);
            }

            if (string.Equals(param, "DrawCount", StringComparison.InvariantCultureIgnoreCase))
            {
                return encounter.DrawDeck.Count;
            }

            if (string.Equals(param, "DiscardCount", StringComparison.InvariantCultureIgnoreCase))
            {
                return encounter.DiscardDeck.Count;
            }

            // The burn pile is held in DestroyedCards, so BurnCount is its size.
            if (string.Equals(param, "BurnCount", StringComparison.InvariantCultureIgnoreCase))
            {
                return encounter.DestroyedCards.Count;
            }

            if (string.Equals(param, "EnemyCount", StringComparison.InvariantCultureIgnoreCase))
            {
                return encounter.Enemies.Count;
            }

            if (string.Equals(param, "Energy", StringComparison.InvariantCultureIgnoreCase))
            {
                return encounter.CurrentEnergy;
            }

            if (string.Equals(param, "HitPoints", StringComparison.InvariantCultureIgnoreCase))
            {
                return GameData.GetInstance().MainPlayer.HitPoints;
            }

            if (string.Equals(param, "TargetHitPoints", StringComparison.InvariantCultureIgnoreCase))
            {
                return target.HitPoints;
            }

            if (string.Equals(param, "TargetMaxHitPoints", StringComparison.InvariantCultureIgnoreCase))
            {
                return target.MaxHitPoints;
            }

            if (string.Equals(param, "ArcaneDefense", StringComparison.InvariantCultureIgnoreCase))
            {
                return GameData.GetInstance().MainPlayer.ArcaneDefense;
            }

            if (string.Equals(param, "PhysicalDefense", StringComparison.InvariantCultureIgnoreCase))
            {
                return GameData.GetInstance().MainPlayer.PhysicalDefense;
            }

            if (string.Equals(param, "TargetArcaneDefense", StringComparison.InvariantCultureIgnoreCase))
            {
                return target.ArcaneDefense;
            }

            if (string.Equals(param, "TargetPhysicalDefense", StringComparison.InvariantCultureIgnoreCase))
            {
                return target.PhysicalDefense;
            }

            // Current HP as a whole-number percentage of max HP, e.g. 37 of 50 gives 74.
            // Math.Round uses banker's rounding, so 1 of 8 (12.5) gives 12.
            if (string.Equals(param, "HitPoint%", StringComparison.InvariantCultureIgnoreCase))
            {
                PlayerCharacter mainPlayer = GameData.GetInstance().MainPlayer;
                double hitPoints = mainPlayer.HitPoints;
                double maxHitPoints = mainPlayer.MaxHitPoints;
                return (int)Math.Round(hitPoints / maxHitPoints * 100.0);
            }

            // Literals are tried only after every named quantity, so a name always wins over
            // parsing.
            if (int.TryParse(param, out var result))
            {
                return result;
            }

            throw new Exception("Unable to evaluate conditional parameter: " + param);
        }

        /// <summary>
        /// Reads the encounter from GameData rather than the encounter passed to Evaluate; with no
        /// current encounter the result is false. Returns true as soon as any one enemy's intended
        /// action matches.
        /// </summary>
        private bool EvaluateIncomingAttacks(DamageType damageType)
        {
            GameData gameData = GameData.GetInstance();
            if (gameData.CurrentEnemyEncounter == null)
            {
                return false;
            }

            foreach (Enemy enemy in gameData.CurrentEnemyEncounter.Enemies)
            {
                if (EvaluateIncomingAttacks(enemy, damageType))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// An enemy counts only if its current action is an attack. A request for None or Both
        /// accepts any attack; otherwise the action must expose a damage type that equals the
        /// requested one or is Both. Example: requesting Arcane against a Physical attack gives
        /// false, against a Both attack gives true.
        /// </summary>
        private bool EvaluateIncomingAttacks(Enemy enemy, DamageType damageType)
        {
            if (enemy.CurrentAction == null)
            {
                return false;
            }

            if (!enemy.CurrentAction.GetIsAttack())
            {
                return false;
            }

            if (damageType == DamageType.None || damageType == DamageType.Both)
            {
                return true;
            }

            // An attack action that doesn't implement IDamageTypeAction cannot match a specific
            // arcane or physical request.
            if (!(enemy.CurrentAction is IDamageTypeAction damageTypeAction))
            {
                return false;
            }

            if (damageTypeAction.DamageType == DamageType.Both)
            {
                return true;
            }

            return damageTypeAction.DamageType == damageType;
        }

        public IComponent MakeCopy()
        {
            return new Conditional(this);
        }

        /// <summary>
        /// Entries that are not PlayerCards are never counted, whatever their type.
        /// </summary>
        private int CountCardsOfType(Deck deck, CardType cardType)
        {
            int count = 0;
            foreach (Card card in deck.Cards)
            {
                if (card is PlayerCard playerCard && playerCard.Classification == cardType)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
