/*
 * Lists three display states for the encounter: hidden, full and collapsed.
 */
namespace MINELIX.Tragic.Controller
{
    public enum EncounterDisplayState
    {
        Hidden,
        Full,
        Collapsed,
    }
}
