/*
 * Lists how an item is chosen: pick one, buy one or trade one.
 */
namespace MINELIX.Tragic.Controller
{
    public enum ItemChoiceMode
    {
        ChooseOne,
        BuyOne,
        TradeOne
    }
}
