// Stand-in for the CAD toolkit (Selmevex.Core.Framework), not the real one: an in-memory document and product, built by plain calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Framework.Documents
{
    public sealed record CoreFingerprint(Guid Value) : ICoreFingerprint;

    public class CadDocument : ICadDocument, ICadProduct
    {
        private readonly Dictionary<int, ICadEntity> entities = new Dictionary<int, ICadEntity>();
        private int lastId;

        public event EventHandler RootOccurrenceCreated;

        public event EventHandler<EntityIdEventArgs> OccurrenceAdded;

        public event EventHandler<RemoveOccurrenceEventArgs> OccurrenceRemoved;

        public ICadAssemblyOccurrence RootOccurrence { get; private set; }

        public ICadAssembly RootAssembly => RootOccurrence?.ReferencedAssembly;

        public IEnumerable<ICadOccurrence> AllOccurrencesExceptRoot => Entities.OfType<ICadOccurrence>().Where(o => o != RootOccurrence);

        internal IEnumerable<ICadEntity> Entities => entities.Values;

        public ICadProduct GetProduct() => this;

        public int AllocateNewId() => ++lastId;

        internal void Register(ICadEntity entity) => entities.Add(entity.Id, entity);

        public ICadAssemblyOccurrence CreateRootOccurrence(string assemblyName)
        {
            RootOccurrence = new CadDocAssemblyOccurrence(this, null, null, AddAssembly(assemblyName));
            RootOccurrenceCreated?.Invoke(this, EventArgs.Empty);
            return RootOccurrence;
        }

        public CadAssembly AddAssembly(string name) => new CadAssembly(this, name);

        public CadPart AddPart(string name, int faceCount, int polygonCount, BoundingBox bbox) => new CadPart(this, name, faceCount, polygonCount, bbox);

        public ICadDocDocument AddDrawingDocument(string name) => new CadDocDocument(this, name);

        public ICadDocDocumentPage AddDrawingDocumentPage(string name) => new CadDocDocumentPage(this, name);

        public ICadEntity AddWorkspace(string name) => new CadEntity(this, EntityType.kWorkspace, name);

        /// <summary>Adds an instance of the component to the parent's assembly, with an occurrence under every occurrence of that assembly; returns the one under the parent.</summary>
        public ICadComponentOccurrence AddInstance(ICadAssemblyOccurrence parent, ICadDagComponent component, string name)
        {
            var instance = new CadInstance(this, name, (CadAssembly)parent.ReferencedAssembly, component);
            foreach (var assemblyOccurrence in parent.ReferencedAssembly.Occurrences.ToList())
            {
                AddOccurrences(assemblyOccurrence, instance);
            }

            return instance.InstanceOccurrences.First(o => o.Parent == parent);
        }

        private void AddOccurrences(ICadComponentOccurrence parent, ICadInstance instance)
        {
            CadDocComponentOccurrence occurrence;
            if (instance.ReferencedEntity is CadAssembly assembly)
            {
                occurrence = new CadDocAssemblyOccurrence(this, parent, instance, assembly);
            }
            else
            {
                occurrence = new CadDocPartOccurrence(this, parent, instance, (CadPart)instance.ReferencedEntity);
            }

            OccurrenceAdded?.Invoke(this, new EntityIdEventArgs(occurrence.Id));
            foreach (var child in (instance.ReferencedEntity as CadAssembly)?.Instances.ToList() ?? Enumerable.Empty<ICadInstance>())
            {
                AddOccurrences(occurrence, child);
            }
        }

        /// <summary>Adds a child object of the kind (GD&amp;T, supplemental geometry, view, body or overlay text box occurrence) under the occurrence.</summary>
        public ICadChildOccurrence AddChildOccurrence(ICadComponentOccurrence parent, EntityType kind, string name)
        {
            CadDocChildOccurrence occurrence;
            switch (kind)
            {
                case EntityType.kGdtOccurrence:
                    occurrence = new CadDocGdtOccurrence(this, parent, new CadGdt(this, name));
                    break;
                case EntityType.kSupplementalGeometryOccurrence:
                    occurrence = new CadDocSupplementalGeometryOccurrence(this, parent, new CadSupplementalGeometry(this, name));
                    break;
                case EntityType.kViewOccurrence:
                    occurrence = new CadDocViewOccurrence(this, parent, new CadView(this, name));
                    break;
                case EntityType.Body:
                    occurrence = new CadDocBodyOccurrence(this, parent, new CadEntity(this, EntityType.OBJECT_3D, name));
                    break;
                case EntityType.kOverlayTextBoxOccurrence:
                    occurrence = new CadDocOverlayTextBoxOccurrence(this, parent, new CadOverlayTextBox(this, name));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(kind));
            }

            OccurrenceAdded?.Invoke(this, new EntityIdEventArgs(occurrence.Id));
            return occurrence;
        }

        /// <summary>Removes the occurrence and everything under it, children first.</summary>
        public void RemoveOccurrence(ICadOccurrence occurrence)
        {
            foreach (var child in ((CadDocOccurrence)occurrence).Children.ToList())
            {
                RemoveOccurrence(child);
            }

            entities.Remove(occurrence.Id);
            OccurrenceRemoved?.Invoke(this, new RemoveOccurrenceEventArgs(occurrence.Id));
        }

        public ICadEntity EntityById(int id)
        {
            entities.TryGetValue(id, out var entity);
            return entity;
        }

        public ICadEntity FindEntityByFingerprint(ICoreFingerprint fingerprint) => Entities.FirstOrDefault(e => e.Fingerprint.Equals(fingerprint));

        public ICadAssembly FindAssemblyByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadAssembly;

        public ICadPart FindPartByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadPart;

        public ICadInstance FindInstanceByFingerprint(ICoreFingerprint fingerprint) => FindEntityByFingerprint(fingerprint) as ICadInstance;

        public ICadGdtOccurrence GetGdtOccurrenceById(int id) => EntityById(id) as ICadGdtOccurrence;

        public ICadSupplementalGeometryOccurrence GetSupplementalGeometryOccurrenceById(int id) => EntityById(id) as ICadSupplementalGeometryOccurrence;

        public ICadViewOccurrence GetViewOccurrenceById(int id) => EntityById(id) as ICadViewOccurrence;

        public ICadOverlayTextBoxOccurrence GetOverlayTextBoxOccurrenceById(int id) => EntityById(id) as ICadOverlayTextBoxOccurrence;

        public ICadDocDocument GetDocument(int id) => EntityById(id) as ICadDocDocument;

        public ICadDocDocumentPage GetDocumentPage(int id) => EntityById(id) as ICadDocDocumentPage;
    }

    public class CadEntity : ICadNamedEntity
    {
        public CadEntity(CadDocument document, EntityType typeOfEntity, string name)
        {
            Document = document;
            TypeOfEntity = typeOfEntity;
            Name = name;
            PublishedName = name;
            Id = document.AllocateNewId();
            Fingerprint = new CoreFingerprint(Guid.NewGuid());
            document.Register(this);
        }

        public int Id { get; }

        public ICoreFingerprint Fingerprint { get; }

        public EntityType TypeOfEntity { get; }

        public string Name { get; }

        public string PublishedName { get; set; }

        protected CadDocument Document { get; }
    }

    public class CadDocDocument : CadEntity, ICadDocDocument
    {
        public CadDocDocument(CadDocument document, string name) : base(document, EntityType.kDocument, name)
        {
        }
    }

    public class CadDocDocumentPage : CadEntity, ICadDocDocumentPage
    {
        public CadDocDocumentPage(CadDocument document, string name) : base(document, EntityType.kDocumentPage, name)
        {
        }
    }

    public class CadGdt : CadEntity, ICadGdtAnnotation
    {
        public CadGdt(CadDocument document, string name) : base(document, EntityType.kGdtType, name)
        {
        }
    }

    public class CadSupplementalGeometry : CadEntity, ICadSupplementalGeometry
    {
        public CadSupplementalGeometry(CadDocument document, string name) : base(document, EntityType.kSupplementalGeometryType, name)
        {
        }
    }

    public class CadView : CadEntity, INamedView
    {
        public CadView(CadDocument document, string name) : base(document, EntityType.kViewType, name)
        {
        }
    }

    public class CadOverlayTextBox : CadEntity, ICadOverlayTextBox
    {
        public CadOverlayTextBox(CadDocument document, string name) : base(document, EntityType.kOverlayTextBoxsType, name)
        {
        }
    }

    public class CadInstance : CadEntity, ICadInstance
    {
        public CadInstance(CadDocument document, string name, CadAssembly assembly, ICadDagComponent referencedEntity)
            : base(document, EntityType.kInstance, name)
        {
            Assembly = assembly;
            ReferencedEntity = referencedEntity;
        }

        public CadAssembly Assembly { get; }

        public ICadDagComponent ReferencedEntity { get; }

        public IEnumerable<ICadComponentOccurrence> InstanceOccurrences => Document.Entities.OfType<ICadComponentOccurrence>().Where(o => o.Instance == this);
    }

    public abstract class CadDagComponent : CadEntity, ICadDagComponent
    {
        private int? postDeleteUseCount;

        protected CadDagComponent(CadDocument document, EntityType typeOfEntity, string name) : base(document, typeOfEntity, name)
        {
        }

        public IEnumerable<ICadComponentOccurrence> Occurrences => Document.Entities.OfType<ICadComponentOccurrence>().Where(o => o.DagComponent == this);

        public int PostDeleteUseCount => postDeleteUseCount ??= Occurrences.Count(o => !o.IsDeleted);

        public void InvalidatePostDeleteUseCount() => postDeleteUseCount = null;
    }

    public class CadAssembly : CadDagComponent, ICadAssembly
    {
        private bool collapseOnExport;
        private Action collapseOnExportChanged;

        public CadAssembly(CadDocument document, string name) : base(document, EntityType.kAssemblyType, name)
        {
        }

        public IEnumerable<ICadInstance> Instances => Document.Entities.OfType<CadInstance>().Where(i => i.Assembly == this);

        public bool CollapseOnExport
        {
            get => collapseOnExport;
            set
            {
                if (collapseOnExport != value)
                {
                    collapseOnExport = value;
                    collapseOnExportChanged?.Invoke();
                }
            }
        }

        public void SubscribeToCollapseOnExportChange(Action handler) => collapseOnExportChanged += handler;

        public void UnsubscribeFromCollapseOnExportChange(Action handler) => collapseOnExportChanged -= handler;
    }

    public class CadPart : CadDagComponent, ICadPart, ICadSharableMesh
    {
        public CadPart(CadDocument document, string name, int faceCount, int polygonCount, BoundingBox bbox)
            : base(document, EntityType.kPart, name)
        {
            CurrentFaceCount = faceCount;
            PolygonCount = polygonCount;
            BBox = bbox;
        }

        public int CurrentFaceCount { get; }

        public int PolygonCount { get; }

        public BoundingBox BBox { get; }

        public ICadSharableMesh GetSharableMesh() => this;

        public ICadFace FindFaceByPid(int pid) => pid >= 1 && pid <= CurrentFaceCount ? new CadFace(Id, pid) : null;
    }

    public sealed record CadFace(int OwnerPartId, int FacePid) : ICadFace;

    public abstract class CadDocOccurrence : CadEntity, ICadOccurrence
    {
        protected CadDocOccurrence(CadDocument document, EntityType typeOfEntity, string name, ICadComponentOccurrence parent)
            : base(document, typeOfEntity, name)
        {
            Parent = parent;
        }

        public ICadDocument OwnerCadDoc => Document;

        public ICadComponentOccurrence Parent { get; }

        public bool IsSelfDeleted { get; set; }

        public bool IsDeleted => IsSelfDeleted || (Parent?.IsDeleted ?? false);

        internal IEnumerable<ICadOccurrence> Children => Document.Entities.OfType<ICadOccurrence>().Where(o => o.Parent == this);
    }

    public abstract class CadDocComponentOccurrence : CadDocOccurrence, ICadComponentOccurrence
    {
        protected CadDocComponentOccurrence(CadDocument document, EntityType typeOfEntity, ICadComponentOccurrence parent, ICadInstance instance, ICadDagComponent component)
            : base(document, typeOfEntity, instance?.Name ?? component.Name, parent)
        {
            Instance = instance;
            DagComponent = component;
        }

        public ICadInstance Instance { get; }

        public ICadDagComponent DagComponent { get; }

        public IEnumerable<ICadChildOccurrence> ChildNodes => Children.OfType<ICadChildOccurrence>();
    }

    public class CadDocAssemblyOccurrence : CadDocComponentOccurrence, ICadAssemblyOccurrence
    {
        public CadDocAssemblyOccurrence(CadDocument document, ICadComponentOccurrence parent, ICadInstance instance, CadAssembly assembly)
            : base(document, EntityType.kAssemblyOccurrence, parent, instance, assembly)
        {
        }

        public ICadAssembly ReferencedAssembly => (ICadAssembly)DagComponent;

        public IEnumerable<ICadComponentOccurrence> Nodes => Children.OfType<ICadComponentOccurrence>();
    }

    public class CadDocPartOccurrence : CadDocComponentOccurrence, ICadPartOccurrence
    {
        public CadDocPartOccurrence(CadDocument document, ICadComponentOccurrence parent, ICadInstance instance, CadPart part)
            : base(document, EntityType.kPartOccurrence, parent, instance, part)
        {
        }

        public ICadPart ReferencedPart => (ICadPart)DagComponent;

        public Color? ViewOverrideColor { get; set; }

        public int CountUserDefinedPolygonsForPartInstance() => ((CadPart)DagComponent).PolygonCount;
    }

    public abstract class CadDocChildOccurrence : CadDocOccurrence, ICadChildOccurrence
    {
        protected CadDocChildOccurrence(CadDocument document, EntityType typeOfEntity, ICadComponentOccurrence parent, ICadNamedEntity childObject)
            : base(document, typeOfEntity, childObject.Name, parent)
        {
            ChildObject = childObject;
        }

        protected ICadNamedEntity ChildObject { get; }
    }

    public class CadDocGdtOccurrence : CadDocChildOccurrence, ICadGdtOccurrence
    {
        public CadDocGdtOccurrence(CadDocument document, ICadComponentOccurrence parent, CadGdt gdt)
            : base(document, EntityType.kGdtOccurrence, parent, gdt)
        {
        }

        public ICadGdtAnnotation Gdt => (ICadGdtAnnotation)ChildObject;

        public bool IsAnnotation3D { get; set; }

        public bool IsBalloon { get; set; }
    }

    public class CadDocSupplementalGeometryOccurrence : CadDocChildOccurrence, ICadSupplementalGeometryOccurrence
    {
        public CadDocSupplementalGeometryOccurrence(CadDocument document, ICadComponentOccurrence parent, CadSupplementalGeometry geometry)
            : base(document, EntityType.kSupplementalGeometryOccurrence, parent, geometry)
        {
        }

        public ICadSupplementalGeometry SupplementalGeometry => (ICadSupplementalGeometry)ChildObject;
    }

    public class CadDocViewOccurrence : CadDocChildOccurrence, ICadViewOccurrence
    {
        public CadDocViewOccurrence(CadDocument document, ICadComponentOccurrence parent, CadView view)
            : base(document, EntityType.kViewOccurrence, parent, view)
        {
        }

        public INamedView View => (INamedView)ChildObject;
    }

    public class CadDocBodyOccurrence : CadDocChildOccurrence, ICadBodyOccurrence
    {
        public CadDocBodyOccurrence(CadDocument document, ICadComponentOccurrence parent, CadEntity body)
            : base(document, EntityType.Body, parent, body)
        {
        }

        public ICadNamedEntity Body => ChildObject;
    }

    public class CadDocOverlayTextBoxOccurrence : CadDocChildOccurrence, ICadOverlayTextBoxOccurrence
    {
        public CadDocOverlayTextBoxOccurrence(CadDocument document, ICadComponentOccurrence parent, CadOverlayTextBox overlayTextBox)
            : base(document, EntityType.kOverlayTextBoxOccurrence, parent, overlayTextBox)
        {
        }

        public ICadOverlayTextBox OverlayTextBox => (ICadOverlayTextBox)ChildObject;
    }
}
