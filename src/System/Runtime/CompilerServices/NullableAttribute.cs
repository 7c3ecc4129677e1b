using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Indicates that the attributed element may be an instance of a generic type with nullable type arguments.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One byte per type position; a single-element array applies that flag to the whole type.
        /// </summary>
        public readonly byte[] NullableFlags;

        /// <summary>
        /// Initializes an instance of the <see cref="NullableAttribute" /> attribute
        /// with a single flags byte.
        /// </summary>
        public NullableAttribute(byte flag)
        {
            // A single flag is stored as a one-element array so readers always see an array.
            NullableFlags = new byte[1] { flag };
        }

        /// <summary>
        /// Initializes an instance of the <see cref="NullableAttribute" /> attribute
        /// with an array of flags.
        /// </summary>
        public NullableAttribute(byte[] flags)
        {
            // The array is kept as passed, not copied.
            NullableFlags = flags;
        }
    }
}
