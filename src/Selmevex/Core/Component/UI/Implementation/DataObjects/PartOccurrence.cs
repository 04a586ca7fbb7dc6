/*
 * Presents a part occurrence in the component tree with base image index 6. It reports the face
 * count of the referenced part and the user-defined polygon count of this instance, and both are
 * zero while the occurrence is deleted. The counts are read live on each access, so
 * OnCalculateValues has nothing to store or compare.
 */
using System.ComponentModel;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class PartOccurrence : ComponentOccurrenceTreeObject<ICadPartOccurrence>
    {
        public PartOccurrence(
            ICadPartOccurrence cadPartOccurrence, 
            ISynchronizeInvoke uiObject)
            : base(cadPartOccurrence, 6, uiObject)
        {
        }

        public override EntityType CadEntityType
        {
            get
            {
                return EntityType.OCC_PART;
            }
        }

        public override int FaceCount
        {
            get
            {
                // The deleted check comes first, so a deleted occurrence reports no faces even
                // when it still has a referenced part.
                if (cadEntity.IsDeleted)
                {
                    return 0;
                }

                // A missing referenced part gives 0 faces and no exception.
                return cadEntity.ReferencedPart == null ? 0 : cadEntity.ReferencedPart.CurrentFaceCount;
            }
        }

        public override int PolygonCount
        {
            get
            {
                return cadEntity.IsDeleted ? 
                    0 : 
                    cadEntity.CountUserDefinedPolygonsForPartInstance();
            }
        }

        public override int ParentID
        {
            get
            {
                // A top-level occurrence with no parent reports 0.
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

        protected override void OnCalculateValues(ref bool numberOfDigitsChanged)
        {
        }
    }
}
