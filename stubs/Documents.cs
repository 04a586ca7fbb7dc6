// Stand-in for the CAD toolkit (Selmevex.Core.Framework), not the real one: the document model's interfaces, events and entity conversion.
using System;
using System.Collections.Generic;

using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    public enum EHideFlag
    {
        Visible = 0,
        Hidden = 1,
        Partial = 2
    }

    public interface ICoreFingerprint
    {
    }

    public interface ICadEntity
    {
        int Id { get; }

        ICoreFingerprint Fingerprint { get; }

        EntityType TypeOfEntity { get; }
    }

    public interface ICadNamedEntity : ICadEntity
    {
        string Name { get; }

        string PublishedName { get; }
    }

    public interface ICadDocument
    {
        ICadProduct GetProduct();

        int AllocateNewId();

        ICadDocDocument GetDocument(int id);

        ICadDocDocumentPage GetDocumentPage(int id);
    }

    public interface ICadProduct
    {
        event EventHandler RootOccurrenceCreated;

        event EventHandler<EntityIdEventArgs> OccurrenceAdded;

        event EventHandler<RemoveOccurrenceEventArgs> OccurrenceRemoved;

        ICadAssemblyOccurrence RootOccurrence { get; }

        ICadAssembly RootAssembly { get; }

        IEnumerable<ICadOccurrence> AllOccurrencesExceptRoot { get; }

        ICadEntity EntityById(int id);

        ICadEntity FindEntityByFingerprint(ICoreFingerprint fingerprint);

        ICadAssembly FindAssemblyByFingerprint(ICoreFingerprint fingerprint);

        ICadPart FindPartByFingerprint(ICoreFingerprint fingerprint);

        ICadInstance FindInstanceByFingerprint(ICoreFingerprint fingerprint);

        ICadGdtOccurrence GetGdtOccurrenceById(int id);

        ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceById(int id);

        ICadViewOccurrence GetViewOccurrenceById(int id);

        ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceById(int id);
    }

    public interface ICadOccurrence : ICadEntity
    {
        ICadDocument OwnerCadDoc { get; }

        ICadComponentOccurrence Parent { get; }

        bool IsSelfDeleted { get; }

        bool IsDeleted { get; }
    }

    public interface ICadComponentOccurrence : ICadOccurrence
    {
        ICadInstance Instance { get; }

        ICadDagComponent DagComponent { get; }

        IEnumerable<ICadChildOccurrence> ChildNodes { get; }
    }

    public interface ICadAssemblyOccurrence : ICadComponentOccurrence
    {
        ICadAssembly ReferencedAssembly { get; }

        IEnumerable<ICadComponentOccurrence> Nodes { get; }
    }

    public interface ICadPartOccurrence : ICadComponentOccurrence
    {
        ICadPart ReferencedPart { get; }

        int CountUserDefinedPolygonsForPartInstance();
    }

    public interface ICadChildOccurrence : ICadOccurrence
    {
    }

    public interface ICadGdtOccurrence : ICadChildOccurrence
    {
        ICadGdtAnnotation Gdt { get; }

        bool IsAnnotation3D { get; }

        bool IsBalloon { get; }
    }

    public interface ICadSupplementalGeometryOccurrence : ICadChildOccurrence
    {
        ICadSupplementalGeometry SupplementalGeometry { get; }
    }

    public interface ICadViewOccurrence : ICadChildOccurrence
    {
        INamedView View { get; }
    }

    public interface ICadBodyOccurrence : ICadChildOccurrence
    {
        ICadNamedEntity Body { get; }
    }

    public interface ICadOverlayTextBoxOccurrence : ICadChildOccurrence
    {
        ICadOverlayTextBox OverlayTextBox { get; }
    }

    public interface ICadGdtAnnotation : ICadNamedEntity
    {
    }

    public interface ICadSupplementalGeometry : ICadNamedEntity
    {
    }

    public interface INamedView : ICadNamedEntity
    {
    }

    public interface ICadOverlayTextBox : ICadNamedEntity
    {
    }

    public interface ICadInstance : ICadNamedEntity
    {
        ICadDagComponent ReferencedEntity { get; }

        IEnumerable<ICadComponentOccurrence> InstanceOccurrences { get; }
    }

    public interface ICadDagComponent : ICadNamedEntity
    {
        IEnumerable<ICadComponentOccurrence> Occurrences { get; }

        int PostDeleteUseCount { get; }

        void InvalidatePostDeleteUseCount();
    }

    public interface ICadAssembly : ICadDagComponent
    {
        IEnumerable<ICadInstance> Instances { get; }

        bool CollapseOnExport { get; }

        void SubscribeToCollapseOnExportChange(Action handler);

        void UnsubscribeFromCollapseOnExportChange(Action handler);
    }

    public interface ICadPart : ICadDagComponent
    {
        int CurrentFaceCount { get; }

        BoundingBox BBox { get; }

        ICadSharableMesh GetSharableMesh();
    }

    public interface ICadSharableMesh
    {
        ICadFace FindFaceByPid(int pid);
    }

    public interface ICadFace
    {
        int OwnerPartId { get; }

        int FacePid { get; }
    }

    public interface ICadDocDocument : ICadNamedEntity
    {
    }

    public interface ICadDocDocumentPage : ICadNamedEntity
    {
    }

    public class EntityIdEventArgs : EventArgs
    {
        public EntityIdEventArgs(int entityId)
        {
            EntityId = entityId;
        }

        public int EntityId { get; }
    }

    public class RemoveOccurrenceEventArgs : EntityIdEventArgs
    {
        public RemoveOccurrenceEventArgs(int entityId)
            : base(entityId)
        {
        }
    }

    public enum TextHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum TextVerticalAlignment
    {
        Top,
        Middle,
        Bottom
    }

    public interface IText3d
    {
        IText3d DeepCopy();
    }

    public interface ITextNote : IText3d
    {
    }

    public class EntityConverter
    {
        private readonly EntityType conversionType;

        public EntityConverter(EntityType conversionType)
        {
            this.conversionType = conversionType;
        }

        public ICadEntity ConvertEntity(ICadEntity entity)
        {
            if (entity == null || Wanted(entity))
            {
                return entity;
            }

            ICadEntity converted = null;
            if (entity is ICadComponentOccurrence componentOccurrence)
            {
                converted = (conversionType & EntityType.kInstance) != 0 ? componentOccurrence.Instance : componentOccurrence.DagComponent;
            }
            else if (entity is ICadGdtOccurrence gdtOccurrence)
            {
                converted = gdtOccurrence.Gdt;
            }
            else if (entity is ICadSupplementalGeometryOccurrence geometryOccurrence)
            {
                converted = geometryOccurrence.SupplementalGeometry;
            }
            else if (entity is ICadViewOccurrence viewOccurrence)
            {
                converted = viewOccurrence.View;
            }
            else if (entity is ICadOverlayTextBoxOccurrence overlayTextBoxOccurrence)
            {
                converted = overlayTextBoxOccurrence.OverlayTextBox;
            }

            return converted != null && Wanted(converted) ? converted : null;
        }

        private bool Wanted(ICadEntity entity)
        {
            return (entity.TypeOfEntity & conversionType) != 0;
        }
    }
}
