/*
 * A component pairing a fixed Repeat count with a ConditionalRepeat of type
 * ConditionalValueMethod.
 */
namespace MINELIX.Tragic.Model.Component
{
    internal interface IRepeatableComponent : IComponent
    {
        int Repeat { get; set; }
        ConditionalValueMethod ConditionalRepeat { get; set; }
    }
}
