/*
 * A component pairing a fixed Amount with a ConditionalAmount of type ConditionalValueMethod.
 */
namespace MINELIX.Tragic.Model.Component
{
    internal interface IAmountComponent : IComponent
    {
        int Amount { get; set; }
        ConditionalValueMethod ConditionalAmount { get; set; }
    }
}
