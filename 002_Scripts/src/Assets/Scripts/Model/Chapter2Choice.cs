/*
 * Records a chapter two choice; Unselected comes first and so is the enum's default value.
 */
namespace MINELIX.Tragic.Model
{
    public enum Chapter2Choice
    {
        Unselected,
        SitAlone,
        TalkToAli,
        TalkToKevin,
    }
}
