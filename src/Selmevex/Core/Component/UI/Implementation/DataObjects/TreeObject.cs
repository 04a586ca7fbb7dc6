/*
 * Base class for the nodes of a CAD tree view, each wrapping the one CAD entity passed to its
 * constructor. Subclasses supply names, counts and the related occurrence, instance and component.
 * The base turns visibility into an image index, keeps sticker flags as a bit set, finds the
 * largest part size below an entity, and helps detect when a count gains or loses a digit.
 * Notifications go through FirePropertyChanged, which moves them to the UI object's thread when
 * needed. CalculateValues is the refresh entry point.
 */
#region --- Using Directives ---

using System;
using System.ComponentModel;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

#endregion

namespace Selmevex.Core.Component.UI.Implementation.DataObjects {
    public abstract class TreeObject<TContained> : ITreeObject, INotifyPropertyChanged where TContained : ICadEntity {
        protected readonly TContained cadEntity;
        /// <summary>
        /// Not readonly, because the protected BaseImageIndex setter can change it after
        /// construction.
        /// </summary>
        int baseImageIndex;
        readonly ISynchronizeInvoke uiObject;
        EHideFlag visibility;
        /// <summary>
        /// Built once in the constructor, so each notification reuses the same delegate for Invoke.
        /// </summary>
        private readonly Action<PropertyChangedEventArgs> fireEventDelegate;

        #region --- ITreeObject Members ---

        public event PropertyChangedEventHandler PropertyChanged;
        public abstract EntityType CadEntityType { get; }
        public abstract ICadComponentOccurrence Occurrence { get; }
        public abstract ICadInstance OccurrenceInstance { get; }
        public abstract ICadDagComponent Component { get; }
        public abstract string SystemName { get; }
        public abstract string PublishedName { get; }

        protected abstract void OnCalculateValues(ref bool numberOfDigitsChanged);
        public abstract int ParentID { get; }
        public abstract int FaceCount { get; }
        public abstract int PolygonCount { get; }
        public abstract ISelectedItem CreateSelectedItem();

        #endregion

        protected TreeObject(TContained entity, int baseImageIndex, ISynchronizeInvoke uiObject) {
            this.cadEntity = entity;
            this.baseImageIndex = baseImageIndex;
            this.uiObject = uiObject;
            this.fireEventDelegate = FireEvent;
        }

        /// <summary>
        /// Sets changed to true when count1 and count2 differ in digit count and never resets it,
        /// so one flag can collect results across several counts. For example, 99 and 100 (2 vs 3
        /// digits) set it, while 100 and 999 do not.
        /// </summary>
        protected void CheckForNumberOfDigitsChange(ref bool changed, int count1, int count2) {
            if (changed) {
                return;
            }
            int digits1 = GetNumberOfDigits(count1);
            int digits2 = GetNumberOfDigits(count2);
            if (digits1 != digits2) {
                changed = true;
            }
        }

        static int GetNumberOfDigits(int x) {
            // Negating int.MinValue would overflow, so it is answered directly as ten digits plus
            // the sign.
            if (x == int.MinValue) {
                return 11;
            }
            if (x < 0) {
                // The minus sign counts as a digit, so -42 gives 2 + 1 = 3.
                return GetNumberOfDigits(-x) + 1;
            }
            // The comparisons split the range like a binary search. For example, 123456 passes
            // 10000, fails 10000000, passes 100000, fails 1000000 and returns 6.
            if (x >= 10000) {
                if (x >= 10000000) {
                    if (x >= 100000000) {
                        if (x >= 1000000000)
                            return 10;
                        return 9;
                    }
                    return 8;
                }
                if (x >= 100000) {
                    if (x >= 1000000)
                        return 7;
                    return 6;
                }
                return 5;
            }
            if (x >= 100) {
                if (x >= 1000)
                    return 4;
                return 3;
            }
            if (x >= 10)
                return 2;
            return 1;
        }

        protected int BaseImageIndex {
            set {
                if (this.baseImageIndex == value) {
                    return;
                }
                this.baseImageIndex = value;
                // ImageIndex is derived from this field, so that name is raised rather than
                // BaseImageIndex.
                FirePropertyChanged("ImageIndex");
            }
        }

        public int ImageIndex {
            get {
                // With a base of 15, Visible shows 15, Hidden 16 and Partial 17, and any other
                // value falls back to 15.
                switch (Visibility) {
                    case EHideFlag.Visible:
                        return baseImageIndex;
                    case EHideFlag.Hidden:
                        return baseImageIndex + 1;
                    case EHideFlag.Partial:
                        return baseImageIndex + 2;
                }
                return baseImageIndex;
            }
        }

        public void CalculateValues(ref bool numberOfDigitsChanged) {
            // Subclasses without a component return null here and skip the invalidation before
            // their own recalculation.
            if (Component != null) {
                Component.InvalidatePostDeleteUseCount();
            }
            OnCalculateValues(ref numberOfDigitsChanged);
        }

