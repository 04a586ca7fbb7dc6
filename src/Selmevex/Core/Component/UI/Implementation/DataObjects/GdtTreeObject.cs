/*
 * Presents a Gdt occurrence as a leaf node in the component tree. Its names come from the
 * underlying Gdt, its parent ID comes from the tree object passed to the constructor, and its
 * component, occurrence and instance accessors return null. Face and polygon counts are fixed at
 * zero and OnCalculateValues does nothing.
 */
using System.ComponentModel;

using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class GdtTreeObject : TreeObject<ICadGdtOccurrence>
    {
        private readonly ITreeObject parentTreeObject;
        /// <summary>
        /// Keeps the parent tree object so that ParentID can be answered from the tree and not from
        /// the entity, and passes base image index 9.
        /// </summary>
        public GdtTreeObject(
            ITreeObject parentTreeObject, 
            ICadGdtOccurrence gdtOccurrence, 
            ISynchronizeInvoke uiObject)
            : base(gdtOccurrence, 9, uiObject)
        {
            this.parentTreeObject = parentTreeObject;
        }
        
        public override EntityType CadEntityType { get { return EntityType.kGdtOccurrence; } }

        public override ICadComponentOccurrence Occurrence { get { return null; } }

        public override ICadInstance OccurrenceInstance { get { return null; } }

        public override ICadDagComponent Component { get { return null; } }

        public override string DisplayName { get { return PublishedName; } }

        public override string SystemName { get { return cadEntity.Gdt.Name; } }

        public override string PublishedName { get { return cadEntity.Gdt.PublishedName; } }

        /// <summary>
        /// The use count is read from the parent occurrence's component, not from the Gdt itself.
        /// </summary>
        public override int PostDeleteUseCount { get { return cadEntity.Parent.DagComponent.PostDeleteUseCount; } }

        public override ISelectedItem CreateSelectedItem()
        {
            // The selection item carries the entity type, the parent's ID and this node's ID, so
            // the child is identified under its parent.
            return new SelectedChildOccurrenceItem(CadEntityType, ParentID, ID);
        }

        public override int FaceCount {
            get
            {
                return 0;
            }

        }

        public override int PolygonCount {
            get {
                return 0;
            }
        }

        public override bool IsDeleted { get { return cadEntity.IsDeleted; } }

        protected override void OnCalculateValues(ref bool numberOfDigitsChanged)
        {
        }

        /// <summary>
        /// The parent ID comes from the stored tree object, not from cadEntity.Parent.
        /// </summary>
        public override int ParentID { get { return parentTreeObject.ID; } }
    }
}
