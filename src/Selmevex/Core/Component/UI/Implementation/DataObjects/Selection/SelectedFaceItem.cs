/*
 * Identifies a selected face by three ids: the occurrence id, the owning part id and the face's
 * Pid. The ICadFace constructor reads OwnerPartId and FacePid from the face and passes them to the
 * int constructor. The part id is stored in ParentOccurrenceId. Only another SelectedFaceItem with
 * all three ids equal compares as equal.
 */
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;
using System.Globalization;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    public struct SelectedFaceItem : ISelectedItem
    {
        public SelectedFaceItem(int occurrenceId, ICadFace face)
            : this(occurrenceId, face.OwnerPartId, face.FacePid)
        { }

        public SelectedFaceItem(int occurrenceId, int partId, int facePid)
        {
            this.EntityId = occurrenceId;
            this.ParentOccurrenceId = partId;
            this.Pid = facePid;
        }

        public override int GetHashCode()
        {
            // Leaves out EntityId and mixes only part id and Pid, which still keeps equal items
            // hashing alike; for example 5 ^ 3 = 6, and part 6 with Pid 0 also gives 6, so
            // different faces can share a bucket.
            return this.ParentOccurrenceId ^ this.Pid;
        }

        public override bool Equals(object obj)
        {
            // Matching on the concrete type means a non-face ISelectedItem never equals a face,
            // even when it shares an EntityId.
            if (obj is SelectedFaceItem item)
                return item.EntityId == this.EntityId && item.ParentOccurrenceId == this.ParentOccurrenceId && item.Pid == this.Pid;
            else
                return false;
        }

        public int EntityId { get; }


        public EntityType TypeOfEntity => EntityType.FACE;

        public bool HasFaceInfo => true;

        public int ParentOccurrenceId { get; }

        public int Pid { get; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:  EntityId={1}, FaceInfo={{PartId={2}, Pid={3}}}", this.TypeOfEntity, this.EntityId, this.ParentOccurrenceId, this.Pid);
        }

    }
}
