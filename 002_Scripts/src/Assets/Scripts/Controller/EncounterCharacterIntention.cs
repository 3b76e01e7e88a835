/*
 * Lists what an encounter character can intend next: attacks, blocks, sleep, effects,
 * attack-with-effect pairs or reviving, with Empty first.
 */
namespace MINELIX.Tragic.Controller
{
    public enum EncounterCharacterIntention
    {
        Empty,
        PhysicalAttack,
        ArcaneAttack,
        BothAttack,
        PhysicalBlock,
        ArcaneBlock,
        BothBlock,
        Sleep,
        Effect,
        PhysicalAttackAndEffect,
        ArcaneAttackAndEffect,
        Reviving,
    }
}
