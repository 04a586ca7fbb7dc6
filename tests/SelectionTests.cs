/*
 * Exercises the selection model through its public behaviour. BasicSelection is a list of typed
 * item records that raises change events, GuidBasedSelection holds a single id, and RichSelection
 * resolves the records against a CAD document and a script recipe. Most tests build items, push
 * them through an add, replace or remove call, and then check counts, the recorded
 * SelectionChanged events and the type queries. The RichSelection tests take a populated document
 * from the Explorer helper and wrap that helper's BasicSelection, so items written to it are seen
 * by the rich view.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Xunit;
using Rich = Selmevex.Core.Component.UI.Implementation.DataObjects.Selection.RichSelection;

namespace Selmevex.Core.Component.UI.Tests
{
    public class SelectionTests
    {
        [Fact]
        public void BasicSelection()
        {
            var selection = new BasicSelection();
            var events = new List<SelectionChangedEventArgs<ISelectedItem>>();
            // Every SelectionChanged argument is recorded so the test can count events and inspect
            // the last one's change type and old items.
            selection.SelectionChanged += (sender, e) => events.Add(e);
            var part = new SelectedItem(EntityType.OCC_PART, 5);

            selection.Add(part);
            selection.Add(new SelectedChildOccurrenceItem(EntityType.kGdtOccurrence, 5, 9));
            // The checks below read the three face arguments as occurrence, part and face:
            // ContainsFaceItemOnOccurrence(5, 3) and ContainsFaceItemOnPart(2, 3) both match this
            // one item.
            selection.Add(new SelectedFaceItem(5, 2, 3));
            // Re-adding an item already present leaves Count at 3 and raises no event: four Add
            // calls give only three events.
            selection.Add(part);

            Assert.Equal(3, selection.Count);
            Assert.Equal(3, events.Count);
            Assert.Equal(new ISelectedItem[] { part }, events[0].NewItems);
            // An OCC_PART item counts as a component occurrence.
            Assert.True(selection.IsAnyComponentOccurrenceSelected);
            Assert.Equal(1, selection.GdtOccurrenceCount);
            Assert.True(selection.IsAnyFaceSelected);
            Assert.True(selection.ContainsFaceItemOnPart(2, 3));
            Assert.True(selection.ContainsFaceItemOnOccurrence(5, 3));
            Assert.True(selection.ContainsNonFaceItem(EntityType.OCC_PART, 5));

            // Removing by part and face drops the face item, and the single-argument query then
            // finds no face on part 2.
            selection.RemoveFaceItemOnPart(2, 3);
            Assert.False(selection.ContainsFaceItemOnPart(2));

            selection.Clear();
            Assert.Equal(0, selection.Count);
            // Clear raises one CLEAR event. Its old items are the two survivors, the part and the
            // GDT child item, because the face was already removed.
            Assert.Equal(SelectionChangeType.CLEAR, events.Last().ChangeType);
            Assert.Equal(2, events.Last().OldItems.Count());
        }

        [Fact]
        public void FacesOfOnePartOnTwoOccurrencesAreKeptApart()
        {
            var selection = new BasicSelection();
            var assembly = new SelectedItem(EntityType.ASSEMBLY, 1);
            selection.Add(assembly);
            selection.Add(new SelectedFaceItem(6, 2, 3));
            // The same part and face on occurrence 6 and on occurrence 5 stay as two separate
            // entries, giving a count of 3.
            selection.Add(new SelectedFaceItem(5, 2, 3));
            Assert.Equal(3, selection.Count);

            // Deselect matches by value, so a freshly built item equal to the stored one removes
            // it.
            selection.Deselect(new ISelectedItem[] { new SelectedFaceItem(5, 2, 3) });
            // With the newest item gone, LastItemAdded is expected to be the assembly, not the
            // remaining face on occurrence 6.
            Assert.Equal(assembly, selection.LastItemAdded);
            Assert.True(selection.ContainsFaceItemOnPart(2, 3));

            // Removing by part and face takes that face on every occurrence. The two remaining
            // items lose the occurrence 6 face, which leaves only the assembly.
            selection.RemoveFaceItemOnPart(2, 3);
            Assert.False(selection.ContainsFaceItemOnPart(2));
            Assert.Equal(1, selection.Count);
        }

        [Fact]
        public void InvalidItemsAreRefused()
        {
            var selection = new BasicSelection();

            // Null is refused with ArgumentNullException. The three kinds below can be built as
            // items, but Add refuses them with InvalidOperationException.
            Assert.Throws<ArgumentNullException>(() => selection.Add(null));
            Assert.Throws<InvalidOperationException>(() => selection.Add(new SelectedItem(EntityType.ALL_OCCURRENCES, 1)));
            Assert.Throws<InvalidOperationException>(() => selection.Add(new SelectedItem(EntityType.COMPONENT, 1)));
            Assert.Throws<InvalidOperationException>(() => selection.Add(new SelectedItem(EntityType.INVALID, 1)));
            // OCCURRENCE and FACE are refused earlier, by the SelectedItem constructor itself.
            Assert.Throws<InvalidOperationException>(() => new SelectedItem(EntityType.OCCURRENCE, 1));
            Assert.Throws<InvalidOperationException>(() => new SelectedItem(EntityType.FACE, 1));
            // Asking a plain assembly item for its parent occurrence throws.
            Assert.Throws<InvalidOperationException>(() => new SelectedItem(EntityType.ASSEMBLY, 1).ParentOccurrenceId);
            // None of the refused calls left an item behind.
            Assert.Equal(0, selection.Count);
        }

        [Fact]
        public void ReplacingAndRemovingItems()
        {
            var selection = new BasicSelection();
            var events = new List<SelectionChangedEventArgs<ISelectedItem>>();
            selection.SelectionChanged += (sender, e) => events.Add(e);
            var part = new SelectedItem(EntityType.OCC_PART, 5);
            var assembly = new SelectedItem(EntityType.OCC_ASSEMBLY, 6);
            var view = new SelectedChildOccurrenceItem(EntityType.igView, 5, 7);

            // The duplicate part is dropped, so three inputs give two items, and the first entry's
            // id is the part's 5.
            selection.MakeCurrentSelectionAndEliminateDuplicates(new ISelectedItem[] { part, part, assembly });
            Assert.Equal(2, selection.Count);
            Assert.Equal(5, selection.FirstItemEntityId);

            // Adding and removing in one call raises a single INSERT_AND_REMOVE event, which
            // brings the total to 2.
            selection.AddAndRemoveItemsInCurrentSelection(new ISelectedItem[] { view }, new ISelectedItem[] { part });
            Assert.Equal(SelectionChangeType.INSERT_AND_REMOVE, events.Last().ChangeType);
            Assert.Equal(new ISelectedItem[] { part }, events.Last().OldItems);
            Assert.Equal(2, events.Count);

            // The part is already gone, so deselecting it raises no event.
            selection.Deselect(new ISelectedItem[] { part });
            Assert.Equal(2, events.Count);

            // COMPONENT_OCCURRENCE covers the OCC_ASSEMBLY item, so filtering by it removes the
            // assembly occurrence.
            selection.RemoveItemsWithEntityType(EntityType.COMPONENT_OCCURRENCE);
            Assert.False(selection.IsAnyAssemblyOccurrenceSelected);

            // Cleanup removes the items whose ids are listed. Here 7 is the view child item's own
            // id, so the selection is emptied. The type removal and this cleanup together add one
            // event, for 3 in all.
            selection.Cleanup(new[] { 7 });
            Assert.Equal(0, selection.Count);
            Assert.Equal(3, events.Count);

            selection.MakeCurrentSelection(new ISelectedItem[] { assembly, part, part });
            // Cleanup by 5 drops the part entries, which leaves the assembly as the last item
            // added.
            selection.Cleanup(new[] { 5 });
            Assert.Equal(assembly, selection.LastItemAdded);
        }

        [Fact]
        public void TreeRowItemsAreFoundByTheSelectionTypeQueries()
        {
            var explorer = new Explorer();
            // Two further kinds of child occurrence are added under the helper's Plate occurrence.
            var geometry = explorer.Document.AddChildOccurrence(explorer.Plate, EntityType.kSupplementalGeometryOccurrence, "Axis");
            var overlay = explorer.Document.AddChildOccurrence(explorer.Plate, EntityType.kOverlayTextBoxOccurrence, "Note");

            // Explorer.Item builds the selection item for an occurrence, and each of the six items
            // feeds a different type query below.
            explorer.Selection.MakeCurrentSelection(new[]
            {
                explorer.Item(explorer.Frame), explorer.Item(explorer.Bolt1), explorer.Item(explorer.Gdt),
                explorer.Item(explorer.View), explorer.Item(geometry), explorer.Item(overlay),
            });

            Assert.True(explorer.Selection.IsAnyAssemblyOccurrenceSelected);
            // Of the six items, only Frame and Bolt1 count as component occurrences.
            Assert.Equal(2, explorer.Selection.ComponentOccurrenceCount);
            Assert.True(explorer.Selection.IsAnyGdtOccurrenceSelected);
            Assert.True(explorer.Selection.IsAnyViewOccurrenceSelected);
            Assert.True(explorer.Selection.IsAnySupplementalGeometryOccurrenceSelected);
            Assert.True(explorer.Selection.IsAnyOverlayTextBoxOccurrenceSelected);
        }

        [Fact]
        public void GuidBasedSelection()
        {
            var selection = new GuidBasedSelection();
            var events = new List<SelectionChangedEventArgs<Guid>>();
            selection.SelectionChanged += (sender, e) => events.Add(e);
            var id = Guid.NewGuid();

            // Assigning the same id twice raises a single event.
            selection.SelectedItem = id;
            selection.SelectedItem = id;

            Assert.Equal(1, selection.Count);
            var change = Assert.Single(events);
            Assert.Equal(new[] { id }, change.NewItems);
            // The old items of the first change hold Guid.Empty rather than being an empty list.
            Assert.Equal(new[] { Guid.Empty }, change.OldItems);

            // Assigning Guid.Empty leaves Count at 0.
            selection.SelectedItem = Guid.Empty;
            Assert.Equal(0, selection.Count);
        }

        [Fact]
        public void RichSelection()
        {
            var explorer = new Explorer();
            // Plate-2 is added and then removed, so its id no longer resolves in the document.
            var gone = explorer.Document.AddInstance(explorer.Root, explorer.Plate.DagComponent, "Plate-2");
            explorer.Document.RemoveOccurrence(gone);
            var recipe = new CadScriptDocument();
            // The recipe carries one query command with action id 500, and no command carries 501.
            recipe.AddCommand(new CadCommand("QueryCmd", ECadCommandType.SetComponentAllowedStates, new QueryCmdArgs(500, QueryCategory.kZonePlanning)));
            explorer.Selection.MakeCurrentSelection(new[]
            {
                explorer.Item(explorer.Bolt1), explorer.Item(explorer.Bolt2), explorer.Item(explorer.Gdt),
                new SelectedItem(EntityType.OCC_PART, gone.Id), new SelectedItem(EntityType.QUERY, 500), new SelectedItem(EntityType.QUERY, 501),
            });

            // The rich view reads the basic selection together with the document and the recipe.
            var rich = new RichSelection(explorer.Selection, explorer.Document, recipe);

            // Six items give 4 because the removed Plate-2 occurrence and query 501, which no
            // recipe command carries, are left out.
            Assert.Equal(4, rich.Count);
            Assert.Equal(500, rich.SelectedRecipeQuery.ActionId);
            Assert.Equal(new[] { explorer.Bolt1.Instance, explorer.Bolt2.Instance }, rich.GetInstances());
            Assert.Equal(new ICadOccurrence[] { explorer.Bolt1, explorer.Bolt2, explorer.Gdt }, rich.GetOccurrences());
            Assert.Equal(new ICadOccurrence[] { explorer.Bolt1, explorer.Bolt2 }, rich.GetComponentOccurrences());
            // Both bolts are expected to yield only Bolt1's component, so two instances give one
            // entry.
            Assert.Equal(new[] { explorer.Bolt1.DagComponent }, rich.GetComponents());
            // Asking by the component type id gives the same list as GetComponents.
            Assert.Equal(rich.GetComponents(), rich.GetEntities(StandardDynamicObjectTypes.ComponentType.Id));
            Assert.Equal(new[] { ((ICadGdtOccurrence)explorer.Gdt).Gdt }, rich.GetGdt());
            Assert.Equal(new[] { explorer.Gdt }, rich.GetGdtOccurrences());
            // Without a recipe, even the selected query 500 does not count as a selected query.
            Assert.False(new RichSelection(explorer.Selection, explorer.Document, null).IsAnyQuerySelected);
        }

        [Fact]
        public void RichSelectionConvertsEachKindOfItem()
        {
            var explorer = new Explorer();
            var document = explorer.Document;
            // Supplemental geometry and an overlay text box are added under Plate so that each
            // kind of child occurrence has an item.
            var geometry = (ICadSupplementalGeometryOccurrence)document.AddChildOccurrence(explorer.Plate, EntityType.kSupplementalGeometryOccurrence, "Axis");
            var overlay = (ICadOverlayTextBoxOccurrence)document.AddChildOccurrence(explorer.Plate, EntityType.kOverlayTextBoxOccurrence, "Note");
            var drawing = document.AddDrawingDocument("Drawing");
            var page = document.AddDrawingDocumentPage("Sheet 1");
            var workspace = document.AddWorkspace("Workspace");
            var plate = (ICadPart)explorer.Plate.DagComponent;
            // Face pid 99 sits next to face 2 on the same plate, yet GetFaces below returns only
            // face 2.
            explorer.Selection.MakeCurrentSelection(new[]
            {
                explorer.Item(explorer.View), explorer.Item(geometry), explorer.Item(overlay), new SelectedFaceItem(explorer.Plate.Id, plate.Id, 2),
                new SelectedFaceItem(explorer.Plate.Id, plate.Id, 99), new SelectedItem(EntityType.DRAWING_DOCUMENT, drawing.Id),
                new SelectedItem(EntityType.DRAWING_DOCUMENT_PAGE, page.Id), new SelectedItem(EntityType.WORKSPACE, workspace.Id),
            });

            var rich = new RichSelection(explorer.Selection, document, new CadScriptDocument());

            // A view occurrence item yields the view itself when asked for by the view type id.
            Assert.Equal(new[] { ((ICadViewOccurrence)explorer.View).View }, rich.GetEntities(StandardDynamicObjectTypes.ViewType.Id));
            Assert.Equal(new[] { geometry.SupplementalGeometry }, rich.GetSupplementalGeometry());
            Assert.Equal(new[] { geometry }, rich.GetSupplementalGeometryOccurrences());
            Assert.Equal(new[] { overlay.OverlayTextBox }, rich.GetOverlayTextBoxes());
            Assert.Equal(new[] { overlay }, rich.GetOverlayTextBoxOccurrences());
            Assert.Equal(2, Assert.Single(rich.GetFaces()).FacePid);
            Assert.Equal(new[] { drawing }, rich.GetEntities(StandardDynamicObjectTypes.DocumentType.Id));
            Assert.Equal(new[] { page }, rich.GetEntities(StandardDynamicObjectTypes.DocumentPageType.Id));
            Assert.Equal(new[] { workspace }, rich.GetEntities(StandardDynamicObjectTypes.WorkspaceType.Id));
            // A type id with no mapping throws NotImplementedException.
            Assert.Throws<NotImplementedException>(() => rich.GetEntities(new DynamicObjectTypeId("Unknown")));
        }

        [Fact]
        public void RichSelectionSelectsAndInvertsOccurrences()
        {
            var explorer = new Explorer();
            // The rich view is built before anything is selected and still sees later changes to
            // the basic selection it wraps.
            var rich = new RichSelection(explorer.Selection, explorer.Document, new CadScriptDocument());
            var gdt = (CadDocGdtOccurrence)explorer.Gdt;
            gdt.IsAnnotation3D = true;
            // The GDT occurrence is flagged as a 3D annotation and as a balloon, and Bolt1 gets a
            // view override colour, so the flag queries below have something to find.
            gdt.IsBalloon = true;
            ((CadDocPartOccurrence)explorer.Bolt1).ViewOverrideColor = Color.Red;

            // The static SelectOccurrences writes Bolt1 and the GDT occurrence into the basic
            // selection.
            Rich.SelectOccurrences(new ICadOccurrence[] { explorer.Bolt1, explorer.Gdt }, explorer.Selection);

            Assert.True(rich.ContainsAnyViewColor);
            Assert.True(rich.IsAnyAnnotation3DOccurrenceSelected);
            // The only selected GDT occurrence is a balloon, so the non-balloon list is empty.
            Assert.Empty(rich.GetSelectedNonBalloonGdtOccurrences());
            Assert.Null(rich.SelectedRecipeQuery);

            // Inverting leaves Frame, Bolt2, Plate and View selected, and the root stays
            // unselected.
            rich.InvertOccurrenceSelection();

            // The combined flags limit the ids to component and drawing view occurrences, returned
            // in this order.
            Assert.Equal(
                new[] { explorer.Frame.Id, explorer.Bolt2.Id, explorer.Plate.Id, explorer.View.Id },
                rich.GetEntityIds(EntityType.COMPONENT_OCCURRENCE | EntityType.DRAWING_VIEW_OCCURRENCE));
            Assert.False(rich.IsRootOccurrenceSelected);

            // The rich view's own MakeCurrentSelection takes occurrences, and selecting the root
            // sets IsRootOccurrenceSelected.
            rich.MakeCurrentSelection(new ICadOccurrence[] { explorer.Root });
            Assert.True(rich.IsRootOccurrenceSelected);
        }
    }
}
