namespace MINELIX.Tragic.Model
{
    /// <summary>
    /// A choice offered after a dialog entry, leading to the entry or action named by LinkID.
    /// </summary>
    public class DialogChoice
    {
        public string UserText { get; set; }
        public string LinkID { get; set; }

        // Destination on the first visit, when set.
        public string InitialLinkID { get; set; }
        public int VisitCount { get; set; }
        public bool OnlyShowOnce { get; set; }

        public bool ShouldShowChoice()
        {
            // Show-once choices disappear after the first visit. All others are always shown.
            return !OnlyShowOnce || VisitCount == 0;
        }

        // Called once the visit is counted.
        public bool ShouldVisitInitialLink()
        {
            // True only when VisitCount is exactly 1.
            return VisitCount == 1 && !string.IsNullOrEmpty(InitialLinkID);
        }
    }
}
