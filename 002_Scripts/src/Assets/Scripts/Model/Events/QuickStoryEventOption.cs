/*
 * Stores a link ID and user-facing text for one story event option, set by the constructor.
 */
namespace MINELIX.Tragic.Model.Events
{
    public class QuickStoryEventOption
    {
        public string UserText { get; set; }
        public string LinkID { get; set; }

        public QuickStoryEventOption(string linkID, string text)
        {
            LinkID = linkID;
            UserText = text;
        }
    }
}
