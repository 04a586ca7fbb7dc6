/*
 * Wraps a basic selection of id-based items and resolves those ids against a CAD product and a
 * script recipe, returning typed entities, flags and counts. Construction first prunes items whose
 * ids no longer resolve; later reads do not repeat that check. Each typed getter goes through
 * GetFilterEnumerable: it picks items by a type mask, looks each one up with GetEntity, passes the
 * result through an EntityConverter, and drops nulls and duplicates. The write methods replace the
 * underlying selection's contents. Most members return a default when the wrapped selection is
 * null, though not all of them do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
    public class RichSelection : IRichSelection
    {
        #region Implementation

        /// <summary>
        /// The wrapped selection store that all reads and writes go through; it may be null.
        /// </summary>
        private readonly IBasicSelection selection;
        /// <summary>
        /// Resolves item ids to entities; when it is null, the cleanup marks every item for
        /// removal.
        /// </summary>
        private readonly ICadProduct product;
        /// <summary>
        /// Used only to check that command-argument items and the selected query id refer to query
        /// arguments.
        /// </summary>
        private readonly ICadScriptDocument recipe;

        public RichSelection(IBasicSelection selection, ICadProduct product, ICadScriptDocument recipe)
        {
            this.selection = selection;
            this.product = product;
            this.recipe = recipe;
            // Pruning runs once, before any getter can be called, so stale ids never reach the
            // converters through this instance.
            CleanInvalidItems();
        }

        private void CleanInvalidItems()
        {
            // With a null selection the null-conditional call is skipped entirely, so
            // GetIdsToClean is never evaluated with a null sequence.
            this.selection?.Cleanup(GetIdsToClean(this.selection, this.product, this.recipe));
        }

        /// <summary>
        /// This method is static to make it easier to test the functionality.
        /// </summary>
        public static IEnumerable<int> GetIdsToClean(IEnumerable<ISelectedItem> selection, ICadProduct product, ICadScriptDocument recipe)
        {
            // Serves as a set of ids, so only the keys matter; each value is always false.
            Dictionary<int, bool> idsToClean = new Dictionary<int, bool>();
            foreach (var item in selection)
            {
                // This check comes before the type switch, so with no product even measurement and
                // skipped types are marked.
                if (product == null) { AddIdToClean(item, idsToClean); continue; }

                // Occurrence kinds that need their own lookup are checked here, and any other type
                // falls back to EntityById. The continue and break branches behave the same
                // because nothing follows the switch.
                switch (item.TypeOfEntity)
                {
                    case EntityType.kSupplementalGeometryOccurrence:
                        if (product.GetSupplementalGeometryOccurrenceById(item.EntityId) == null) { AddIdToClean(item, idsToClean); continue; }
                        break;
                    case EntityType.kGdtOccurrence:
                        if (product.GetGdtOccurrenceById(item.EntityId) == null) { AddIdToClean(item, idsToClean); continue; }
                        break;
                    case EntityType.kViewOccurrence:
                        if (product.GetViewOccurrenceById(item.EntityId) == null) { AddIdToClean(item, idsToClean); continue; }
                        break;
                    // These types are never marked for removal, whether or not they resolve.
                    case EntityType.kAllOccurrencesToSkip:
                    case EntityType.ERROR:
                    case EntityType.kMeasurementOccurrence:
                        continue;
                    case EntityType.kCommandArgs:
                        // A command-argument item survives only if the recipe returns a query
                        // argument for its id. A null recipe yields null, which fails the type
                        // test, so the item is marked.
                        if (recipe?.GetCommandArgByActionId(item.EntityId) is IQueryCmdArgs) continue;
                        AddIdToClean(item, idsToClean);
                        break;
                    default:
                        if (product.EntityById(item.EntityId) == null) { AddIdToClean(item, idsToClean); continue; }
                        break;
                }
            }

            // Only ids are returned, so a single id marked by one item stands for every item that
            // shares that EntityId.
            return idsToClean.Keys;
        }

        public static void SelectOccurrences(IEnumerable<ICadOccurrence> occurrences, IBasicSelection selection)
        {
            // Child occurrences also carry their parent's id, matching
            // MakeSelectedItemFromOccurrence.
            var newSelection = occurrences.Select(occurrence => occurrence is ICadChildOccurrence
                ? (ISelectedItem)new SelectedChildOccurrenceItem(occurrence.TypeOfEntity, occurrence.Parent.Id, occurrence.Id)
                : new SelectedItem(occurrence.TypeOfEntity, occurrence.Id)).ToList();
            selection.MakeCurrentSelectionAndEliminateDuplicates(newSelection);
        }

        private static void AddIdToClean(ISelectedItem item, IDictionary<int, bool> idsToClean)
        {
            // Without this guard, Dictionary.Add would throw on the second item with the same
            // EntityId.
            if (!idsToClean.ContainsKey(item.EntityId))
            {
                idsToClean.Add(item.EntityId, false);
            }
        }

        /// <summary>
        /// Returns a snapshot, so later changes to the selection do not show up in the returned
        /// list.
        /// </summary>
        public List<ISelectedItem> GetCurrentSelection() => new List<ISelectedItem>(this.selection);

        /// <summary>
        /// The filter mask chooses which items are read, and conversionType tells the converter
        /// what kind of entity to produce from each looked-up entity.
        /// </summary>
        private IEnumerable<T> GetFilterEnumerable<T>(EntityType filter, EntityType conversionType)
        {
            if (this.selection == null)
            {
                // An empty result for a missing selection keeps every typed getter and flag built
                // on this method free of null checks.
                return new T[0];
            }
            return ConvertSelectedItemsToEntities<T>(this.selection.GetFilteredItems(filter), conversionType, this.product);
        }

        public static IEnumerable<T> ConvertSelectedItemsToEntities<T>(IEnumerable<ISelectedItem> selectedItems, EntityType conversionType,
            ICadProduct product)
        {
            var ec = new EntityConverter(conversionType);
            // If the conversion mask overlaps any component type, GetEntity resolves face items
            // through their parent occurrence rather than the face id.
            var isComponentConversion = (conversionType & EntityType.kAllComponentType) != 0;
            // When instances are requested and a root exists, the item whose id equals the root id
            // is kept even if conversion yields null. For example, with root id 5, item 5
            // converting to null is kept, so the result holds a null. Otherwise -2 is used, and
            // only an item with id -2 would match.
            var allowedIdForNullInstance = (conversionType == EntityType.kInstance) && (product?.RootOccurrence != null) ? product.RootOccurrence.Id : -2;
            // Distinct collapses items that resolve to the same entity. For example, two faces on
            // one part, under a component conversion, both resolve to that part and yield it once.
            // It also collapses repeated nulls into one.
            return selectedItems.Select(i => new
            {
                i = i,
                e = ec.ConvertEntity(GetEntity(i, isComponentConversion, product))
            }).Where(c => c.e != null || c.i.EntityId == allowedIdForNullInstance).Select(c => c.e).Distinct().Cast<T>();
        }

        /// <summary>
        /// Product is dereferenced without a null check, so callers need a non-null product
        /// whenever items are present.
        /// </summary>
        private static ICadEntity GetEntity(ISelectedItem item, bool isComponentConversion, ICadProduct product)
        {
            switch (item.TypeOfEntity)
            {
                case EntityType.kGdtOccurrence:
                    return product.GetGdtOccurrenceById(item.EntityId);
                case EntityType.kOverlayTextBoxOccurrence:
                    return product.GetOverlayTextBoxOccurrenceById(item.EntityId);
                case EntityType.kSupplementalGeometryOccurrence:
                    return product.GetSupplementalGeometryOccurrenceById(item.EntityId);
                case EntityType.kViewOccurrence:
                    return product.GetViewOccurrenceById(item.EntityId);
                case EntityType.kFaceOccurrence:
                    // A component conversion needs the owning occurrence rather than the face, so
                    // the parent occurrence id is looked up instead of the face's own id.
                    return isComponentConversion ? product.EntityById(item.ParentOccurrenceId) : product.EntityById(item.EntityId);
                default:
                    return product.EntityById(item.EntityId);
            }
        }

        public IEnumerable<ICadInstance> GetInstances()
        {
            // Only assembly and part occurrence items are read, and each is converted to the
            // instance it represents.
            return GetFilterEnumerable<ICadInstance>(EntityType.kAssemblyOccurrence | EntityType.kPartOccurrence, EntityType.kInstance);
        }

        public void MakeCurrentSelection(IEnumerable<ICadOccurrence> newSelection)
        {
            // Unlike SelectOccurrences, duplicates are passed through unchanged to the underlying
            // selection.
            this.selection.MakeCurrentSelection(
                newSelection.Select(MakeSelectedItemFromOccurrence).ToArray());
        }

        public void MakeCurrentSelection(ISelectedItem[] newSelection)
        {
            this.selection.MakeCurrentSelection(newSelection);
        }

        public static ISelectedItem MakeSelectedItemFromOccurrence(ICadOccurrence occurrence)
        {
            return occurrence is ICadChildOccurrence
                ? (ISelectedItem)new SelectedChildOccurrenceItem(occurrence.TypeOfEntity, occurrence.Parent.Id, occurrence.Id)
                : new SelectedItem(occurrence.TypeOfEntity, occurrence.Id);
        }

        public IEnumerable<ICadOccurrence> GetOccurrences()
        {
            // The conversion mask is the same as the filter mask, so occurrences come back as
            // occurrences and are not converted to definitions.
            return GetFilterEnumerable<ICadOccurrence>(EntityType.kAssemblyOccurrence | EntityType.kPartOccurrence | EntityType.kGdtOccurrence
                 | EntityType.kViewOccurrence | EntityType.kSupplementalGeometryOccurrence | EntityType.kShapeRepresentationCompositionSol
                 | EntityType.kOverlayTextBoxOccurrence, EntityType.kAssemblyOccurrence | EntityType.kPartOccurrence | EntityType.kGdtOccurrence
                 | EntityType.kViewOccurrence | EntityType.kSupplementalGeometryOccurrence | EntityType.kShapeRepresentationCompositionSol
                 | EntityType.kOverlayTextBoxOccurrence);
        }

        public IEnumerable<ICadComponentOccurrence> GetComponentOccurrences()
        {
            // Only component occurrence items are read, but the wider occurrence conversion mask
            // is used.
            return GetFilterEnumerable<ICadComponentOccurrence>(EntityType.kAssemblyOccurrence | EntityType.kPartOccurrence, EntityType.kAssemblyOccurrence | EntityType.kPartOccurrence | EntityType.kGdtOccurrence
                    | EntityType.kViewOccurrence | EntityType.kSupplementalGeometryOccurrence | EntityType.kShapeRepresentationCompositionSol
                    | EntityType.kOverlayTextBoxOccurrence);
        }

        public IEnumerable<ICadGdtAnnotation> GetGdt()
        {
            return GetFilterEnumerable<ICadGdtAnnotation>(EntityType.kGdtOccurrence, EntityType.kGdtType);
        }

        public IEnumerable<ICadSupplementalGeometry> GetSupplementalGeometry()
        {
            return GetFilterEnumerable<ICadSupplementalGeometry>(EntityType.kSupplementalGeometryOccurrence, EntityType.kSupplementalGeometryType);
        }

        public IEnumerable<INamedView> GetViews()
        {
            return GetFilterEnumerable<INamedView>(EntityType.kViewOccurrence, EntityType.kViewType);
        }

        public IEnumerable<ICadOverlayTextBox> GetOverlayTextBoxes()
        {
            return GetFilterEnumerable<ICadOverlayTextBox>(EntityType.kOverlayTextBoxOccurrence, EntityType.kOverlayTextBoxsType);
        }

        public IEnumerable<ICadEntity> GetEntities(DynamicObjectTypeId objectTypeId)
        {
            // Maps each dynamic object type id to its matching getter. Any type id that is not
            // listed here throws NotImplementedException.
            if (objectTypeId == StandardDynamicObjectTypes.ComponentType.Id)
            {
                return GetComponents();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.InstanceType.Id)
            {
                return GetInstances();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.OccurrenceType.Id)
            {
                return GetOccurrences();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.ComponentOccurrenceType.Id)
            {
                return GetComponentOccurrences();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.GdtType.Id)
            {
                return GetGdt();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.ViewType.Id)
            {
                return GetViews();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.SupplementalGeometryType.Id)
            {
                return GetSupplementalGeometry();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.WorkspaceType.Id)
            {
                // Workspace items are converted as workspaces, since filter and conversion use the
                // same type.
                return GetFilterEnumerable<ICadEntity>(EntityType.kWorkspace, EntityType.kWorkspace);
            }
            else if (objectTypeId == StandardDynamicObjectTypes.DocumentType.Id)
            {
                return GetDocuments();
            }
            else if (objectTypeId == StandardDynamicObjectTypes.DocumentPageType.Id)
            {
                return GetDocumentPages();
            }
            else
            {
                throw new NotImplementedException($"{objectTypeId}" + "not supported!");
            }
        }

        public IEnumerable<ICadDocDocument> GetDocuments()
        {
            // The product is cast to ICadDocument, and a product of another type throws
            // InvalidCastException. Unlike the typed getters, these results are neither converted,
            // filtered for null nor deduplicated.
            var cadDoc = (ICadDocument)this.product;
            return this.selection.GetFilteredItems(EntityType.kDocument).Select(i => cadDoc.GetDocument(i.EntityId));
        }

        public IEnumerable<ICadDocDocumentPage> GetDocumentPages()
        {
            var cadDoc = (ICadDocument)this.product;
            return this.selection.GetFilteredItems(EntityType.kDocumentPage).Select(i => cadDoc.GetDocumentPage(i.EntityId));
        }

        public IEnumerable<ICadGdtOccurrence> GetGdtOccurrences()
        {
            return GetFilterEnumerable<ICadGdtOccurrence>(EntityType.kGdtOccurrence, EntityType.kGdtOccurrence);
        }

        public IEnumerable<ICadOverlayTextBoxOccurrence> GetOverlayTextBoxOccurrences()
        {
            return GetFilterEnumerable<ICadOverlayTextBoxOccurrence>(EntityType.kOverlayTextBoxOccurrence, EntityType.kOverlayTextBoxOccurrence);
        }

        public IEnumerable<ICadSupplementalGeometryOccurrence> GetSupplementalGeometryOccurrences()
        {
            return GetFilterEnumerable<ICadSupplementalGeometryOccurrence>(EntityType.kSupplementalGeometryOccurrence, EntityType.kSupplementalGeometryOccurrence);
        }

        public IEnumerable<ICadDagComponent> GetComponents()
        {
            return GetFilterEnumerable<ICadDagComponent>(
                EntityType.kAssemblyOccurrence | EntityType.kPartOccurrence, EntityType.kPart | EntityType.kAssemblyType);
        }

        public IEnumerable<ICadFace> GetFaces()
        {
            // Each face item is resolved through its parent occurrence to a part, and then through
            // the part's mesh by Pid. Items whose parent is not a part, or whose Pid is not found,
            // are dropped.
            return selection.GetFilteredItems(EntityType.kFaceOccurrence)
                .Select(currentItem => new
                {
                    currentItem,
                    part = product.EntityById(currentItem.ParentOccurrenceId) as ICadPart
                })
                .Select(c => new { c, face = c.part == null ? null : c.part.GetSharableMesh().FindFaceByPid(c.currentItem.Pid) })
                .Where(c => c.face != null)
                .Select(c => c.face);
        }

        public bool IsAnyComponentOccurrenceSelected => this.selection?.IsAnyComponentOccurrenceSelected ?? false;

        public bool ContainsAnyViewColor
        {
            get
            {
                if (this.selection == null) return false;
                // Only part occurrences that resolve to CadDocPartOccurrence are checked, and a
                // single one with an override color makes the property true.
                return this.selection.GetFilteredItems(EntityType.kPartOccurrence)
                    .Select(i => this.product.EntityById(i.EntityId) as CadDocPartOccurrence)
                    .Any(i => i != null && i.ViewOverrideColor != null);
            }
        }

        /// <summary>
        /// Requires both product and selection, and compares only assembly occurrence items against
        /// the root occurrence's id.
        /// </summary>
        public bool IsRootOccurrenceSelected => this.product != null && this.selection != null && this.selection.GetFilteredItems(EntityType.kAssemblyOccurrence)
                .Any(item => item.EntityId == this.product.RootOccurrence.Id);

        public bool IsAnyAssemblyOccurrenceSelected => selection?.IsAnyAssemblyOccurrenceSelected ?? false;

        public bool IsAnyGdtOccurrenceSelected => selection?.IsAnyGdtOccurrenceSelected ?? false;

        public bool IsAnyOverlayTextBoxOccurrenceSelected => selection?.IsAnyOverlayTextBoxOccurrenceSelected ?? false;

        public bool IsAnyQuerySelected => this.selection?.IsAnyQuerySelected ?? false;

        public IQueryCmdArgs SelectedRecipeQuery
        {
            get
            {
                if (this.selection == null) return null;
                // A selected id that is not a query, or whose query is not in the zone-planning
                // category, gives null, so callers get either a zone-planning query or nothing.
                IQueryCmdArgs q = this.recipe?.GetCommandArgByActionId(this.selection.SelectedQueryId) as IQueryCmdArgs;
                if (q == null || q.Category != QueryCategory.kZonePlanning) return null;
                return q;
            }
        }

        public bool IsAnyAnnotation3DOccurrenceSelected
        {
            get
            {
                if (selection == null) return false;
                // Unlike the neighbouring flags, this one resolves GDT items through the product,
                // so it becomes false if none of them resolve.
                return GetGdtOccurrences().Any(gdtOccurrence => gdtOccurrence.IsAnnotation3D);
            }
        }

        public bool IsAnySupplementalGeometryOccurrenceSelected => selection?.IsAnySupplementalGeometryOccurrenceSelected ?? false;
        public bool IsAnyDocumentSelected => selection?.IsAnyDocumentSelected ?? false;
        public bool IsAnyDocumentPageSelected => selection?.IsAnyDocumentPageSelected ?? false;
        public bool IsAnyViewOccurrenceSelected => selection?.IsAnyViewOccurrenceSelected ?? false;
        public bool IsWorkspaceSelected => selection?.IsWorkspaceSelected ?? false;
        public int ComponentOccurrenceCount => selection?.ComponentOccurrenceCount ?? 0;
        public int GdtOccurrenceCount => selection?.GdtOccurrenceCount ?? 0;
        public int Count => this.selection.Count;

        public void RemoveItemsWithEntityType(EntityType entityType)
        {
            this.selection.RemoveItemsWithEntityType(entityType);
        }

        public IEnumerable<int> GetEntityIds(EntityType entityType)
        {
            return this.selection.GetFilteredItems(entityType).Select(item => item.EntityId);
        }

       public void InvertOccurrenceSelection()
        {
            // Keying by EntityId requires the selected occurrence items to have distinct ids;
            // otherwise ToDictionary throws.
            var existingSelection = this.selection.GetFilteredItems(EntityType.kAssemblyOccurrence | EntityType.kPartOccurrence | EntityType.kGdtOccurrence
                    | EntityType.kViewOccurrence | EntityType.kSupplementalGeometryOccurrence | EntityType.kShapeRepresentationCompositionSol
                    | EntityType.kOverlayTextBoxOccurrence)
                .ToDictionary(item => item.EntityId);
            // Selects every non-root occurrence that is not currently selected, skipping
            // shape-representation composition types. For example, with occurrences 1, 2 and 3 and
            // only 1 selected, the new selection is 2 and 3. Component occurrences become plain
            // items, and others become child items carrying their parent id.
            var invertedSelection = this.product.AllOccurrencesExceptRoot
                .Select(occ => new
                {
                    occ,
                    id = occ.Id
                })
                .Where(c => !existingSelection.ContainsKey(c.id) && (c.occ.TypeOfEntity != EntityType.kShapeRepresentationCompositionSol))
                .Select(c => c.occ is ICadComponentOccurrence
                    ? (ISelectedItem)new SelectedItem(c.occ.TypeOfEntity, c.id)
                    : new SelectedChildOccurrenceItem(c.occ.TypeOfEntity, c.occ.Parent.Id, c.occ.Id));
            // The lazy query is evaluated here, before the selection is replaced, and it reads the
            // dictionary already built from the old selection.
            this.selection.MakeCurrentSelection(invertedSelection.ToArray());
        }

        public IEnumerable<ICadGdtOccurrence> GetSelectedNonBalloonGdtOccurrences()
        {
            // Builds on GetGdtOccurrences, so unresolved or duplicate GDT items are already
            // removed before balloons are filtered out.
            return this.GetGdtOccurrences().Where(o => !o.IsBalloon);
        }

        #endregion Implementation
    }
}
