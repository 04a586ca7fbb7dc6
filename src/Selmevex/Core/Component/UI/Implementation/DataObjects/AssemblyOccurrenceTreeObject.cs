/*
 * Represents an assembly occurrence in the component tree and shows face and polygon totals summed
 * over every non-deleted part beneath it. It also switches its image while the referenced assembly
 * is marked to collapse on export. The constructor subscribes to that assembly's
 * collapse-on-export notification and applies the current state at once, and UnsubscribeFromEvents
 * detaches the handler again. OnCalculateValues rebuilds both totals through the recursive
 * GetTotals and raises a change notice only for a total whose value moved.
 */
using System.ComponentModel;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public abstract class AssemblyOccurrenceTreeObject : 
        ComponentOccurrenceTreeObject<ICadAssemblyOccurrence>
    {

        private int faceCount;
        private int polygonCount;

        /// <summary>
        /// Keeps the base image index so the image can return to it when collapse-on-export is
        /// turned off.
        /// </summary>
        private readonly int originalBaseImageIndex;
        protected AssemblyOccurrenceTreeObject(
            ICadAssemblyOccurrence cadAssemblyOccurrence, 
            int baseImageIndex, 
            ISynchronizeInvoke uiObject)
            : base(cadAssemblyOccurrence, baseImageIndex, uiObject)
        {
            originalBaseImageIndex = baseImageIndex;
            cadAssemblyOccurrence.ReferencedAssembly.SubscribeToCollapseOnExportChange(
                AssemblyCollapseOnExportChanged);
            // Applies the current flag once, so the initial image is right before any notification
            // arrives.
            AssemblyCollapseOnExportChanged();
        }

        public override int ParentID
        {
            get
            {
                // An occurrence with no parent reports 0 as its parent ID.
                if (cadEntity.Parent == null)
                {
                    return 0;
                }
                else
                {
                    return cadEntity.Parent.Id;
                }
            }
        }

        public override EntityType CadEntityType
        {
            get
            {
                return EntityType.OCC_ASSEMBLY;
            }
        }

        public override int FaceCount
        {
            get
            {
                return faceCount;
            }

        }

        public override int PolygonCount
        {
            get { return polygonCount; }
        }

        protected override void OnCalculateValues(ref bool numberOfDigitsChanged)
        {
            int oldFaceCount = faceCount; 
            int oldPolygonCount = polygonCount;
            // Both totals must be zeroed first because GetTotals only adds to them.
            faceCount = 0;
            polygonCount = 0;
            // Starts from the occurrence's own deleted state, so a deleted assembly ends with 0
            // faces and 0 polygons.
            GetTotals(cadEntity, cadEntity.IsDeleted);
            if (faceCount != oldFaceCount)
            {
                CheckForNumberOfDigitsChange(ref numberOfDigitsChanged, oldFaceCount, faceCount);
                FirePropertyChanged("FaceCount");
            }
            if (polygonCount != oldPolygonCount)
            {
                CheckForNumberOfDigitsChange(ref numberOfDigitsChanged, oldPolygonCount, polygonCount);
                FirePropertyChanged("PolygonCount");
            }
        }

        /// <summary>
        /// Walks child nodes depth-first. A node counts as deleted if it is self-deleted or if any
        /// assembly above it in the walk was deleted. Only non-deleted part occurrences add their
        /// polygons, and their faces when a referenced part exists. For example, a part with 10
        /// faces plus a subassembly holding a 5-face part gives 15, or 10 if the subassembly is
        /// self-deleted.
        /// </summary>
        private void GetTotals(ICadAssemblyOccurrence parent, bool parentDeleted)
        {
            if (parent != null)
            {
                foreach (var childNode in parent.Nodes)
                {
                    var childComponent = childNode as ICadPartOccurrence;
                    var childDeleted = parentDeleted || childNode.IsSelfDeleted;
                    if (childComponent != null)
                    {
                        if (!childDeleted)
                        {
                            polygonCount += childComponent.CountUserDefinedPolygonsForPartInstance();
                            if (childComponent.ReferencedPart != null)
                            {
                                faceCount += childComponent.ReferencedPart.CurrentFaceCount;
                            }
                        }
                    }
                    else
                    {
                        // Any node that is not a part is recursed into as an assembly; if the cast
                        // yields null, the null check ends that branch. Deleted subtrees are still
                        // walked but add nothing.
                        GetTotals(childNode as ICadAssemblyOccurrence, childDeleted);
                    }
                }

            }
        }
        
        private void AssemblyCollapseOnExportChanged()
        {
            // Example: while CollapseOnExport is true the image index is 6, and when it turns
            // false the index goes back to the one passed to the constructor.
            BaseImageIndex = ((ICadAssembly)Component).CollapseOnExport ? 6 : originalBaseImageIndex;
        }

        public override void UnsubscribeFromEvents()
        {
            ((ICadAssembly)Component).UnsubscribeFromCollapseOnExportChange(AssemblyCollapseOnExportChanged);
        }
    }
}
