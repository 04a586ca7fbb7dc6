/*
 * Bit flags for edit actions; each value is a distinct power of two, so values combine with OR.
 */
using System;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    [Flags]
    public enum ActionFlags
    {
        None = 0,
        SetAttributes = 1,
        Rename = 2,
        Replace = 4,
        Reorganize = 8,
        SetRepresentation = 16,
        Suppress = 32
    }
}
