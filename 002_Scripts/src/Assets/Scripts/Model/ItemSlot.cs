/*
 * Lists equipment slots for items, followed by an Inventory value.
 */
namespace MINELIX.Tragic.Model
{
    public enum ItemSlot
    {
        Weapon,
        Armor,
        Neck,
        Waist,
        Wrist,
        Foot,
        Finger,
        Head,
        Inventory
    }
}
