/*
 * A component exposing a read-only keyword and a narrative description.
 */
namespace MINELIX.Tragic.Model.Component
{
    internal interface IKeywordComponent : IComponent
    {
        string Keyword { get; }
        string NarrativeDescription { get; }
    }
}
