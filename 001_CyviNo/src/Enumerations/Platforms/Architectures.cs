/*
 * Flags enumeration of processor architectures: each named architecture has its own bit, and All
 * is their union, 31.
 */
using System;

namespace CyviNo.Enumerations.Platforms
{
    /// <summary>
    /// Architecture enumeration.
    /// </summary>
    [Flags]
    public enum Architectures
    {
        None = 0,
        
        X86 = 1,
        
        AMD64 = 2,
        
        IA64 = 4,
        
        ARM = 8,
        
        ARM64 = 16,

        All = X86 | AMD64 | IA64 | ARM | ARM64,
    }
}
