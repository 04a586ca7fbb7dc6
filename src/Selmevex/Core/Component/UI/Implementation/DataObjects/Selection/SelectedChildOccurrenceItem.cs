/*
 * Records the selection of a child occurrence as an immutable value holding its entity type, its
 * own occurrence id and its parent occurrence id. Equality and hashing use only the type and
 * EntityId, so the parent id plays no part in matching. It carries no face data, and Pid is fixed
 * at -1.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using System.Globalization;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    public struct SelectedChildOccurrenceItem: ISelectedItem
    {
        public SelectedChildOccurrenceItem(EntityType entityType, int parentOccurrenceId, int occurrenceId)
        {
            this.TypeOfEntity = entityType;
            this.ParentOccurrenceId = parentOccurrenceId;
            this.EntityId = occurrenceId;
        }

        public override int GetHashCode()
        {
            // EntityId is one of the two fields Equals compares, so any two equal items always
            // produce the same hash.
            return this.EntityId;
        }

        public override bool Equals(object obj)
        {
            // Any ISelectedItem can match, including a SelectedItem with the same type and id or
            // an item with another ParentOccurrenceId; a null or non-ISelectedItem argument gives
            // false.
            var other = obj as ISelectedItem;
            if (other == null)
                return false;

            return (this.TypeOfEntity == other.TypeOfEntity && this.EntityId == other.EntityId);
        }

        public int EntityId { get; }

        public EntityType TypeOfEntity { get; }

        public bool HasFaceInfo => false;

        public int ParentOccurrenceId { get; }

        public int Pid => -1;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:  EntityId={1}, ParentOccurrenceId={2}", this.TypeOfEntity, this.EntityId, this.ParentOccurrenceId);
        }
    }
}
