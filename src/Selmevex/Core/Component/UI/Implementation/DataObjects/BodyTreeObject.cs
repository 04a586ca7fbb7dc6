/*
 * Presents a body occurrence as a leaf node in the tree. The base TreeObject handles the image,
 * visibility, notifications and stickers, and this class fills in names, identity and counts from
 * the wrapped body occurrence. It has no component, occurrence or instance of its own, so those
 * return null. Its parent is whatever tree object is passed in at construction.
 */
#region --- Using Directives ---


using System.ComponentModel;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;

#endregion

namespace Selmevex.Core.Component.UI.Implementation.DataObjects {
    public class BodyTreeObject : TreeObject<ICadBodyOccurrence> {
        readonly ITreeObject parentTreeObject;

        /// <summary>
        /// Image index 15 is the base for this node type, so ImageIndex yields 15, 16 or 17 for
        /// visible, hidden or partial.
        /// </summary>
        public BodyTreeObject(ITreeObject parentTreeObject, ICadBodyOccurrence bodyOccurrence, ISynchronizeInvoke uiObject)
          : base(bodyOccurrence, 15, uiObject) {
            this.parentTreeObject = parentTreeObject;
        }

        #region --- Overrides of TreeObject ---

        public override EntityType CadEntityType {
            get { return EntityType.Body; }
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
        /// Overridden because the base version reads Component.PublishedName, and Component is null
        /// here.
        /// </summary>
        public override string DisplayName {
            get { return PublishedName; }
        }

        public override string SystemName {
            get { return this.cadEntity.Body.Name; }
        }
        public override string PublishedName {
            get { return this.cadEntity.Body.PublishedName; }
        }

        /// <summary>
        /// Reads the count from the parent's DAG component and does not apply the base check of
        /// IsDeleted.
        /// </summary>
        public override int PostDeleteUseCount {
            get { return this.cadEntity.Parent.DagComponent.PostDeleteUseCount; }
        }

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
        /// There is nothing to recompute, so numberOfDigitsChanged keeps the value passed in.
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
