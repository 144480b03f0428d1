/*
 * Declares an attribute whose constructor takes one string and discards it.
 */
using System;

namespace BuildMetadata
{
    internal class AssemblyInfoAttribute : System.Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
