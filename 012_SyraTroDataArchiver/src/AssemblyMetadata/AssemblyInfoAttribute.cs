/*
 * Declares a custom attribute whose constructor takes one string and ignores it.
 */
using System;
using System.Reflection;

namespace AssemblyMetadata
{
  class AssemblyInfoAttribute: Attribute
  {
    public AssemblyInfoAttribute(string str)
    {
    }
  }
}
