/*
 * The base of every component; it requires only MakeCopy, which returns another IComponent.
 */
namespace MINELIX.Tragic.Model.Component
{
    public interface IComponent
    {
        IComponent MakeCopy();
    }
}
