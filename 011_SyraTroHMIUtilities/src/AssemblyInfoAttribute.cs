/*
 * Declares an attribute taking one string argument, which its constructor ignores.
 */
using System;
using System.Runtime.CompilerServices;
namespace A
{
    class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(String str)
        {

        }
    }
}
