/*
 * Defines a closed set of character effect identifiers as static instances, each carrying a string
 * Name, and turns strings back into those instances. Lookup and IsValidID both scan the All array,
 * comparing Name with exact, case-sensitive string equality. Lookup returns the matching instance
 * or throws, while IsValidID only reports whether a match exists, so callers can check first to
 * avoid the exception. The constructor is private, so outside code cannot create new IDs, and
 * since Equals is not overridden, IDs compare by reference.
 */
using System.Linq;

namespace MINELIX.Tragic.Model.Effect {

    /// <summary> Array of all character effect ids </summary>
    public class CharacterEffectID {
        /// <summary>
        /// The string an ID is looked up by and the value ToString returns. It is set once in the
        /// constructor, and the private setter keeps outside code from changing it.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Private, so every ID comes from the static fields of this class and no other code can
        /// add one.
        /// </summary>
        private CharacterEffectID(string name) {
            Name = name;
        }

        /// <summary>
        /// Walks All in order and returns the first entry whose Name equals lookup exactly.
        /// Matching uses the string, not the field name: Lookup("POLARITY") returns
        /// ReversePolarity, while Lookup("REVERSE_POLARITY") or Lookup("polarity") reaches the
        /// throw. A null lookup equals no name, so it also throws.
        /// </summary>
        public static CharacterEffectID Lookup(string lookup) {
            foreach (var c in All) {
                if (c.Name == lookup) {
                    return c;
                }
            }
            // Reached when no name matched, including for an empty string. The message carries the
            // rejected value.
            throw new System.Exception("Unable to find CharacterEffectID: " + lookup);
        }

        /// <summary>
        /// Uses the same match rule as Lookup but returns false instead of throwing. For example,
        /// IsValidID("SLEEP") is true and IsValidID("MOB_SLEEP") is false.
        /// </summary>
        public static bool IsValidID(string lookup) {
            return All.Any(id => id.Name == lookup);
        }

        /// <summary>
        /// Returns Name, so formatting or concatenating an ID yields its lookup string, and
        /// Lookup(id.ToString()) gives back the same instance for any ID in All.
        /// </summary>
        public override string ToString() {
            return Name;
        }

        /// <summary>
        /// Static fields initialize in textual order, so each instance here already exists when
        /// All, declared last, is built from them.
        /// </summary>
        public static CharacterEffectID ArcaneDamageOverTime = new CharacterEffectID("ARCANE_DOT");
        public static CharacterEffectID Berserker = new CharacterEffectID("BERSERKER");
        public static CharacterEffectID CounterArcane = new CharacterEffectID("COUNTER_ARCANE");
        public static CharacterEffectID CounterAttack = new CharacterEffectID("COUNTER_ATTACK");
        public static CharacterEffectID CounterEffect = new CharacterEffectID("COUNTER_EFFECT");
        public static CharacterEffectID CounterPhysical = new CharacterEffectID("COUNTER_PHYSICAL");
        public static CharacterEffectID DoublePhysicalDealt = new CharacterEffectID("DOUBLE_PHYSICAL_DEALT");
        public static CharacterEffectID IncreaseArcaneDealt = new CharacterEffectID("INCREASE_ARCANE_DEALT");
        public static CharacterEffectID IncreaseArcaneDealtEachTurn = new CharacterEffectID("INCREASE_ARCANE_DEALT_EACH_TURN");
        public static CharacterEffectID IncreaseArcaneTaken = new CharacterEffectID("INCREASE_ARCANE_TAKEN");
        public static CharacterEffectID IncreasePhysicalDealt = new CharacterEffectID("INCREASE_PHYSICAL_DEALT");
        public static CharacterEffectID IncreasePhysicalTaken = new CharacterEffectID("INCREASE_PHYSICAL_TAKEN");
        /// <summary>
        /// The string ends in _GAINED although the field name does not, so lookups must use the
        /// full string. IncreasePhysicalDefense below follows the same pattern.
        /// </summary>
        public static CharacterEffectID IncreaseArcaneDefense = new CharacterEffectID("INCREASE_ARCANE_DEFENSE_GAINED");
        public static CharacterEffectID IncreasePhysicalDefense = new CharacterEffectID("INCREASE_PHYSICAL_DEFENSE_GAINED");
        public static CharacterEffectID Invulnerable = new CharacterEffectID("INVULNERABLE");
        public static CharacterEffectID InvulnerableArcane = new CharacterEffectID("INVULNERABLE_ARCANE");
        public static CharacterEffectID InvulnerablePhysical = new CharacterEffectID("INVULNERABLE_PHYSICAL");
        public static CharacterEffectID LingeringDefense = new CharacterEffectID("LINGERING_DEFENSE");
        public static CharacterEffectID Mirror = new CharacterEffectID("MIRROR");
        public static CharacterEffectID PersistentDefense = new CharacterEffectID("PERSISTENT_DEFENSE");
        public static CharacterEffectID LingeringEnergy = new CharacterEffectID("LINGERING_ENERGY");
        public static CharacterEffectID PersistentEnergy = new CharacterEffectID("PERSISTENT_ENERGY");
        public static CharacterEffectID ReduceArcaneDealt = new CharacterEffectID("REDUCE_ARCANE_DEALT");
        public static CharacterEffectID ReduceArcaneTaken = new CharacterEffectID("REDUCE_ARCANE_TAKEN");
        public static CharacterEffectID ReduceDefenseGained = new CharacterEffectID("REDUCE_DEFENSE_GAINED");
        public static CharacterEffectID ReducePhysicalDealt = new CharacterEffectID("REDUCE_PHYSICAL_DEALT");
        public static CharacterEffectID ReducePhysicalTaken = new CharacterEffectID("REDUCE_PHYSICAL_TAKEN");
        public static CharacterEffectID Reflection = new CharacterEffectID("REFLECTION");
        /// <summary>
        /// The field is named ReversePolarity but its lookup string is just "POLARITY".
        /// </summary>
        public static CharacterEffectID ReversePolarity = new CharacterEffectID("POLARITY");
        public static CharacterEffectID PhysicalDamageOverTime = new CharacterEffectID("PHYSICAL_DOT");
        public static CharacterEffectID GainArcaneDefense = new CharacterEffectID("GAIN_ARCANE_DEFENSE");
        public static CharacterEffectID NoAttacks = new CharacterEffectID("NO_ATTACKS");
        public static CharacterEffectID NoCardDraw = new CharacterEffectID("NO_CARD_DRAW");
        public static CharacterEffectID NoEffects = new CharacterEffectID("NO_EFFECTS");

