/*
 * Wraps a CAD view occurrence as a tree node under a given parent node. Names come from the
 * wrapped view, with DisplayName showing the published name. Component, occurrence and face and
 * polygon counts come back as null or zero.
 */
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using System.ComponentModel;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class ViewTreeObject : TreeObject<ICadViewOccurrence>
    {
        public ViewTreeObject(ITreeObject parentTreeObject, ICadViewOccurrence viewOccurrence,ISynchronizeInvoke uiObject) : base(viewOccurrence, 12, uiObject)
        {
            // Kept so that ParentID reads the parent's ID at each access rather than copying it
            // here.
            this.parentTreeObject = parentTreeObject;
        }

        public override EntityType CadEntityType => EntityType.igView;

        public override ICadComponentOccurrence Occurrence => null;

        public override ICadInstance OccurrenceInstance => null;

        public override ICadDagComponent Component => null;

        public override string DisplayName => PublishedName;

        public override string SystemName => cadEntity.View.Name;

        public override string PublishedName => cadEntity.View.PublishedName;

        /// <summary>
        /// Delegates to the DAG component of the view's parent, so a view reports its owner's use
        /// count rather than one of its own.
        /// </summary>
        public override int PostDeleteUseCount => cadEntity.Parent.DagComponent.PostDeleteUseCount;

        public override ISelectedItem CreateSelectedItem()
        {
            // The selection records both the parent ID and the view's own ID, so a view is
            // identified within its parent node.
            return new SelectedChildOccurrenceItem(CadEntityType, ParentID, ID);
        }

        public override int FaceCount => 0;

        public override int PolygonCount => 0;

        public override bool IsDeleted => cadEntity.IsDeleted;

        protected override void OnCalculateValues(ref bool numberOfDigitsChanged)
        {
            // Nothing to do
        }

        private readonly ITreeObject parentTreeObject;
        public override int ParentID => parentTreeObject.ID;
    }
}