        public virtual string DisplayName {
            // Requires a non-null Component, so subclasses that have none override this.
            get { return NameHelpers.FormatDisplayName(PublishedName, Component.PublishedName); }
        }

        public virtual int PostDeleteUseCount {
            get {
                // A deleted entity reports zero uses rather than asking its component.
                if (IsDeleted) {
                    return 0;
                }
                return Component.PostDeleteUseCount;
            }
        }

        public int ID {
            get { return this.cadEntity.Id; }
        }

        public int EntityId {
            // Returns the same value as ID.
            get { return this.cadEntity.Id; }
        }

        protected void FirePropertyChanged(string propertyName) {
            // Without a UI object no notification is raised at all, not even on the current
            // thread.
            if (uiObject == null) {
                return;
            }
            try {
                var e = new PropertyChangedEventArgs(propertyName);
                if (uiObject.InvokeRequired) {
                    // Invoke blocks until the handlers have run on the UI object's thread.
                    uiObject.Invoke(fireEventDelegate, new object[] { e });
                } else {
                    fireEventDelegate(e);
                }
            } catch (InvalidOperationException ex) {
                // Only an InvalidOperationException raised by the marshaling method itself is
                // swallowed, which drops that notification. Any other such exception is rethrown.
                if (ex.TargetSite.Name != "MarshaledInvoke") {
                    throw;
                }
            }
        }

        void FireEvent(PropertyChangedEventArgs args) {
            if (PropertyChanged != null) {
                PropertyChanged(this, args);
            }
        }

        /// <summary>
        /// Follows part occurrences to their part, assembly occurrences to their child nodes, and
        /// assemblies to their instances' referenced entities, keeping the largest bounding-box
        /// size seen. Any other entity leaves currentMax unchanged. For example, parts of sizes 3
        /// and 7 under one assembly give 7.
        /// </summary>
        private static double ComputeAssemblyMaxPartSizeRecursive(ICadEntity entity, double currentMax) {
            if (entity is ICadPartOccurrence partOccurrence) {
                return ComputeAssemblyMaxPartSizeRecursive(partOccurrence.ReferencedPart, currentMax);
            }
            var part = entity as ICadPart;
            if (part != null) {
                var size = part.BBox.Size();
                if (currentMax < size) {
                    currentMax = size;
                }
            } else {
                var oc = entity as ICadAssemblyOccurrence;
                if (oc != null) {
                    foreach (ICadComponentOccurrence child in oc.Nodes) {
                        currentMax = ComputeAssemblyMaxPartSizeRecursive(child, currentMax);
                    }
                } else {
                    var a = entity as ICadAssembly;
                    if (a != null) {
                        foreach (ICadInstance instance in a.Instances) {
                            currentMax = ComputeAssemblyMaxPartSizeRecursive(instance.ReferencedEntity, currentMax);
                        }
                    }
                }
            }
            return currentMax;
        }

        public bool HasActiveSticker(ECadCommandType commandType) {
            return (AppliedActionFlags & StickerHelpers.GetActionFlagFromCommandType(commandType)) != 0;
        }

        public bool HasSticker {
            get { return AppliedActionFlags != ActionFlags.None; }
        }

        /// <summary>
        /// Only the command's own bit is set or cleared, so other stickers are kept. None of the
        /// sticker methods raise a property notification.
        /// </summary>
        public void SetHasActiveSticker(ECadCommandType commandType, bool hasSticker) {
            var flag = StickerHelpers.GetActionFlagFromCommandType(commandType);
            if (hasSticker) {
                AppliedActionFlags |= flag;
            } else {
                AppliedActionFlags &= ~flag;
            }
        }

        public void ClearAllStickers() {
            AppliedActionFlags = ActionFlags.None;
        }

        ActionFlags AppliedActionFlags { get; set; }

        public object DataObject {
            get { return cadEntity; }
        }

        public abstract bool IsDeleted { get; }

        public virtual double MaxSize {
            // Because the search starts from negative infinity, an entity with no parts below it
            // yields negative infinity.
            get { return ComputeAssemblyMaxPartSizeRecursive(cadEntity, double.NegativeInfinity); }
        }

        /// <summary>
        /// Empty by default; subclasses that subscribe to events override it.
        /// </summary>
        public virtual void UnsubscribeFromEvents() {
        }

        public EHideFlag Visibility {
            get { return visibility; }
            set {
                if (visibility != value) {
                    // The image depends on visibility, so ImageIndex is the property announced.
                    visibility = value;
                    FirePropertyChanged("ImageIndex");
                }
            }
        }

        /// <summary>
        /// Skips the ImageIndex notification, so bound views keep the old image until another
        /// change is raised.
        /// </summary>
        public void SetVisibilityNoNotification(EHideFlag newVisibility) {
            visibility = newVisibility;
        }
    }
}
