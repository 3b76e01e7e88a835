using System;
using System.Collections.Generic;
using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;

namespace MINELIX.Tragic.IO 
{
    /// <summary>
    /// Represetns the data needed for external representation of an enemy
    /// </summary>
    public class EnemyJson 
    {
        // Public fields
        public string ID;                                       // Internal unique specifier of the enemy
        public string Name;                                     // User visible name of the enemy
        public bool IsBoss;                                     // True if the enemy is a boss
        public string Group;                                    // Enumerated value mapped to strings!
        public string NarrativeDescription;                     // An optional description of the enemy to show the player
        public int MaxHitPointsRangeUpper;                      // What's the max the enemy could start rolling for its hit points?
        public int MaxHitPointsRangeLower;                      // What's the least the enemy could start rolling for its hit points?
        public int PhysicalDefense;                             // The enemy's starting physical defense
        public int ArcaneDefense;                               // The enemy's starting arcane defense
        public string ActionOrder;                              // Enumerated value mapped to strings
        public List<CharacterActionJson> Actions;               // Actions to be performed, in order
        public List<string> StartingEffectIDs;                  // Starting effects to place on this enemy, by ID

        /// <summary>
        /// Lists start empty, so an enemy entry that omits Actions or StartingEffectIDs converts
        /// with none instead of hitting null.
        /// </summary>
        public EnemyJson() 
        { 
            IsBoss = false;
            Actions = new List<CharacterActionJson>();
            StartingEffectIDs = new List<string>();
        }

        /// <summary>
        /// Produces a template Enemy. data.CharacterEffectPool must be loaded first because
        /// starting effects are validated against it. The hit point range is copied as given, with
        /// no check that Lower &lt;= Upper.
        /// </summary>
        public Enemy ConvertToEnemy(GameData data) 
        {
            Enemy retval = new Enemy();

            // Default templates of Enemies are templates, not live entities
            retval.ID = this.ID;
            retval.Name = this.Name;
            retval.IsBoss = this.IsBoss;
            retval.NarrativeDescription = this.NarrativeDescription;
            retval.MaxHitPointsRangeUpper = this.MaxHitPointsRangeUpper;
            retval.MaxHitPointsRangeLower = this.MaxHitPointsRangeLower;
            retval.PhysicalDefense = this.PhysicalDefense;
            retval.ArcaneDefense = this.ArcaneDefense;
            retval.IsTemplate = true;
            // There is no fallback here. A null, empty or misspelled ActionOrder throws, so every
            // enemy entry must set it.
            switch (this.ActionOrder)
            {
                case "Sequential":
                    retval.ActionOrder = EnemyActionOrder.Sequential;
                    break;
                case "Random":
                    retval.ActionOrder = EnemyActionOrder.Random;
                    break;
                default:
                    throw new Exception( String.Format("Unexpected Enemy Action Order found for {0}: {1}", this.ID, this.ActionOrder) );
            }

            // Check for the enemy group
            switch (this.Group) {
                // A missing Group falls back to Other. "Human" and "Humanoid" are accepted as the
                // same group.
                case null:
                case "":
                case "Other":
                    retval.Group = EnemyGroup.Other;
                    break;
                case "Beast":
                    retval.Group = EnemyGroup.Beast;
                    break;
                case "Bird":
                    retval.Group = EnemyGroup.Bird;
                    break;
                case "Demon":
                    retval.Group = EnemyGroup.Demon;
                    break;
                case "Dragon":
                    retval.Group = EnemyGroup.Dragon;
                    break;
                case "Elemental":
                    retval.Group = EnemyGroup.Elemental;
                    break;
                case "Human":
                case "Humanoid":
                    retval.Group = EnemyGroup.Human;
                    break;
                case "Insect":
                    retval.Group = EnemyGroup.Insect;
                    break;
                case "Rodent":
                    retval.Group = EnemyGroup.Rodent;
                    break;
                case "Snake":
                    retval.Group = EnemyGroup.Snake;
                    break;
                case "Totem":
                    retval.Group = EnemyGroup.Totem;
                    break;
                case "Undead":
                    retval.Group = EnemyGroup.Undead;
                    break;
                default:
                    throw new Exception( String.Format("Unknown Enemt Group for for {0}: {1}", this.ID, this.Group) );
            }

                // Create a new set of effects from the IDs
            retval.Effects.Clear();
            foreach (string effectID in this.StartingEffectIDs) {

                // First make sure the effect exists
                CharacterEffectID convertID = CharacterEffectID.Lookup(effectID); 
                // Unknown effect names fail here with the enemy ID, before the pool indexer is
                // used.
                if (!data.CharacterEffectPool.ContainsKey(convertID)) {
                    throw new Exception( String.Format("The character configuration {0} contains undefined effect {1}", retval.ID, convertID) );
                }

                // Make sure to account for duplicates, but turning into a single effect
                if (retval.Effects.ContainsKey(convertID)) {
                    retval.Effects[convertID].ApplicationCount++;
                } else {
                    var addEffect = data.CharacterEffectPool[convertID].CreateFromTemplate();
                    retval.Effects[addEffect.ID] = addEffect;
                }
            }

                // Copy the actions over
            retval.ActionSequence.Clear();
            foreach (CharacterActionJson c in Actions) 
            {
                retval.ActionSequence.Add(c.ConvertToCharacterAction(retval));
            }
            
            return retval;
        }
    }
}
