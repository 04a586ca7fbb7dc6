/*
 * Image indices for explorer tree entries. The stickers after SetAttributesSticker take the
 * consecutive values 22 to 26.
 */
namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public enum ExplorerImages
    {
        AssemblyOccurrence = 3,
        SetAttributesSticker = 21,
        SuppressSticker,
        ExplicitSticker,
        ReorganizeSticker,
        ReplaceSticker,
        RenameSticker
    }
}
