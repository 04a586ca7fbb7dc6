/*
 * A row of the explorer tree, tied to a CAD entity and raising property change notifications. Its
 * own ID is separate from EntityId, and ParentID links it to its parent row, which callers resolve
 * through the provider's GetTreeObject. Besides names, counts, type and image, it tracks
 * visibility and an on/off sticker for each command type.
 */
using System.ComponentModel;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public interface ITreeObject : INotifyPropertyChanged
    {
        int ID { get; }

        int EntityId { get; }

        int ParentID { get; }

        string DisplayName { get; }

        string SystemName { get; }

        string PublishedName { get; }

        int PostDeleteUseCount { get; }

        int FaceCount { get; }

        int PolygonCount { get; }

        EntityType CadEntityType { get; }

        int ImageIndex { get; }

        ICadComponentOccurrence Occurrence { get; }

        ICadInstance OccurrenceInstance { get; }

        ICadDagComponent Component { get; }

        object DataObject { get; }

        bool HasSticker { get; }

        bool IsDeleted { get; }

        EHideFlag Visibility { get; set; }

        double MaxSize { get; }

        ISelectedItem CreateSelectedItem();

        void UnsubscribeFromEvents();

        void SetVisibilityNoNotification(EHideFlag newVisibility);

        /// <summary>
        /// The flag is passed by reference, so a caller can pass the same variable to many rows and
        /// check it once afterwards.
        /// </summary>
        void CalculateValues(ref bool numberOfDigitsChanged);

        bool HasActiveSticker(ECadCommandType commandType);

        /// <summary>
        /// Stickers are kept per command type, so setting one type leaves the others as they are.
        /// </summary>
        void SetHasActiveSticker(ECadCommandType commandType, bool hasSticker);

        void ClearAllStickers();
    }
}
