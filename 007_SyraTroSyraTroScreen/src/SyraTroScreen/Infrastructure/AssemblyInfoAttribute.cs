/*
 * Declares an internal attribute type whose constructor takes one string.
 */
using System.Runtime.CompilerServices;
using System.Resources;

namespace SyraTroScreen.Infrastructure
{
    class AssemblyInfoAttribute : global::System.Attribute
    {
        /// <summary>
        /// The argument is not stored, so the attribute carries no data.
        /// </summary>
        public AssemblyInfoAttribute(string str) { }
    }
}
