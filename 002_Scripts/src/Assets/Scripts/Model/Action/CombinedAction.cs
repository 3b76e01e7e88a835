using MINELIX.Tragic.GameSystems.Combat;
using MINELIX.Tragic.Model.Effect;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MINELIX.Tragic.Model.Action
{
   /// <summary>
   /// This action is intended to allow multiple actions to be preformed when this action is used.
   /// </summary>
   public class CombinedAction : ILinkedEffectAction, ICharacterAction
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
      /// The list of effects on this combined effect list.  
      /// </summary>
      public List<CharacterEffectID> LinkedEffects
      {
         // Builds a new list on every read, so adding to the result does not change any child
         // action. Only children that implement ILinkedEffectAction contribute, and a nested
         // CombinedAction adds its own flattened list. Duplicates are kept.
         get
         {
            var allLinks = new List<CharacterEffectID>();
            var links = this.Actions.OfType<ILinkedEffectAction>();

            foreach(var action in links)
            {
               allLinks.AddRange(action.LinkedEffects);
            }

            return allLinks;
         }
      }

      /// <summary>
      /// The longer description of this action (i.e. gives a gift, attacks in a blind rage).  
      /// </summary>
      public string Tooltip
      {
         get
         {
            // A non-empty override replaces the generated text entirely.
            if(!string.IsNullOrEmpty(this.TooltipOverride))
            {
               return this.TooltipOverride;
            }
            // Child tooltips are joined with ". " and closed with a final '.'. For example,
            // "Attack 5" and "Heal 3" give "Attack 5. Heal 3.", and an empty Actions list gives
            // ".".
            var tooltip = new StringBuilder();
            foreach(var action in Actions)
            {
               if(tooltip.Length > 0)
               {
                  tooltip.Append(". ");
               }
               tooltip.Append(action.Tooltip);
            }
            tooltip.Append('.');

            return tooltip.ToString();
         }
      }

      public string TooltipOverride { get; set; }

      /// <summary>
      /// Flag indicating that this is the an template that should be used to create actual combat actions when instantiating the encounter
      /// </summary>
      public bool IsTemplate { get; set; }

      /// <summary>
      /// The list of combat actions that this combined action will cause when preformed.  
      /// </summary>
      public List<ICharacterAction> Actions { get; set; }

      #endregion Properties

      #region Constructors
      /// <summary>
      /// Default constructor
      /// </summary>
      public CombinedAction()
      {
         Actions = new List<ICharacterAction>();
         ChanceWeight = 1;
      }

      /// <summary>
      /// Copy constructor
      /// </summary>
      /// <param name="other"></param>
      public CombinedAction(CombinedAction other)
        : this()
      {
         this.ID = other.ID;
         this.IsOnlyOnce = other.IsOnlyOnce;
         this.UseCount = other.UseCount;
         this.IsTemplate = other.IsTemplate;
         this.ChanceWeight = other.ChanceWeight;
         this.Title = other.Title;
         this.TooltipOverride = other.TooltipOverride;
         this.PreviewText = other.PreviewText;
         // Children are copied through MakeCopy, so the copy never shares action instances with
         // the source.
         foreach (var action in other.Actions)
         {
            Actions.Add(action.MakeCopy());
         }
      }
      #endregion Constructors

      #region ICombatAction methods
      /// <summary>
      /// Preforms all of the combat actions.
      /// </summary>
      /// <param name="encounter"></param>
      /// <param name="enemy"></param>
      /// <param name="result"></param>
      public void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result)
      {
         // Children run in list order, and all of them write into the same result object.
         foreach(var action in Actions)
         {
            action.ApplyAction(encounter, enemy, result);
         }
      }

      /// <summary>
      /// Any child that is an attack makes the whole action an attack; an empty list gives false.
      /// </summary>
      public bool GetIsAttack()
      {
         foreach(var action in Actions)
         {// Yes if any of the actions are attacks
            if (action.GetIsAttack())
            {
               return true;
            }
         }
         return false;
      }

      public bool GetIsBlock()
      {
         foreach (var action in Actions)
         {// Yes if any of the actions are blocks
            if (action.GetIsBlock())
            {
               return true;
            }
         }
         return false;
      }

      public bool GetIsEffect()
      {
         foreach (var action in Actions)
         {// Yes if any of the actions are effects
            if (action.GetIsEffect())
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Children returning None are ignored. Mixing Physical and Arcane, or any Both, gives Both,
      /// and repeats of one type keep that type. For example, Physical then Arcane gives Both,
      /// while Physical then Physical gives Physical.
      /// </summary>
      public DamageType GetDamageType()
      {
         var damageType = DamageType.None;
         foreach (var action in Actions)
         {
            var actionDamageType = action.GetDamageType();
            if (actionDamageType == DamageType.Both)
            {
               return DamageType.Both;
            }
            else if (damageType == DamageType.Arcane && actionDamageType == DamageType.Physical)
            {
               return DamageType.Both;
            }
            else if (damageType == DamageType.Physical && actionDamageType == DamageType.Arcane)
            {
               return DamageType.Both;
            }
            else if (actionDamageType != DamageType.None)
            {
               damageType = actionDamageType;
            }
         }
         return damageType;
      }

      /// <summary>
      /// Returns the one value worth showing, or (0,0) to show nothing. Any nonzero Item1 counts,
      /// including -1. A DirectDamageAttack value takes over from an earlier non-damage value, and
      /// later non-damage values are then ignored. Two DirectDamageAttack values, or two non-damage
      /// values seen before any attack, give (0,0). For example, Heal (3,1) then DirectDamageAttack
      /// (5,2) gives (5,2).
      /// </summary>
      public Tuple<int, int> GetDisplayValue()
      {
         Tuple<int, int> returnValue = new Tuple<int, int>(0, 0);
         bool foundAttackAction = false;
         foreach (var action in Actions)
         {
            Tuple<int, int> actionDisplayValue = action.GetDisplayValue();
            if (actionDisplayValue.Item1 != 0)
            {
               bool addDamageAction = action is DirectDamageAttack;
               if (returnValue.Item1 != 0)
               {
                  if (foundAttackAction && addDamageAction)
                  {
                     return new Tuple<int, int>(0, 0);
                  }
                  else if (!foundAttackAction)
                  {
                     if(!addDamageAction)
                     {
                        return new Tuple<int, int>(0, 0);
                     }
                     else
                     {
                        foundAttackAction = true;
                        returnValue = actionDisplayValue;
                     }
                  }
               }
               else
               {
                  returnValue = actionDisplayValue;
                  foundAttackAction = addDamageAction;
               }
            }
         }
         return returnValue;
      }

      /// <summary>
      /// The copy constructor's MakeCopy children are replaced, so each child rolls its own values
      /// from its template, as Heal does with Amount. Only this wrapper is marked as a non-template
      /// here; each child clears its own flag.
      /// </summary>
      public ICharacterAction CreateFromTemplate()
      {
         var newAction = new CombinedAction(this);
         newAction.Actions.Clear();
         foreach (var combatAction in this.Actions)
         {
            newAction.Actions.Add(combatAction.CreateFromTemplate());
         }
         newAction.IsTemplate = false;
         return newAction;
      }

      public ICharacterAction MakeCopy()
      {
         return new CombinedAction(this);
      }
      #endregion ICombatAction methods
   }
}
