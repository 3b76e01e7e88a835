/*
 * Declares an internal Enumerations class with no members.
 */
using System.Xml.Serialization;

namespace MINELIX.Tragic.Model
{
    internal class Enumerations
    {
    }
}
