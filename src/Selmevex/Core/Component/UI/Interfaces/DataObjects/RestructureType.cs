namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public enum RestructureType
    {
        None,
        Add,
        Register = Add,
        Reference,
        Copy = Reference,
        AddNew,
        DeepCopy = AddNew,
        Move,
        MoveAndComment
    }
}
