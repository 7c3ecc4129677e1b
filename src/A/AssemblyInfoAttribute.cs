/*
 * Defines a custom attribute whose constructor takes one string argument.
 */
using System;

namespace A
{
    class AssemblyInfoAttribute
        : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {

        }
    }
}
