/*
 * Declares an attribute whose constructor takes a string and discards it.
 */
namespace EmbeddedData
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
