/*
 * Restructure kinds; None is first, so it is the default value, zero.
 */
namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public enum RestructureType
    {
        None,
        Add,
        Copy,
        DeepCopy,
        Move,
        MoveAndComment
    }
}
