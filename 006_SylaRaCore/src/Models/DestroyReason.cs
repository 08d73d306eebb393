/*
 * Reason codes for IBaseModel.Destroy; Unknown is the default zero.
 */
namespace SylaRa.Core.Models
{
    using System;

    [Serializable]
    public enum DestroyReason
    {
        Unknown,

        PageChange
    }
}
