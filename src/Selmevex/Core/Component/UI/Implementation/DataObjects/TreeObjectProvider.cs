/*
 * Mirrors the current CAD product's occurrence hierarchy as a flat, UI-synchronized list of tree
 * objects and hands that list to the tree control through a callback. When the CAD document
 * changes, the handlers on the old product are detached and every collection is replaced with an
 * empty one. The tree is then built recursively from the root occurrence as soon as that root
 * exists, and occurrence add and remove events keep it current afterwards. Three maps share the
 * same node objects: one by tree ID, one from parent ID to children, and one from each related CAD
 * entity ID to the nodes that show it. The add and remove paths update all three together.
 * Visibility queries, sticker updates and the cached maximum part size are all answered from this
 * state.
 */
namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Selmevex.Core.Component.UI.Interfaces.DataObjects;
    using Selmevex.Core.Framework.Documents;
    using Selmevex.Core.Framework.Factory;
    using Selmevex.Core.Framework.Utility;

    public class TreeObjectProvider : ITreeObjectProvider
    {
        /// <summary>
        /// Flat list of every node, virtual folders included. It is the object passed to
        /// setTreeDataSourceFunction, and ClearInfo replaces it with a new instance.
        /// </summary>
        private UiSyncList<ITreeObject> treeData;
        /// <summary>
        /// Passed to every new list and tree object so they can marshal changes to the UI thread.
        /// </summary>
        private readonly ISynchronizeInvoke uiSyncObject;

        /// <summary>
        /// Receives the built list once the tree is complete, and null when the provider clears.
        /// </summary>
        private readonly Action<BindingList<ITreeObject>> setTreeDataSourceFunction;
        // The data model
        private Dictionary<int, IList<ITreeObject>> entityIdNodeMap = new Dictionary<int, IList<ITreeObject>>();
        /// <summary>
        /// Keyed by a child's ParentID. A parent's list is created on its first child and removed
        /// once its last child is removed.
        /// </summary>
        private Dictionary<int, IList<ITreeObject>> parentIdToChildrenMap = new Dictionary<int, IList<ITreeObject>>();
        /// <summary>
        /// Keyed by tree object ID. Dictionary.Add throws if an ID is added twice.
        /// </summary>
        private Dictionary<int, ITreeObject> idNodeMap = new Dictionary<int, ITreeObject>();

        /// <summary>
        /// Product whose events are attached. This can differ from CadProduct, which re-reads the
        /// current document on every access.
        /// </summary>
        private ICadProduct subscribedCadProduct;
        private readonly IBasicSelection selection;
        /// <summary>
        /// Cached result of MaxPartSize. It is valid only while partMaxIsValid is true.
        /// </summary>
        private double partMax;
        private bool partMaxIsValid;
        private readonly ISelmevexTreeControlObsolete treeControl;
        /// <summary>
        /// True once the root has been built and the add and remove handlers are attached; it
        /// decides whether those handlers must be detached.
        /// </summary>
        private bool initializedTreeDataSource;

        /// <summary>
        /// Only hooks up events. No tree is built until the factory raises CadDocumentChanged.
        /// </summary>
        public TreeObjectProvider(ISelmevexTreeControlObsolete assemblyTree, IBasicSelection selection, ISynchronizeInvoke uiSyncObject, Action<BindingList<ITreeObject>> setTreeDataSourceFunction)
        {
            this.treeControl = assemblyTree;
            this.selection = selection;
            // Selection changes only invalidate the MaxPartSize cache.
            this.selection.SelectionChanged += this.selection_OnListModified;
            this.treeData = new UiSyncList<ITreeObject>(uiSyncObject);
            this.uiSyncObject = uiSyncObject;
            this.setTreeDataSourceFunction = setTreeDataSourceFunction;

            // This event is the only entry point for building the tree.
            CoreToolkitFactory.Instance.CadDocumentChanged += this.CadToolkitCadDocumentChanged;
        }

        /// <summary>
        /// Order matters: detach from the old product, clear every node and map, then attach to the
        /// new product, so no stale handler can add nodes into the fresh maps.
        /// </summary>
        private void CadToolkitCadDocumentChanged(object sender, EventArgs e)
        {
            if (this.subscribedCadProduct != null)
            {
                this.subscribedCadProduct.RootOccurrenceCreated -= this.CadProductRootOccurrenceCreated;

                // The add and remove handlers are attached only in InitTreeDataIfNeeded, so they
                // are detached only if that method ran.
                if (this.initializedTreeDataSource)
                {
                    this.subscribedCadProduct.OccurrenceAdded -= this.CadProductOccurrenceAdded;
                    this.subscribedCadProduct.OccurrenceRemoved -= this.CadProductOccurrenceRemoved;
                }
            }

            // Runs even when there is no new product, so closing a document leaves an empty,
            // detached tree.
            this.ClearInfo();

            if (this.CadProduct != null)
            {
                // Reset so the new product's root is built even if the previous product had been
                // initialized.
                this.initializedTreeDataSource = false;
                this.subscribedCadProduct = this.CadProduct;
                this.subscribedCadProduct.RootOccurrenceCreated += this.CadProductRootOccurrenceCreated;

                // The root may already exist. If it does not, RootOccurrenceCreated calls this
                // again later.
                this.InitTreeDataIfNeeded();
            }
        }

        /// <summary>
        /// Handler for a root occurrence that appears after the document switch.
        /// </summary>
        private void CadProductRootOccurrenceCreated(object sender, EventArgs e)
        {
            this.InitTreeDataIfNeeded();
        }

        /// <summary>
        /// The flag makes repeated calls harmless: the tree is built and the handlers are attached
        /// at most once per product.
        /// </summary>
        private void InitTreeDataIfNeeded()
        {
            if (!this.initializedTreeDataSource && this.CadProduct.RootOccurrence != null)
            {
                this.subscribedCadProduct.OccurrenceAdded += this.CadProductOccurrenceAdded;
                this.subscribedCadProduct.OccurrenceRemoved += this.CadProductOccurrenceRemoved;

                // isRoot makes the top node a RootAssemblyOccurrenceTreeObject; CreateTreeNodeEx
                // then builds every descendant.
                this.CreateTreeNodeEx(this.CadProduct.RootOccurrence, true);

                // The list reaches the control only after the whole tree has been built.
                this.setTreeDataSourceFunction?.Invoke(this.treeData);

                // Set last, so a failure during the build leaves the flag false.
                this.initializedTreeDataSource = true;
            }
        }

        /// <summary>
        /// The control is detached first by passing null, and every node then unsubscribes from its
        /// events. New collections are created instead of cleared, so the list previously handed to
        /// the control is left unchanged.
        /// </summary>
        private void ClearInfo()
        {
            this.setTreeDataSourceFunction?.Invoke(null);

            foreach (var treeObject in this.idNodeMap.Values)
            {
                treeObject.UnsubscribeFromEvents();
            }

            this.treeData = new UiSyncList<ITreeObject>(this.uiSyncObject);
            this.idNodeMap = new Dictionary<int, ITreeObject>();
            this.entityIdNodeMap = new Dictionary<int, IList<ITreeObject>>();
            this.parentIdToChildrenMap = new Dictionary<int, IList<ITreeObject>>();
        }

        /// <summary>
        /// Forces MaxPartSize to recompute on its next read.
        /// </summary>
        private void selection_OnListModified(object sender, EventArgs e)
        {
            this.partMaxIsValid = false;
        }

        /// <summary>
        /// Gets the tree object of Id.
        /// </summary>
        /// <param name="id">The Id.</param>
        /// <returns>Tree Object of given Id.</returns>
        public ITreeObject GetTreeObject(int id)
        {
            // Returns null for an unknown ID; callers check for null before use.
            this.idNodeMap.TryGetValue(id, out var treeObject);
            return treeObject;
        }

        /// <summary>
        /// Pauses rendering changes to tree.
        /// </summary>
        public void PauseTreeUpdates()
        {
            // Delegates to the tree control. ResumeTreeUpdates undoes it.
            this.treeControl.PauseUpdates();
        }

        /// <summary>
        /// Resumes rendering changes to tree.
        /// </summary>
        public void ResumeTreeUpdates()
        {
            this.treeControl.ResumeUpdates();
        }

        /// <summary>
        /// Gets tree object entity Ids based on parent Ids
        /// </summary>
        /// <param name="parentIds"></param>
        /// <returns></returns>
        public IEnumerable<int> GetChildTreeObjectEntityIds(IEnumerable<int> parentIds)
        {
            // The parent lookups run immediately, but the Select over each child list is deferred,
            // so the result reflects each list's contents at enumeration time. For example,
            // parents {5, 9}, where 5 has children with IDs 10 and 11 and 9 has none, yield 10,
            // 11. The values are the children's ID, not their EntityId.
            var ret = Enumerable.Empty<int>();

            foreach (var parentId in parentIds)
            {
                parentIdToChildrenMap.TryGetValue(parentId, out var treeObjects);

                if (treeObjects != null)
                {
                    ret = ret.Concat(treeObjects.Select(c => c.ID));
                }
            }

            return ret;
        }

        /// <summary>
        /// Recomputes every node's values and clears its stickers, then applies stickers for this
        /// batch only. All of it runs between BeginSort and EndSort. Any node can set
        /// autosizeColumns through the ref argument, and a single true value triggers one
        /// AutosizeColumns call.
        /// </summary>
        public void Update(IEnumerable<KeyValuePair<ICadEntity, ECadCommandType>> entitiesWithActions)
        {
            // The control may be null here, so every call to it is guarded.
            this.treeControl?.BeginSort();

            var autosizeColumns = false;
            foreach (var node in this.idNodeMap.Values)
            {
                node.CalculateValues(ref autosizeColumns);
                node.ClearAllStickers();
            }

            // Runs after the loop has cleared every sticker, so stale stickers from earlier
            // batches cannot survive.
            this.UpdateStickers(entitiesWithActions);

            if (this.treeControl != null)
            {
                this.treeControl.EndSort();

                if (autosizeColumns)
                {
                    this.treeControl.AutosizeColumns();
                }
            }
        }

        /// <summary>
        /// Gets the maximum size out of all selected parts.
        /// </summary>
        /// <returns>All parts max size.</returns>
        public double MaxPartSize
        {
            // The cached value is recomputed only after a selection change, or on the first read.
            // For example, selected parts with MaxSize 2.5 and 7 give 7. With no matching node the
            // result is 0.
            get
            {
                if (!this.partMaxIsValid)
                {
                    this.partMax = 0;
                    // While any query is selected, the root node's MaxSize is used instead of the
                    // selected parts.
                    if (this.selection.IsAnyQuerySelected)
                    {
                        this.partMax = this.CadProduct?.RootOccurrence == null ? 0 : this.GetTreeObject(this.CadProduct.RootOccurrence.Id).MaxSize;
                    }
                    else
                    {
                        // Only assembly and part occurrences count. Selected entities without a
                        // tree node are skipped.
                        var selectedParts = this.selection.GetFilteredItems(EntityType.AssemblyOccurrence | EntityType.PartOccurrence);
                        foreach (var selectedPart in selectedParts)
                        {
                            var seltreeObject = this.GetTreeObject(selectedPart.EntityId);

                            if (seltreeObject != null)
                            {
                                var partMaxSize = seltreeObject.MaxSize;

                                if (partMaxSize > this.partMax)
                                {
                                    this.partMax = partMaxSize;
                                }
                            }
                        }
                    }

                    this.partMaxIsValid = true;
                }

                return this.partMax;
            }
        }

        /// <summary>
        /// One entity can map to several nodes, for example a component shown by two occurrences,
        /// so each key holds a list.
        /// </summary>
        private void AddTreeObjectToEntityIdMap(int entityId, ITreeObject treeObject)
        {
            // add to entityId Map
            if (!this.entityIdNodeMap.ContainsKey(entityId))
            {
                this.entityIdNodeMap[entityId] = new List<ITreeObject>();
            }

            this.entityIdNodeMap[entityId].Add(treeObject);
        }

        /// <summary>
        /// Counts virtual folder nodes as well as occurrence nodes.
        /// </summary>
        public int NodeCount
        {
            get { return this.idNodeMap.Count; }
        }

        /// <summary>
        /// Evaluated on each access and null when there is no document.
        /// </summary>
        private ICadProduct CadProduct
        {
            get
            {
                return CoreToolkitFactory.Instance.GetCadDocument()?.GetProduct();
            }
        }

        /// <summary>
        /// Filters the flat list lazily, against its contents at enumeration time. Partial does not
        /// count as Visible.
        /// </summary>
        public IEnumerable<int> GetVisibleOccurrenceIds()
        {
            return this.treeData.Where(treeObject => treeObject.Visibility == EHideFlag.Visible).Select(treeObject => treeObject.ID);
        }

        public IEnumerable<int> GetPartialOccurrenceIds()
        {
            // Only nodes flagged Partial, usually parents whose children differ in visibility.
            return this.treeData.Where(treeObject => treeObject.Visibility == EHideFlag.Partial).Select(treeObject => treeObject.ID);
        }

        public IEnumerable<int> GetHiddenOccurrenceIds()
        {
            // Only nodes flagged Hidden.
            return this.treeData.Where(treeObject => treeObject.Visibility == EHideFlag.Hidden).Select(treeObject => treeObject.ID);
        }

        public IEnumerable<int> GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds()
        {
            // Part occurrences must be Visible or Partial. GD&T, supplemental geometry and view
            // nodes are included whatever their visibility.
            return this.treeData.Where(treeObject =>
                    (treeObject.Visibility != EHideFlag.Hidden &&
                    treeObject.CadEntityType == EntityType.PartOccurrence)
                    || treeObject.CadEntityType == EntityType.AssemblyGdtOccurrence
                    || treeObject.CadEntityType == EntityType.AssemblySuppleObject
                    || treeObject.CadEntityType == EntityType.AssemblyView
                ).Select(treeObject => treeObject.ID);
        }

        public IEnumerable<Tuple<ICadComponentOccurrence, EHideFlag>> GetPartOccurrenceVisibility()
        {
            // Pairs each part occurrence node's occurrence with its current visibility flag.
            return this.treeData.Where(treeObject => treeObject.CadEntityType == EntityType.PartOccurrence).Select(treeObject => new Tuple<ICadComponentOccurrence, EHideFlag>(treeObject.Occurrence, treeObject.Visibility));
        }

        public IEnumerable<ICadChildOccurrence> GetVisibleChildOccurrences()
        {
            // The entity type is read once per node through the anonymous type. Only GD&T and
            // supplemental geometry children that are fully Visible are returned.
            return this.treeData
                .Select(treeObject => new { treeObject, et = treeObject.CadEntityType })
                .Where(x => (x.et == EntityType.AssemblyGdtOccurrence || x.et == EntityType.AssemblySuppleObject) && x.treeObject.Visibility == EHideFlag.Visible)
                .Select(x => (ICadChildOccurrence)x.treeObject.DataObject);
        }

        private void CadProductOccurrenceRemoved(object sender, RemoveOccurrenceEventArgs e)
        {
            // Looks the event's entity id up in the ID map. Ids with no node are ignored.
            var treeObject = this.GetTreeObject(e.EntityId);

            if (treeObject != null)
            {
                this.RemoveTreeObject(treeObject);
            }
        }

        private void CadProductOccurrenceAdded(object sender, EntityIdEventArgs e)
        {
            // Resolves the entity through the current product and ignores anything that is not an
            // occurrence. Only this one node is built, not its descendants.
            var occurrence = this.CadProduct.EntityById(e.EntityId) as ICadOccurrence;

            if (occurrence != null)
            {
                this.BuildAssemblyTreeNode(occurrence);
            }
        }

        /// <summary>
        /// Registers a node in the list and in all three maps. The entity map gets up to four keys:
        /// occurrence instance, component, one child-kind entity and the node's own EntityId.
        /// </summary>
        private void AddTreeObject(ITreeObject treeObject)
        {
            this.treeData.Add(treeObject);

            this.idNodeMap.Add(treeObject.ID, treeObject);

            // The parent's child list is created lazily. A folder's parent therefore gains a child
            // entry before the folder's own children are added.
            this.parentIdToChildrenMap.TryGetValue(treeObject.ParentID, out var treeObjects);

            if (treeObjects == null)
            {
                treeObjects = new List<ITreeObject>();
                this.parentIdToChildrenMap.Add(treeObject.ParentID, treeObjects);
            }

            treeObjects.Add(treeObject);

            // When we are dealing with something that is Assembly or Part Occurrence, add the 
            // occurrence instance entity id
            var occurrenceInstance = treeObject.OccurrenceInstance;
            if (occurrenceInstance != null)
            {
                this.AddTreeObjectToEntityIdMap(occurrenceInstance.Id, treeObject);
            }

            // When we are dealing with something that is an Assembly, Part, or Child (GD&T or Supplemental Geometry) add
            // the Component entity id
            var component = treeObject.Component;
            if (component != null)
            {
                this.AddTreeObjectToEntityIdMap(component.Id, treeObject);
            }

            // When we are dealing with something that is a GD&T Child add the GD&T entity id.
            if (treeObject.DataObject is ICadGdtOccurrence gdtOccurrence)
            {
                // The type checks form an else-chain, so only the first match is mapped, in the
                // order GD&T, supplemental geometry, view, body. RemoveTreeObject unmaps in the
                // same order.
                this.AddTreeObjectToEntityIdMap(gdtOccurrence.Gdt.Id, treeObject);
            }
            else
            {
                if (treeObject.DataObject is ICadSupplementalGeometryOccurrence geometryOccurrence)
                {
                    this.AddTreeObjectToEntityIdMap(geometryOccurrence.SupplementalGeometry.Id, treeObject);
                }
                else
                {
                    if (treeObject.DataObject is ICadViewOccurrence viewOccurrence)
                    {
                        this.AddTreeObjectToEntityIdMap(viewOccurrence.View.Id, treeObject);
                    }
                    else
                    {
                        if (treeObject.DataObject is ICadBodyOccurrence bodyOccurrence)
                        {
                            this.AddTreeObjectToEntityIdMap(bodyOccurrence.Body.Id, treeObject);
                        }
                    }
                }
            }

            // Map the tree object's own entity id
            this.AddTreeObjectToEntityIdMap(treeObject.EntityId, treeObject);
        }

        /// <summary>
        /// Undoes AddTreeObject for one node. If that node was the last child of a virtual folder,
        /// the folder is removed afterwards. For example, removing the only GD&amp;T under folder F
        /// empties F's child list, drops that key, and then recurses into RemoveTreeObject(F).
        /// Childless parents that are not virtual folders stay in the tree.
        /// </summary>
        private void RemoveTreeObject(ITreeObject treeObject)
        {
            if (treeObject != null)
            {
                this.treeData.Remove(treeObject);

                this.idNodeMap.Remove(treeObject.ID);

                // Unsubscribe data source
                treeObject.UnsubscribeFromEvents();

                // Holds the parent to remove once this node has been fully unmapped.
                ITreeObject treeObjectToRemove = null;
                var parentEntityId = treeObject.ParentID;

                this.parentIdToChildrenMap.TryGetValue(parentEntityId, out var siblings);

                if (siblings != null)
                {
                    siblings.Remove(treeObject);

                    if (siblings.Count == 0)
                    {
                        this.parentIdToChildrenMap.Remove(parentEntityId);

                        treeObjectToRemove = this.GetTreeObject(parentEntityId);

                        // Uses "is", so every subclass of VirtualFolderTreeObject qualifies.
                        if (!(treeObjectToRemove is VirtualFolderTreeObject))
                        {
                            treeObjectToRemove = null;
                        }
                    }
                }

                // When we are dealing with something that is Assembly or Part Occurrence, remove the 
                // occurrence instance from Entity Id Map
                var occurrenceInstance = treeObject.OccurrenceInstance;
                if (occurrenceInstance != null)
                {
                    this.RemoveTreeObjectFromEntityIdMap(occurrenceInstance.Id, treeObject);
                }

                // When we are dealing with something that is an Assembly, Part, or Child (GD&T or Supplemental Geometry) remove
                // the Component from maps
                var component = treeObject.Component;
                if (component != null)
                {
                    this.RemoveTreeObjectFromEntityIdMap(component.Id, treeObject);
                }

                // Unmap the GD&T, supplemental geometry, view or body entity id of a child
                var childEntity = (ICadEntity)(treeObject.DataObject as ICadGdtOccurrence)?.Gdt
                    ?? (treeObject.DataObject as ICadSupplementalGeometryOccurrence)?.SupplementalGeometry
                    ?? (treeObject.DataObject as ICadViewOccurrence)?.View
                    ?? (treeObject.DataObject as ICadBodyOccurrence)?.Body;
                // The null-coalescing chain picks the first non-null entity in the same order as
                // AddTreeObject, so the entity id removed is the one that was added.
                if (childEntity != null)
                {
                    this.RemoveTreeObjectFromEntityIdMap(childEntity.Id, treeObject);
                }

                // Always unmap the tree object's own entity id
                this.RemoveTreeObjectFromEntityIdMap(treeObject.EntityId, treeObject);

                if (treeObjectToRemove != null)
                {
                    // Recursion runs after this node is fully unmapped. It cascades further up
                    // only when each further parent is also an emptied virtual folder.
                    this.RemoveTreeObject(treeObjectToRemove);
                }
            }
        }

        /// <summary>
        /// Maps each occurrence kind to its tree object class. Each child kind (GD&amp;T,
        /// supplemental geometry, view, body, overlay text box) is grouped under one virtual folder
        /// per parent. A folder is created the first time it is needed and added before the child,
        /// so the child's ParentID already exists. Any other kind throws ApplicationException, and
        /// nothing is added for it.
        /// </summary>
        private void BuildAssemblyTreeNode(ICadOccurrence occurrence, bool isRoot = false)
        {
            ITreeObject to;
            var ownerCadDoc = occurrence.OwnerCadDoc;

            if (occurrence is ICadPartOccurrence po)
            {
                to = new PartOccurrence(po, this.uiSyncObject);
            }
            else
            {
                if (occurrence is ICadAssemblyOccurrence ao)
                {
                    if (isRoot)
                    {
                        // The root node wraps the current product's RootOccurrence rather than the
                        // passed occurrence.
                        to = new RootAssemblyOccurrenceTreeObject(this.CadProduct.RootOccurrence, this.uiSyncObject);
                    }
                    else
                    {
                        to = new AssemblyOccurrence(ao, this.uiSyncObject);
                    }
                }
                else
                {
                    if (occurrence is ICadGdtOccurrence go)
                    {
                        var folder = this.GetVirtualFolderForChild(go, typeof(VirtualGdtFolderTreeObject));

                        if (folder == null)
                        {
                            // The folder gets a fresh ID from the owning document, and its parent
                            // node is looked up by the occurrence's parent entity id.
                            folder = new VirtualGdtFolderTreeObject(this.GetTreeObject(go.Parent.Id), ownerCadDoc.AllocateNewId(), this.uiSyncObject);
                            this.AddTreeObject(folder);
                        }

                        to = new GdtTreeObject(folder, go, this.uiSyncObject);
                    }
                    else
                    {
                        if (occurrence is ICadSupplementalGeometryOccurrence gmo)
                        {
                            var folder = this.GetVirtualFolderForChild(gmo, typeof(VirtualSupplementalGeometryFolderTreeObject));

                            if (folder == null)
                            {
                                folder = new VirtualSupplementalGeometryFolderTreeObject(this.GetTreeObject(gmo.Parent.Id), ownerCadDoc.AllocateNewId(), this.uiSyncObject);
                                this.AddTreeObject(folder);
                            }

                            to = new SupplementalGeometryTreeObject(folder, gmo, this.uiSyncObject);
                        }
                        else
                        {
                            if (occurrence is ICadViewOccurrence vo)
                            {
                                var folder = this.GetVirtualFolderForChild(vo, typeof(VirtualViewsFolderTreeObject));

                                if (folder == null)
                                {
                                    folder = new VirtualViewsFolderTreeObject(this.GetTreeObject(vo.Parent.Id), ownerCadDoc.AllocateNewId(), this.uiSyncObject);
                                    this.AddTreeObject(folder);
                                }

                                to = new ViewTreeObject(folder, vo, this.uiSyncObject);
                            }
                            else
                            {
                                if (occurrence is ICadBodyOccurrence bo)
                                {
                                    var folder = this.GetVirtualFolderForChild(bo, typeof(VirtualBodiesFolderTreeObject));

                                    if (folder == null)
                                    {
                                        folder = new VirtualBodiesFolderTreeObject(this.GetTreeObject(bo.Parent.Id), ownerCadDoc.AllocateNewId(), this.uiSyncObject);
                                        this.AddTreeObject(folder);
                                    }

                                    to = new BodyTreeObject(folder, bo, this.uiSyncObject);
                                }
                                else if (occurrence is ICadOverlayTextBoxOccurrence otbo)
                                {
                                    var folder = this.GetVirtualFolderForChild(otbo, typeof(VirtualOverlayTextBoxFolderTreeObject));

                                    if (folder == null)
                                    {
                                        folder = new VirtualOverlayTextBoxFolderTreeObject(this.GetTreeObject(otbo.Parent.Id), ownerCadDoc.AllocateNewId(), this.uiSyncObject);
                                        this.AddTreeObject(folder);
                                    }

                                    to = new OverlayTextBoxTreeObject(folder, otbo, this.uiSyncObject);
                                }
                                else
                                {
                                    throw new ApplicationException("Occurrence type unknown, cannot add to tree.");
                                }
                            }
                        }
                    }
                }
            }

            // Exactly one node is added here; any new folder was added earlier.
            this.AddTreeObject(to);
        }

        /// <summary>
        /// Searches only the children of the given parent for an exact runtime type match, so a
        /// subclass of the requested folder type is not found. Returns null when the parent has no
        /// children yet.
        /// </summary>
        private ITreeObject GetVirtualFolderForChild(ICadChildOccurrence childOccurrence, Type type)
        {
            this.parentIdToChildrenMap.TryGetValue(childOccurrence.Parent.Id, out var children);

            // If there are not already children
            if (children == null)
            {
                return null;
            }

            // If type was specified, find the first child that has that type.
            return children.FirstOrDefault(t => t.GetType() == type);
        }

        /// <summary>
        /// Builds the tree in pre-order: this node first, then nested occurrences recursively, then
        /// this occurrence's child objects. A parent node therefore exists before its children look
        /// it up or create folders under it. Child objects themselves are not recursed into.
        /// </summary>
        private void CreateTreeNodeEx(ICadComponentOccurrence occurrence, bool isRoot = false)
        {
            this.BuildAssemblyTreeNode(occurrence, isRoot);

            // Recurse through children in this component occurrence.
            if (occurrence is ICadAssemblyOccurrence asmOc)
            {
                foreach (var child in asmOc.Nodes)
                {
                    this.CreateTreeNodeEx(child);
                }
            }

            // Add the child objects: GD&Ts, Supplemental Geometry, Bodies, Views
            foreach (var c in occurrence.ChildNodes)
            {
                this.BuildAssemblyTreeNode(c);
            }
        }

        /// <summary>
        /// Sets each listed node's visibility without notification. For GD&amp;T and supplemental
        /// geometry children, the parent's visibility is derived from the children listed in this
        /// call only. The first such child sets the parent to its own value, and any later child
        /// with a different value makes the parent Partial. For example, child A Visible and then
        /// child B Hidden leaves the parent Partial.
        /// </summary>
        public void UpdateVisibility(Dictionary<int, EHideFlag> entityVisibilityMap)
        {
            // Tracks which parents have already received their first child value in this call.
            var treeObjectsWithChildrenThatHaveNonMatchingVisiblities = new Dictionary<int, ITreeObject>();
            foreach (var kvp in entityVisibilityMap)
            {
                var visibility = kvp.Value;

                var treeObject = this.GetTreeObject(kvp.Key);

                if (treeObject != null)
                {
                    var parentId = treeObject.ParentID;
                    // Uses the NoNotification setter for the child; the parent below is set
                    // through the notifying property.
                    treeObject.SetVisibilityNoNotification(visibility);

                    // Only update parent visibility when what we're hiding/showing is a child
                    if ((treeObject.CadEntityType & (EntityType.AssemblyGdtOccurrence | EntityType.AssemblySuppleObject)) != 0)
                    {
                        var parent = this.GetTreeObject(parentId);

                        // The first child sets the parent outright, which overwrites any earlier
                        // parent value.
                        if (!treeObjectsWithChildrenThatHaveNonMatchingVisiblities.ContainsKey(parentId))
                        {
                            treeObjectsWithChildrenThatHaveNonMatchingVisiblities.Add(parentId, parent);
                            parent.Visibility = visibility;
                        }
                        else if (parent.Visibility != EHideFlag.Partial && parent.Visibility != visibility)
                        {
                            parent.Visibility = EHideFlag.Partial;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the node from the entity's list and drops the key once the list is empty.
        /// </summary>
        private void RemoveTreeObjectFromEntityIdMap(int entityId, ITreeObject treeObject)
        {
            this.entityIdNodeMap.TryGetValue(entityId, out var nodeList);

            if (nodeList != null)
            {
                nodeList.Remove(treeObject);
                if (nodeList.Count == 0)
                {
                    this.entityIdNodeMap.Remove(entityId);
                }
            }
        }

        /// <summary>
        /// Collapses Sim, SimNeeded and SimInvalid into Dirty. DirtyAssembly is skipped for the
        /// root assembly or root occurrence, compared by reference. Every node mapped to the entity
        /// id gets the sticker, and entities with no node are ignored.
        /// </summary>
        private void UpdateStickers(IEnumerable<KeyValuePair<ICadEntity, ECadCommandType>> entitiesWithActions)
        {
            var product = this.CadProduct;
            var rootAssembly = product?.RootAssembly;
            var rootOccurrence = product?.RootOccurrence;

            foreach (var kvp in entitiesWithActions)
            {
                var entity = kvp.Key;
                var action = kvp.Value;

                // For convenience, treat simulation status as Dirty if sim needed/invalid.
                if (action == ECadCommandType.Sim || action == ECadCommandType.SimNeeded || action == ECadCommandType.SimInvalid)
                {
                    action = ECadCommandType.Dirty;
                }
                else if (action == ECadCommandType.DirtyAssembly && (entity == rootAssembly || entity == rootOccurrence))
                {
                    // Don't put a Root Assembly ('Supply Structure') Assembly Status since there is already a red exclamation, and dirty could merely imply that
                    // the contents of the assembly has changed, but the assembly originally existed.
                    continue;
                }

                // The entity map lets one component entity mark every node that shows it.
                this.entityIdNodeMap.TryGetValue(entity.Id, out var nodeList);

                if (nodeList != null)
                {
                    for (var i = 0; i < nodeList.Count; i++)
                    {
                        nodeList[i].SetHasActiveSticker(action, true);
                    }
                }
            }
        }

        /// <summary>
        /// Visits every node, folders included, in the list's insertion order.
        /// </summary>
        public void VisitAllNodes(Action<ITreeObject> visitorAction)
        {
            foreach (var item in this.treeData)
            {
                visitorAction(item);
            }
        }
    }
}
