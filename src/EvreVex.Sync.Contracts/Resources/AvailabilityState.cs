using System;
using System.Runtime.Serialization;

namespace EvreVex.Sync.Contracts.Resources
{
    [Flags]
    public enum AvailabilityState
         : UInt32
    {
        [EnumMember(Value = "none")]
        None = (UInt32)0,
        
        [EnumMember(Value = "created")]
        Created = (UInt32)1 << (Int32)0,
        
        [Obsolete, EnumMember(Value = "stored")]
        Stored = (UInt32)1 << (Int32)1,
        
        [EnumMember(Value = "empty")]
        Empty = (UInt32)1 << (Int32)2,

        [EnumMember(Value = "error")]
        Error = (UInt32)1 << (Int32)31
    }
}
