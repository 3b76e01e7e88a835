/*
 * Defines what every character action offers. This covers ID and display text, template and use
 * counters, and a chance weight. It also covers queries for attack, block, effect and damage type,
 * and two ways to copy the action. ApplyAction runs the action against an encounter, the acting
 * enemy and a result object.
 */
using System;

namespace MINELIX.Tragic.Model.Action
{
    public interface ICharacterAction
    {
        string ID { get; set; }
        string Title { get; set; }
        string Tooltip { get; }
        string TooltipOverride { get; set; }
        string PreviewText { get; set; }

        bool IsTemplate { get; set; }
        bool IsOnlyOnce { get; set; }
        int UseCount { get; set; }
        int ChanceWeight { get; set; }

        bool GetIsAttack();
        bool GetIsBlock();
        bool GetIsEffect();
        DamageType GetDamageType();

        Tuple<int, int> GetDisplayValue(); // Used for the UI action cards

        ICharacterAction CreateFromTemplate();
        ICharacterAction MakeCopy();

        // Execute the action immediately.
        void ApplyAction(EnemyEncounter encounter, Enemy enemy, EnemyActionResult result);
    }
}
