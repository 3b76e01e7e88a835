using MINELIX.Tragic.Model.Effect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MINELIX.Tragic.Model.Action
{
   /// <summary>
   /// This action is intended to be preformed when the enemy wants to increase it's defense.
   /// </summary>
   public class Block : ITargetableAction, ICharacterAction, IAmountAction, IDamageTypeAction, IRepeatableAction
   {
      #region Properties

      /// <summary>
      /// The ID of this combat action (unique)
      /// </summary>
      public string ID { get; set; }

      /// <summary>
      /// The flag indicating whether or not this action can be preformed multiple times in a single encounter
      /// </summary>
      public bool IsOnlyOnce { get; set; }

      /// <summary>
      /// The number of times this action was preformed in this session
      /// </summary>
      public int UseCount { get; set; }

      /// <summary>
      /// The amount (relative to the other actions on this enemy) that this action will appear
      /// </summary>
      public int ChanceWeight { get; set; }

      /// <summary>
      /// The short descriptive title of this action (i.e. give, smash).  
      /// </summary>
      public string Title { get; set; }

      /// <summary>
      /// The text the enemy will say or do when choosing this action in the encounter
      /// </summary>
      public string PreviewText { get; set; }

      /// <summary>
      /// The longer description of this action (i.e. gives a gift, attacks in a blind rage).  
      /// </summary>
      public string Tooltip
      {
          get
          {
              if (!string.IsNullOrEmpty(this.TooltipOverride))
              {
                  return this.TooltipOverride;
              }
              // An Opponent target throws here, so Tooltip must not be read for a block aimed at
              // the player.
              if (this.Target == ApplyEffectTarget.AllAllies)
              {
                  return $"Apply {this.Amount} {GetDamageTypeDescription()} defense to all allies";
              }
              else if (this.Target == ApplyEffectTarget.Ally)
              {
                  return $"Apply {this.Amount} {GetDamageTypeDescription()} defense to an ally";
              }
              else if (this.Target == ApplyEffectTarget.Self)
              {
                  return $"Gain {this.Amount} {GetDamageTypeDescription()} defense";
              }
              else
              {
                  throw new NotSupportedException("Casting defense from an enemy to the player is not supported");
              }
          }
      }

      /// <summary>
      /// An override of the default tooltip for this action
      /// </summary>
      public string TooltipOverride { get; set; }

      /// <summary>
      /// The type of damage this defense will protect against.
      /// </summary>
      public DamageType DamageType { get; set; }

      /// <summary>
      /// Flag indicating that this is the an template that should be used to create actual combat actions when instantiating the encounter
      /// </summary>
      public bool IsTemplate { get; set; }

      public int MaxAmount { get; set; }
      public int MinAmount { get; set; }
      public int Amount { get; set; }
      public int Repeat { get; set; }

      /// <summary>
      /// The target of this action.
      /// </summary>
      public ApplyEffectTarget Target { get; set; }

      #endregion Properties

      #region Constructors
      /// <summary>
      /// Default constructor
      /// </summary>
      public Block()
      {
         // Repeat stays 0 unless set, and with Repeat 0 ApplyAction adds no defense.
         Title = "Defend";
         ChanceWeight = 1;
      }

      /// <summary>
      /// Copy constructor
      /// </summary>
      /// <param name="other"></param>
      public Block(Block other)
      {
         this.ID = other.ID;
         this.IsOnlyOnce = other.IsOnlyOnce;
         this.UseCount = other.UseCount;
         this.ChanceWeight = other.ChanceWeight;
         this.Title = other.Title;
         this.PreviewText = other.PreviewText;
         this.TooltipOverride = other.TooltipOverride;
         this.DamageType = other.DamageType;
         this.MaxAmount = other.MaxAmount;
         this.MinAmount = other.MinAmount;
         this.Amount = other.Amount;
         this.Repeat = other.Repeat;
         // Unlike ApplyEffect, the copy keeps IsTemplate, so MakeCopy of a template is still a
         // template.
         IsTemplate = other.IsTemplate;
         this.Target = other.Target;
      }
      #endregion Constructors

      #region ICombatAction methods
      public bool GetIsAttack()
      {
         return false;
      }

      public bool GetIsBlock()
      {
         return true;
      }

      public bool GetIsEffect()
      {
         return false;
      }

      public DamageType GetDamageType()
      {
         return DamageType;
      }

      public Tuple<int, int> GetDisplayValue()
      {
         return new Tuple<int, int>(Amount, Repeat);
      }

      public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
      {
         var targets = new List<Enemy>();

         // An Opponent target matches no branch, so targets stays empty, yet the enemy flag is
         // still set at the end.
         if (Target == ApplyEffectTarget.Self)
         {
            targets.Add(enemy);
         }
         else if(Target == ApplyEffectTarget.AllAllies)
         {
            targets = encounter.Enemies.ToList();
         }
         else if (Target == ApplyEffectTarget.Ally && encounter.Enemies.Count == 1)
         {
            targets.Add(enemy);
         }
         else if (Target == ApplyEffectTarget.Ally)
         {
            var possible = encounter.Enemies.Where(e => e != enemy).ToList();
            targets.Add(possible[GameData.GetInstance().GameRandom.Next(possible.Count)]);

            // Fealty replaces the random pick, but the draw above has already advanced GameRandom.
            if (enemy.Effects.ContainsKey(CharacterEffectID.Fealty))
            {
               targets.Clear();
               targets.Add(encounter.GetFealtySource());
            }
         }

         foreach (var target in targets)
         {
            var amount = Amount;
            if(target.Effects.ContainsKey(CharacterEffectID.ReduceDefenseGained))
            {
               // Multiplying first keeps small values, e.g. 10 * 3 / 4 = 7 and 3 * 3 / 4 = 2,
               // whereas 3 / 4 * 3 would be 0.
               amount = amount * 3 / 4;
            }

            // Without LingeringDefense or PersistentDefense, earlier defense is wiped before this
            // block is added. HiddenLingeringDefense is then replaced by a fresh stamp from the
            // pool each time.
            if (!target.Effects.ContainsKey(CharacterEffectID.LingeringDefense) && !target.Effects.ContainsKey(CharacterEffectID.PersistentDefense))
            {
               target.ResetDefenses();
               target.Effects[CharacterEffectID.HiddenLingeringDefense] = GameData.GetInstance().CharacterEffectPool[CharacterEffectID.HiddenLingeringDefense].CreateFromTemplate();
            }

            // Each repeat adds the full amount again. Both adds that amount to physical and to
            // arcane separately.
            for (var index = 0; index < Repeat; ++index)
            {
               if (DamageType == DamageType.Physical || DamageType == DamageType.Both)
               {
                  target.AddDefense(amount, DamageType.Physical, result.TriggeredEvents);
               }

               if (DamageType == DamageType.Arcane || DamageType == DamageType.Both)
               {
                  target.AddDefense(amount, DamageType.Arcane, result.TriggeredEvents);
               }
            }

            if (target == enemy)
            {
               // The narrative reports amount * Repeat per damage type, e.g. 7 twice gives 14.
               result.AddNarrative($"The {enemy.Name} fortified with {amount * Repeat} {GetDamageTypeDescription()} defense.");
            }
            else
            {
               result.AddNarrative($"The {enemy.Name} fortified {target.Name} with {amount * Repeat} {GetDamageTypeDescription()} defense.");
            }
         }
         result.IsEffectAppliedToEnemy = true;
      }

      public ICharacterAction CreateFromTemplate()
      {
         var gameData = GameData.GetInstance();
         return new Block(this)
         {
            IsTemplate = false,
            Amount = gameData.GameRandom.Next(MinAmount, MaxAmount + 1)
         };
      }

      public ICharacterAction MakeCopy()
      {
         return new Block(this);
      }
      #endregion ICombatAction methods

      /// <summary>
      /// Returns the English language description of the damage type that this defense will protect against.
      /// </summary>
      /// <returns></returns>
      private string GetDamageTypeDescription()
      {
         // Any type other than Arcane or Both, including None, is described as physical.
         var description = "physical";

         if (this.DamageType == DamageType.Arcane)
         {
            description = "arcane";
         }
         else if (this.DamageType == DamageType.Both)
         {
            description = "physical and arcane";
         }
         return description;
      }
   }

}
