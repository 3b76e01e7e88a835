using MINELIX.Tragic.Model;
using MINELIX.Tragic.Model.Effect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MINELIX.Tragic.Model.Action
{
   /// <summary>
   /// This action, when preformed, applies a character effect to another character.
   /// </summary>
   public class ApplyEffect : IAmountAction, ICharacterAction, ITargetableAction, ILinkedEffectAction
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
      /// The text the enemy will say or do when choosing this action in the encounter
      /// </summary>
      public string PreviewText { get; set; }

      /// <summary>
      /// The short descriptive title of this action (i.e. give, smash).  
      /// </summary>
      public string Title { get; set; }

      /// <summary>
      /// The longer description of this action (i.e. gives a gift, attacks in a blind rage).  
      /// </summary>
      public string Tooltip
      {
         get
         {
            // A non-empty override replaces the generated text entirely.
            if (!string.IsNullOrEmpty(this.TooltipOverride))
            {
               return this.TooltipOverride;
            }
            var tooltip = new StringBuilder();

            // Self reads "Gain", every other target reads "Apply". Self and any unlisted target
            // get no suffix, e.g. Self with Amount 2 gives "Gain 2 " followed by the effect name.
            if (Target == ApplyEffectTarget.Self)
            {
               tooltip.Append("Gain ");
            }
            else
            {
               tooltip.Append("Apply ");
            }

            tooltip.Append(Amount);
            tooltip.Append(' ');
            tooltip.Append(Effect.Name);

            if (Target == ApplyEffectTarget.Opponent)
            {
               tooltip.Append(" to you");
            }
            else if (Target == ApplyEffectTarget.AllAllies)
            {
               // Text is from the player's view, so the enemy's allies are called enemies.
               tooltip.Append(" to all enemies");
            }
            else if (Target == ApplyEffectTarget.Ally)
            {
               tooltip.Append(" to an ally");
            }

            return tooltip.ToString();
         }
      }

      public string TooltipOverride { get; set; }

      /// <summary>
      /// Flag indicating that this is the an template that should be used to create actual combat actions when instantiating the encounter
      /// </summary>
      public bool IsTemplate { get; set; }

      /// <summary>
      /// The maximum amount of an effect the enemy will gain.  If the enemy already has the effect, it will be incremented by this amount.  
      /// Otherwise, this amount of effects will be applied.
      /// </summary>
      public int MaxAmount { get; set; }

      /// <summary>
      /// The minimum amount of an effect the enemy will gain.  If the enemy already has the effect, it will be incremented by this amount.  
      /// Otherwise, this amount of effects will be applied.
      /// </summary>
      public int MinAmount { get; set; }

      /// <summary>
      /// The final amount of effects the enemy will gain.  If the enemy already has the effect, it will be incremented by this amount.  
      /// Otherwise, this amount of effects will be applied.
      /// </summary>
      public int Amount { get; set; }

      /// <summary>
      /// The target of this action.
      /// </summary>
      public ApplyEffectTarget Target { get; set; }

      /// <summary>
      /// The effect to be applied
      /// </summary>
      public CharacterEffect Effect { get; set; }

      /// <summary>
      /// The list of linked effects included in the effect to be applied
      /// </summary>
      public List<CharacterEffectID> LinkedEffects
      {
         get
         {
            // The action's own effect comes first, followed by its linked effects without
            // duplicates. A new list is built on every read.
            var allLinks = new List<CharacterEffectID>();
            allLinks.Add(this.Effect.ID);

            foreach(var linked in this.Effect.LinkedEffects)
            {
               if (!allLinks.Contains(linked))
               {
                  allLinks.Add(linked);
               }
            }
            return allLinks;
         }
      }

      #endregion Properties

      #region Constructors
      /// <summary>
      /// Default constructor
      /// </summary>
      public ApplyEffect()
      {
         Title = "Apply Effect";
         Target = ApplyEffectTarget.Self;
         MaxAmount = 1;
         MinAmount = 1;
         // Amount stays 0 until CreateFromTemplate rolls it between MinAmount and MaxAmount.
         Amount = 0;
         ChanceWeight = 1;
      }

      /// <summary>
      /// Copy constructor
      /// </summary>
      /// <param name="other"></param>
      public ApplyEffect(ApplyEffect other)
      {
         // IsTemplate is not copied, so every copy, including MakeCopy of a template, starts with
         // IsTemplate false.
         this.ID = other.ID;
         this.IsOnlyOnce = other.IsOnlyOnce;
         this.UseCount = other.UseCount;
         this.Title = other.Title;
         this.PreviewText = other.PreviewText;
         this.TooltipOverride = other.TooltipOverride;
         this.MaxAmount = other.MaxAmount;
         this.MinAmount = other.MinAmount;
         this.Amount = other.Amount;
         this.Target = other.Target;
         this.ChanceWeight = other.ChanceWeight;
         // The copy gets its own CharacterEffect instance rather than sharing the source's.
         this.Effect = new CharacterEffect(other.Effect);
      }
      #endregion Constructors

      #region ICombatAction methods

      public bool GetIsAttack()
      {
         return false;
      }

      public bool GetIsBlock()
      {
         return false;
      }

      public bool GetIsEffect()
      {
         return true;
      }

      public Tuple<int, int> GetDisplayValue()
      {
         // Effects have no repeat, so the second value is always 1.
         return new Tuple<int, int>(Amount, 1);
      }

      public DamageType GetDamageType()
      {
         return DamageType.None;
      }

      /// <summary>
      /// Preforms the action of applying an effect
      /// </summary>
      /// <param name="encounter"></param>
      /// <param name="enemy"></param>
      /// <param name="result"></param>
      public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
      {
         var gameData = GameData.GetInstance();
         var targets = new List<Character>() { enemy };
         // OR-assignment only ever sets the flag; an earlier true from another action is kept.
         result.IsEffectAppliedToEnemy |= Target != ApplyEffectTarget.Opponent;

         if (Target == ApplyEffectTarget.Opponent)
         {// Apply to the player instead.
            targets.Clear();
            targets.Add(gameData.MainPlayer);
            result.IsEffectAppliedToPlayer = true;
         }
         else if (Target == ApplyEffectTarget.Ally)
         {// Apply to a different enemy instead.
            var possibleTargets = encounter.Enemies.Where(e => e != enemy).ToList();

            // With no other enemy present, the target stays the acting enemy itself.
            if (possibleTargets.Count > 0)
            {
               targets.Clear();
               // Upper bound is exclusive, so the index is always in range.
               targets.Add(possibleTargets[gameData.GameRandom.Next(0, possibleTargets.Count)]);
            }

            // Fealty overrides the random pick. The random draw above has still been consumed,
            // which advances GameRandom.
            if (enemy.Effects.ContainsKey(CharacterEffectID.Fealty))
            {// Apply to the fealty source instead;
               targets.Clear();
               targets.Add(encounter.GetFealtySource());
            }

            result.IsEffectAppliedToEnemy = true;
         }
         else if (Target == ApplyEffectTarget.AllAllies)
         {
            // All allies includes the acting enemy.
            targets = encounter.Enemies.OfType<Character>().ToList();
            result.IsEffectAppliedToEnemy = true;
         }

         foreach(var target in targets)
         {
            // Counter is checked only for Opponent, whose only target is the player. The return
            // ends the whole action after one charge is spent, removing the effect when its last
            // charge goes.
            if (Target == ApplyEffectTarget.Opponent && target.Effects.ContainsKey(CharacterEffectID.CounterEffect))
            {// If the player has a counter effect, consume 1 charge and bail.  
               var counterEffect = target.Effects[CharacterEffectID.CounterEffect];

               if (counterEffect.ApplicationCount > 1)
               {
                  counterEffect.ApplicationCount--;
               }
               else
               {
                  target.Effects.Remove(CharacterEffectID.CounterEffect);
               }
               result.AddNarrative($"The {enemy.Name} attempts to apply {Effect.Name} to you, but you are able to counter it.");
               return;
            }
            else if (target == gameData.MainPlayer && gameData.MainPlayer.HasItem(gameData.ItemPool["S_IMMUNE_REDUCE_DEALT"]))
            {// The head item grants immunity to reduced physical and arcane damage dealt
               if (Effect.ID == CharacterEffectID.ReduceArcaneDealt || Effect.ID == CharacterEffectID.ReducePhysicalDealt)
               {
                  result.AddNarrative($"The {enemy.Name} attempts to apply {Effect.Name} to you, but you are protected by your {gameData.MainPlayer.Items[ItemSlot.Head].Name}");
                  return;
               }
            }

            if (!target.Effects.ContainsKey(Effect.ID))
            {
               // A copy is stored so the action's own Effect is never mutated when its count is
               // set or later increased.
               var copy = new CharacterEffect(Effect);
               target.Effects[copy.ID] = copy;
               copy.ApplicationCount = Amount;

               if (target == enemy)
               {
                  result.AddNarrative($"The {enemy.Name} gains {Amount} {Effect.Name}.");
               }
               else if (target == gameData.MainPlayer)
               {
                  result.AddNarrative($"The {enemy.Name} applies {Amount} {Effect.Name} to you.");
               }
               else
               {
                  result.AddNarrative($"The {enemy.Name} applies {Amount} {Effect.Name} to an ally {target.Name}.");
               }
            }
            else if (Effect.IsStackable)
            {
               target.Effects[Effect.ID].ApplicationCount += Amount;
               if (target == enemy)
               {
                  result.AddNarrative($"The {enemy.Name} adds {Amount} {Effect.Name}.");
               }
               else if (target == gameData.MainPlayer)
               {
                  result.AddNarrative($"The {enemy.Name} applies an additional {Amount} {Effect.Name} to you.");
               }
               else
               {
                  result.AddNarrative($"The {enemy.Name} applies an additional {Amount} {Effect.Name} to an ally {target.Name}.");
               }
            }
         }
      }

      public ICharacterAction CreateFromTemplate()
      {
         var gameData = GameData.GetInstance();

         return new ApplyEffect(this)
         {
            Amount = gameData.GameRandom.Next(MinAmount, MaxAmount + 1),
            IsTemplate = false
         };
      }

      public ICharacterAction MakeCopy()
      {
         return new ApplyEffect(this);
      }

      public override string ToString()
      {
         return $"ApplyEffect: {Amount} {Effect.ID}";
      }
      #endregion ICombatAction methods
   }

}
