/*
 * Enumerates the moments a component can respond to, grouped by the comments into global, card,
 * character, encounter and miscellaneous triggers. Many appear as a base name plus a narrower
 * variant with a suffix such as Attack, Curse, Effect, Arcane or Physical.
 */
namespace MINELIX.Tragic.Model
{
    public enum ComponentTrigger
    {
        // Global Triggers
        Use,

        // Card Trigers
        CardPlay,
        CardPlayAttack,
        CardPlayCurse,
        CardPlayEffect,
        CardDraw,
        CardDrawCurse,
        CardDiscarded,
        CardDestroyed,
        CardDestroyedCurse,

        // Character Triggers
        DamageCaused,
        DamageCausedArcane,
        DamageCausedPhysical,
        DamageTaken,
        DamageTakenArcane,
        DamageTakenPhysical,
        DeckAddition,
        DeckAdditionAttack,
        DeckAdditionCurse,
        DeckAdditionEffect,
        DefenseGain,
        DefenseGainArcane,
        DefenseGainPhysical,
        EndOfTurn,

        // Encounter Triggers
        EndOfMatch,
        EnemyDeath,
        EnemyDebuff,
        EnemyDebuffWound,
        StartOfMatch,
        StartOfTurn,

        // Miscellaneous Triggers
        Obtain,
    }
}