        // MOB Effects
        public static CharacterEffectID Adaptive = new CharacterEffectID("MOB_ADAPT");
        public static CharacterEffectID AdaptiveDefense = new CharacterEffectID("MOB_ADAPTIVE_DEFENSE");
        public static CharacterEffectID Chaotic = new CharacterEffectID("MOB_CHAOTIC");
        public static CharacterEffectID DamageOnDeath = new CharacterEffectID("MOB_DAMAGE_ON_DEATH");
        public static CharacterEffectID DecreaseDefenseOnDeath = new CharacterEffectID("MOB_DECREASE_DEFENSE_ON_DEATH");
        public static CharacterEffectID Fealty = new CharacterEffectID("MOB_FEALTY");
        public static CharacterEffectID Phase = new CharacterEffectID("MOB_PHASE");
        public static CharacterEffectID Protector = new CharacterEffectID("MOB_PROTECTOR");
        public static CharacterEffectID Protected = new CharacterEffectID("MOB_PROTECTED");
        public static CharacterEffectID Protective = new CharacterEffectID("MOB_PROTECTIVE");
        public static CharacterEffectID Revive = new CharacterEffectID("MOB_REVIVE");
        /// <summary>
        /// Sleep sits among the MOB effects, but its string has no MOB_ prefix, so Lookup needs
        /// "SLEEP".
        /// </summary>
        public static CharacterEffectID Sleep = new CharacterEffectID("SLEEP");
        public static CharacterEffectID SoulDrain = new CharacterEffectID("MOB_SOUL_DRAIN");
        public static CharacterEffectID TimeBomb = new CharacterEffectID("MOB_TIME_BOMB");
        public static CharacterEffectID TotemWard = new CharacterEffectID("MOB_TOTEM_WARD");
        public static CharacterEffectID Undead = new CharacterEffectID("MOB_UNDEAD");

        // Hidden Effects
        public static CharacterEffectID DoubleNextAttack = new CharacterEffectID("H_DOUBLE_NEXT_ATTACK");
        /// <summary>
        /// Strings in this group start with H_, and the names can differ from the fields.
        /// RemoveStarterCards, for example, is looked up as "H_NO_STARTER_CARDS".
        /// </summary>
        public static CharacterEffectID DoubleNextEffect = new CharacterEffectID("H_DOUBLE_NEXT_EFFECT");
        public static CharacterEffectID HiddenLingeringDefense = new CharacterEffectID("H_LINGERING_DEFENSE");
        public static CharacterEffectID RandomEnergyCost = new CharacterEffectID("H_RANDOM_ENERGY_COST");
        public static CharacterEffectID RandomPolarity = new CharacterEffectID("H_RANDOM_POLARITY");
        public static CharacterEffectID RemoveStarterCards = new CharacterEffectID("H_NO_STARTER_CARDS");

        /// <summary>
        /// Each ID declared above appears here exactly once, 56 in total, and all names are
        /// distinct. Lookup's first match is therefore the only match, and the order here only
        /// affects how long the scan runs. An ID left out of this array could not be found by
        /// Lookup or IsValidID. The array must stay declared after the fields: if it were
        /// initialized first, its entries would be null and both scans would fail on c.Name.
        /// </summary>
        public static CharacterEffectID[] All = new CharacterEffectID[] {
            Adaptive,
            AdaptiveDefense,
            ArcaneDamageOverTime,
            Berserker,
            Chaotic,
            CounterArcane,
            CounterAttack,
            CounterEffect,
            CounterPhysical,
            DamageOnDeath,
            DecreaseDefenseOnDeath,
            DoublePhysicalDealt,
            Fealty,
            GainArcaneDefense,
            IncreaseArcaneDealtEachTurn,
            IncreaseArcaneDefense,
            IncreaseArcaneDealt,
            IncreaseArcaneTaken,
            IncreasePhysicalDealt,
            IncreasePhysicalDefense,
            IncreasePhysicalTaken,
            Invulnerable,
            InvulnerableArcane,
            InvulnerablePhysical,
            LingeringDefense,
            LingeringEnergy,
            NoAttacks,
            NoCardDraw,
            NoEffects,
            Mirror,
            PersistentDefense,
            PersistentEnergy,
            Phase,
            Protector,
            Protected,
            Protective,
            Revive,
            SoulDrain,
            ReduceArcaneDealt,
            ReduceArcaneTaken,
            ReduceDefenseGained,
            ReducePhysicalDealt,
            ReducePhysicalTaken,
            Reflection,
            ReversePolarity,
            PhysicalDamageOverTime,
            Sleep,
            TimeBomb,
            TotemWard,
            Undead,
            DoubleNextAttack,
            DoubleNextEffect,
            HiddenLingeringDefense,
            RandomEnergyCost,
            RandomPolarity,
            RemoveStarterCards,
        };
    }
}
