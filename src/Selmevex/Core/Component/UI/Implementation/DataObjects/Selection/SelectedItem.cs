/*
 * Represents the selection of a whole entity by its type and id, for every type except occurrences
 * and faces. The constructor rejects OCCURRENCE and FACE, sending callers to the dedicated item
 * structs. Equality matches any ISelectedItem with the same type and EntityId, and the hash is the
 * EntityId. It has no face data.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using System;
using System.Globalization;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    public struct SelectedItem: ISelectedItem
    {
        public SelectedItem(EntityType entityType, int entityId)
        {
            // These checks run before any field is set, so a constructed instance never holds
            // OCCURRENCE or FACE.
            if (entityType == EntityType.OCCURRENCE)
                throw new InvalidOperationException("You must specify the type of occurrence!");
            if (entityType == EntityType.FACE)
                throw new InvalidOperationException("You must use SelectedFaceItem for selected faces!");

            this.TypeOfEntity = entityType;
            this.EntityId = entityId;
        }

        public override int GetHashCode()
        {
            return this.EntityId;
        }

        public override bool Equals(object obj)
        {
            // An ISelectedItem of another struct with the same type and id, such as a
            // SelectedChildOccurrenceItem, also counts as equal.
            var other = obj as ISelectedItem;
            if (other == null)
                return false;

            return (this.TypeOfEntity == other.TypeOfEntity && this.EntityId == other.EntityId);
        }

        public int EntityId { get; }

        public EntityType TypeOfEntity { get; }

        public bool HasFaceInfo => false;

        public int ParentOccurrenceId
        {
            get
            {
                // For example, a SelectedItem of type ASSEMBLY throws here when asked for a
                // parent, while any other allowed type returns 0.
                if (this.TypeOfEntity == EntityType.ASSEMBLY||this.TypeOfEntity == EntityType.GENERIC_PART || this.TypeOfEntity == EntityType.OBJECT_3D)
                    throw new InvalidOperationException("You must use SelectedChildOccurrenceItem!");
                else
                    return 0;
            }
        }

        /// <summary>
        /// Pid is 0 here, whereas SelectedChildOccurrenceItem uses -1.
        /// </summary>
        public int Pid => 0;

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:  EntityId={1}", this.TypeOfEntity, this.EntityId);
        }
    }
}
