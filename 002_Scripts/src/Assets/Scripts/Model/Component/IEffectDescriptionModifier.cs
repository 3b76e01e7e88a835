/*
 * A component that takes an effect description string and returns a modified string.
 */
namespace MINELIX.Tragic.Model.Component
{
    internal interface IEffectDescriptionModifier : IComponent
    {
        string ModifyEffectDescription(string source);
    }
}
