/*
 * Supplies the shared behaviour of a folder node in the UI tree that stands for no CAD object.
 * Each subclass gives only a display name and an entity type. Counts, sizes and CAD references are
 * fixed at zero, false or null, and the sticker and calculation hooks do nothing. Its one changing
 * value is visibility, which picks the image index. Setting Visibility raises PropertyChanged for
 * ImageIndex on the thread that owns uiObject, while SetVisibilityNoNotification changes it
 * silently.
 */
using System.ComponentModel;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public abstract class VirtualFolderTreeObject : ITreeObject, INotifyPropertyChanged
    {
        /// <summary>
        /// Deletion, parent ID and selection all defer to this parent, so it must be non-null
        /// before those members are read.
        /// </summary>
        private readonly ITreeObject parentTreeObject;
        public int ID { get; }

        private EHideFlag visibility;

        public ISelectedItem CreateSelectedItem()
        {
            // Unlike a view node, the selection carries only this folder's entity type and own ID,
            // with no parent ID.
            return new SelectedItem(CadEntityType, ID);
        }

        public abstract string DisplayName { get; }
        public int EntityId => ID;

        public int ParentID => parentTreeObject.ID;

        public string SystemName => DisplayName;

        public string PublishedName => DisplayName;

        public int PostDeleteUseCount => 0;

        public int FaceCount => 0;

        public int PolygonCount => 0;

        public abstract EntityType CadEntityType { get; }
        /// <summary>
        /// Offsets the base index by visibility. With base 12, Visible gives 12, Hidden 13 and
        /// Partial 14, and any other flag falls back to 12.
        /// </summary>
        public int ImageIndex
        {
            get
            {
                switch (Visibility)
                {
                    case EHideFlag.Visible:
                        return baseImageIndex;

                    case EHideFlag.Hidden:
                        return baseImageIndex + 1;

                    case EHideFlag.Partial:
                        return baseImageIndex + 2;
                    default:
                        return baseImageIndex;
                }
            }
        }

        public ICadComponentOccurrence Occurrence => null;

        public ICadInstance OccurrenceInstance => null;

        public ICoreFingerprint InstanceFingerprint => null;

        public ICadDagComponent Component => null;

        public ICoreFingerprint Fingerprint => null;

        public object DataObject => null;

        public bool HasSticker => false;

        /// <summary>
        /// A folder counts as deleted exactly when its parent does.
        /// </summary>
        public bool IsDeleted => parentTreeObject.IsDeleted;

        public EHideFlag Visibility
        {
            get => visibility;

            set
            {
                // The equality check keeps repeated assignments of the same flag from raising
                // notifications. The field is updated before the event, so handlers already read
                // the new image index.
                if (visibility != value)
                {
                    visibility = value;
                    FirePropertyChanged(nameof(ImageIndex));
                }
            }
        }

        private readonly ISynchronizeInvoke uiObject;
        private readonly int baseImageIndex;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name, marshalled to uiObject's thread when needed.
        /// With a null uiObject, nothing is raised at all.
        /// </summary>
        private void FirePropertyChanged(string propertyName)
        {
            if (uiObject != null)
            {
                try
                {
                    var parms = new PropertyChangedEventArgs(propertyName);
                    // Checks for subscribers inside the delegate, so the check runs on the thread
                    // that raises the event.
                    System.Action<PropertyChangedEventArgs> fireEventDelegate = (args) =>
                    {
                        if (PropertyChanged != null)
                        {
                            PropertyChanged(this, args);
                        }
                    };

                    // When called from a different thread, this will call FireEvent on the thread that uiObject was created on
                    // When called from the same thread, this will call FireEvent directly as a function call
                    // Without this, when used as a binding source for a ListControl, the ListControl will get thread cross-call errors
                    if (uiObject.InvokeRequired)
                    {
                        // Invoke blocks until the handlers have run on uiObject's thread.
                        uiObject.Invoke(fireEventDelegate, new object[] { parms });
                    }
                    else
                    {
                        fireEventDelegate(parms);
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    // Any other InvalidOperationException reaches whoever set Visibility, with the
                    // field already changed.
                    if(ex.TargetSite.Name != "MarshaledInvoke") // Sometimes .Invoke throws this but works. Otherwise, rethrow it
                    {
                        throw;
                    }
                }
            }
        }

        public double MaxSize => 0.0;

        protected VirtualFolderTreeObject(ITreeObject parentTreeObject, int id, ISynchronizeInvoke uiObject, int baseImageIndex)
        {
            this.parentTreeObject = parentTreeObject;
            this.baseImageIndex = baseImageIndex;
            ID = id;
            this.uiObject = uiObject;
        }

        public void UnsubscribeFromEvents()
        {
            // Nothing to do
        }

        /// <summary>
        /// Changes the flag, and with it ImageIndex, without raising PropertyChanged, so bound
        /// controls keep the old image until something else refreshes them.
        /// </summary>
        public void SetVisibilityNoNotification(EHideFlag newVisibility)
        {
            visibility = newVisibility;
        }

        public void CalculateValues(ref bool numberOfDigitsChanged)
        {
            // Nothing to do
        }

        public bool HasActiveSticker(ECadCommandType commandType)
        {
            return false;
        }

        public void SetHasActiveSticker(ECadCommandType commandType, bool hasSticker)
        {
            // Nothing to do
        }

        public void ClearAllStickers()
        {
            // Nothing to do
        }
    }
}
