/*
 * Tree-node types for component occurrences: the generic base takes the occurrence, instance,
 * component, names and deleted state from the wrapped occurrence entity, and the assembly node
 * only supplies its image index.
 */
namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
	using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
	using Selmevex.Core.Component.UI.Interfaces;
	using Selmevex.Core.Component.UI.Interfaces.DataObjects;
	using Selmevex.Core.Framework.Documents;
	using Selmevex.Core.Framework.Utility;

	public class AssemblyOccurrence : AssemblyOccurrenceTreeObject
	{
		public AssemblyOccurrence(ICadAssemblyOccurrence cadAssemblyOccurrence, System.ComponentModel.ISynchronizeInvoke uiObject)
			: base(cadAssemblyOccurrence, (int)ExplorerImages.AssemblyOccurrence, uiObject)
		{
			// do nothing
		}
	}

	/// <summary>
	/// Selection items are built from the entity type and ID, not from a reference to the node.
	/// </summary>
	public abstract class ComponentOccurrenceTreeObject<TContained> : TreeObject<TContained>
		where TContained : class, ICadComponentOccurrence
	{
		protected ComponentOccurrenceTreeObject(TContained entity, int baseImageIndex, System.ComponentModel.ISynchronizeInvoke uiObject)
				  : base(entity, baseImageIndex, uiObject)
		{
		}

		public override ISelectedItem CreateSelectedItem()
		{
			return new SelectedItem(this.CadEntityType, this.ID);
		}

		public override bool IsDeleted
		{
			get { return this.cadEntity.IsDeleted; }
		}

		public override ICadComponentOccurrence Occurrence => this.cadEntity;
		public override ICadInstance OccurrenceInstance => this.Occurrence?.Instance;

		public override ICadDagComponent Component => this.cadEntity.DagComponent;

		/// <summary>
		/// The names come from the occurrence's instance, so an occurrence without an instance
		/// throws here.
		/// </summary>
		public override string SystemName => this.cadEntity.Instance.Name;

		public override string PublishedName => this.cadEntity.Instance.PublishedName;
	}
}
