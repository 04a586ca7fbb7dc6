/*
 * Wraps a supplemental geometry occurrence as a leaf node of the tree, in the same way as the body
 * node. Names, deletion state and use count come from the wrapped occurrence and its parent, while
 * the image, visibility, notifications and stickers come from the base TreeObject. Occurrence,
 * instance and component are all null for this node, and face and polygon counts are reported as
 * zero.
 */
#region --- Using Directives ---


using System.ComponentModel;

using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

#endregion

namespace Selmevex.Core.Component.UI.Implementation.DataObjects {
    public class SupplementalGeometryTreeObject : TreeObject<ICadSupplementalGeometryOccurrence> {
        readonly ITreeObject parentTreeObject;

        /// <summary>
        /// Uses the same base image index 15 as body nodes, so both show the same images for the
        /// visible, hidden and partial states.
        /// </summary>
        public SupplementalGeometryTreeObject(ITreeObject parentTreeObject, ICadSupplementalGeometryOccurrence supplementalGeometryOccurrence, ISynchronizeInvoke uiObject)
          : base(supplementalGeometryOccurrence, 15, uiObject) {
            this.parentTreeObject = parentTreeObject;
        }

        #region --- Overrides of TreeObject ---

        public override EntityType CadEntityType {
            get { return EntityType.SupplementalGeometry; }
        }

        public override ICadComponentOccurrence Occurrence {
            get { return null; }
        }

        public override ICadInstance OccurrenceInstance {
            get { return null; }
        }

        public override ICadDagComponent Component {
            get { return null; }
        }

        /// <summary>
        /// Avoids the base DisplayName, which would dereference the null Component.
        /// </summary>
        public override string DisplayName {
            get { return PublishedName; }
        }

        public override string SystemName {
            get { return this.cadEntity.SupplementalGeometry.Name; }
        }
        public override string PublishedName {
            get { return this.cadEntity.SupplementalGeometry.PublishedName; }
        }

        public override int PostDeleteUseCount {
            get { return this.cadEntity.Parent.DagComponent.PostDeleteUseCount; }
        }

        /// <summary>
        /// The selected item is keyed by entity type, parent tree object ID and this entity's ID,
        /// so the parent passed to the constructor must be non-null by the time this is called.
        /// </summary>
        public override ISelectedItem CreateSelectedItem() {
            return new SelectedChildOccurrenceItem(CadEntityType, ParentID, ID);
        }

        public override int FaceCount {
            get { return 0; }
        }

        public override int PolygonCount {
            get { return 0; }
        }

        public override bool IsDeleted {
            get { return this.cadEntity.IsDeleted; }
        }

        #endregion

        #region --- Overrides of TreeObject ---
        /// <summary>
        /// Empty because this node has no counts to refresh, and the ref flag is left untouched.
        /// </summary>
        protected override void OnCalculateValues(ref bool numberOfDigitsChanged) {
        }

        #endregion

        #region --- Interface Implementations ---

        public override int ParentID {
            get { return this.parentTreeObject.ID; }
        }
        #endregion
    }
}
