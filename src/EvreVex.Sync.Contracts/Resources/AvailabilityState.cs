/*
 * Flags describing an artifact's availability, written to JSON as the lowercase names given in
 * each EnumMember.
 */
using System;
using System.Runtime.Serialization;

namespace EvreVex.Sync.Contracts.Resources
{
    [Flags]
    public enum AvailabilityState
         : UInt32
    {
        [EnumMember(Value = "none")]
        None = 0,
        
        [EnumMember(Value = "created")]
        Created = 1u << 0,
        
        [Obsolete, EnumMember(Value = "stored")]
        Stored = 1u << 1,
        
        [EnumMember(Value = "empty")]
        Empty = 1u << 2,

        /// <summary>
        /// Takes the highest bit, 1u &lt;&lt; 31 = 0x80000000.
        /// </summary>
        [EnumMember(Value = "error")]
        Error = 1u << 31
    }
}
