/*
 * Checks the tree the provider derives from the Explorer model: node count and row order, virtual
 * folders for each kind of child, live sync with document edits, face and polygon totals, command
 * stickers, visibility roll-ups and the largest part size in the selection. The provider follows
 * whichever document was last opened through CoreToolkitFactory.Instance, which every Explorer
 * shares, so one test opens a second model and expects the first provider to show it. The test
 * assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Xunit;

namespace Selmevex.Core.Component.UI.Tests
{
    public class ExplorerTreeTests
    {
        /// <summary>
        /// An empty batch refreshes the tree without adding stickers.
        /// </summary>
        private static readonly KeyValuePair<ICadEntity, ECadCommandType>[] NoActions = new KeyValuePair<ICadEntity, ECadCommandType>[0];

        [Fact]
        public void ExplorerTreeBuild()
        {
            var explorer = new Explorer();

            // The 9 nodes are Root, Frame-1, Bolt-2, Bolt-1, Bolt-1's GD&T folder with Flatness,
            // its Views folder with Top, and Plate-1.
            Assert.Equal(9, explorer.Provider.NodeCount);
            Assert.Equal(9, explorer.Rows.Count);
            Assert.IsType<RootAssemblyOccurrenceTreeObject>(explorer.Row(explorer.Root));
            Assert.IsType<AssemblyOccurrence>(explorer.Row(explorer.Frame));
            Assert.IsType<PartOccurrence>(explorer.Row(explorer.Bolt2));
            // GD&T and view children are not placed directly under their part; each hangs under a
            // virtual folder of its kind, and that folder's parent is Bolt-1.
            var gdtFolder = explorer.Provider.GetTreeObject(explorer.Row(explorer.Gdt).ParentID);
            var viewsFolder = explorer.Provider.GetTreeObject(explorer.Row(explorer.View).ParentID);
            Assert.IsType<VirtualGdtFolderTreeObject>(gdtFolder);
            Assert.IsType<VirtualViewsFolderTreeObject>(viewsFolder);
            Assert.Equal(explorer.Bolt1.Id, gdtFolder.ParentID);
            // Only Root's direct children are returned, in the order they were added; Bolt-2 is
            // left out because it sits under Frame-1.
            Assert.Equal(
                new[] { explorer.Frame.Id, explorer.Bolt1.Id, explorer.Plate.Id },
                explorer.Provider.GetChildTreeObjectEntityIds(new[] { explorer.Root.Id }));
            var visited = new List<ITreeObject>();
            // VisitAllNodes walks the nodes in the same order as the Rows list.
            explorer.Provider.VisitAllNodes(visited.Add);
            Assert.Equal(explorer.Rows, visited);
        }

        [Fact]
        public void RootCreatedAfterOpeningBuildsTheTree()
        {
            var document = new CadDocument();
            BindingList<ITreeObject> rows = null;
            // No tree control and no root yet: opening the empty document gives the callback no
            // rows, so rows stays null.
            var provider = new TreeObjectProvider(null, new BasicSelection(), null, list => rows = list);
            CoreToolkitFactory.Instance.OpenCadDocument(document);
            Assert.Null(rows);

            var root = document.CreateRootOccurrence("Product");

            // Creating the root after opening makes the provider build a single row, and that row
            // is the root's tree object.
            Assert.Same(provider.GetTreeObject(root.Id), Assert.Single(rows));
        }

        [Fact]
        public void TreeSync()
        {
            var explorer = new Explorer();
            var document = explorer.Document;
            var changes = new List<ListChangedType>();
            explorer.Rows.ListChanged += (sender, e) => changes.Add(e.ListChangedType);

            // Adding Washer-1 raises one ItemAdded. Removing Flatness raises two ItemDeleted, one
            // for its row and one for the GD&T folder it leaves empty, so the count goes from 9 +
            // 1 - 2 to 8.
            var washer = document.AddInstance(explorer.Frame, document.AddPart("Washer", 2, 20, Explorer.Box(0.1, 0.1)), "Washer-1");
            document.RemoveOccurrence(explorer.Gdt);

            Assert.Equal(explorer.Frame.Id, explorer.Row(washer).ParentID);
            Assert.Null(explorer.Row(explorer.Gdt));
            Assert.DoesNotContain(explorer.Rows, row => row is VirtualGdtFolderTreeObject);
            // The Views folder stays because Top is still in it.
            Assert.Contains(explorer.Rows, row => row is VirtualViewsFolderTreeObject);
            Assert.Equal(8, explorer.Provider.NodeCount);
            Assert.Equal(new[] { ListChangedType.ItemAdded, ListChangedType.ItemDeleted, ListChangedType.ItemDeleted }, changes);

            // A second Explorer opens its own document through the shared factory, and the first
            // provider rebuilds for it: 9 nodes, holding the other model's Plate.
            var other = new Explorer();

            Assert.Equal(9, explorer.Provider.NodeCount);
            Assert.Same(other.Plate, explorer.Provider.GetTreeObject(other.Plate.Id).DataObject);
        }

        [Fact]
        public void EachChildKindGetsAFolderOfItsKind()
        {
            var explorer = new Explorer();

            var body = explorer.Document.AddChildOccurrence(explorer.Plate, EntityType.Body, "Solid");
            var geometry = explorer.Document.AddChildOccurrence(explorer.Plate, EntityType.kSupplementalGeometryOccurrence, "Axis");
            var overlay = explorer.Document.AddChildOccurrence(explorer.Plate, EntityType.kOverlayTextBoxOccurrence, "Note");

            var folders = new[] { body, geometry, overlay }.Select(child => explorer.Provider.GetTreeObject(explorer.Row(child).ParentID)).ToArray();
            // Each kind of child gets its own named folder under Plate-1, while the children keep
            // the names they were given.
            Assert.Equal(new[] { "Bodies", "Supplemental Geometry", "2D Overlay Annotations" }, folders.Select(folder => folder.DisplayName));
            Assert.All(folders, folder => Assert.Equal(explorer.Plate.Id, folder.ParentID));
            Assert.Equal(new[] { "Solid", "Axis", "Note" }, new[] { body, geometry, overlay }.Select(child => explorer.Row(child).DisplayName));
        }

        [Fact]
        public void TreeValuesAndStickers()
        {
            var explorer = new Explorer();
            var bolt1 = explorer.Row(explorer.Bolt1);
            var bolt2 = explorer.Row(explorer.Bolt2);

            // Suppression is set on Bolt-1's instance; the restructure is set on the Bolt
            // component that Bolt-1 and Bolt-2 share. RestructureProductInstanceComponents is an
            // alias of RestructureProduct in the enum, so the sticker is found under either name.
            explorer.Provider.Update(new[]
            {
                new KeyValuePair<ICadEntity, ECadCommandType>(explorer.Bolt1.Instance, ECadCommandType.SetAssemblyStateSuppression),
                new KeyValuePair<ICadEntity, ECadCommandType>(explorer.Bolt1.DagComponent, ECadCommandType.RestructureProductInstanceComponents),
            });

            // Bolt-1 and Bolt-2 give 10 faces and 100 polygons each, Plate gives 4 and 2000. Root
            // sums them to 10 + 10 + 4 = 24 and 100 + 100 + 2000 = 2200; Frame holds only Bolt-2,
            // so it shows 10.
            Assert.Equal(24, explorer.Row(explorer.Root).FaceCount);
            Assert.Equal(2200, explorer.Row(explorer.Root).PolygonCount);
            Assert.Equal(10, explorer.Row(explorer.Frame).FaceCount);
            Assert.True(bolt1.HasActiveSticker(ECadCommandType.SetAssemblyStateSuppression));
            Assert.True(bolt1.HasActiveSticker(ECadCommandType.RestructureProduct));
            // The instance sticker stays on Bolt-1; the component sticker reaches Bolt-2 through
            // the component they share.
            Assert.False(bolt2.HasActiveSticker(ECadCommandType.SetAssemblyStateSuppression));
            Assert.True(bolt2.HasActiveSticker(ECadCommandType.RestructureProduct));
            // An update that carries actions sorts the rows and then autosizes the columns.
            Assert.Equal(new[] { "BeginSort", "EndSort", "AutosizeColumns" }, explorer.Control.Calls);

            explorer.Control.Calls.Clear();
            // An empty update clears every sticker and still sorts, but does not autosize; Pause
            // and Resume go straight through to the control.
            explorer.Provider.Update(NoActions);
            explorer.Provider.PauseTreeUpdates();
            explorer.Provider.ResumeTreeUpdates();

            Assert.False(bolt1.HasSticker);
            Assert.Equal(new[] { "BeginSort", "EndSort", "PauseUpdates", "ResumeUpdates" }, explorer.Control.Calls);
        }

        [Fact]
        public void DeletedOccurrencesAreLeftOutOfTotalsAndUseCounts()
        {
            var explorer = new Explorer();
            var bolt1 = explorer.Row(explorer.Bolt1);
            // The Bolt component has two live instances, Bolt-1 and Bolt-2.
            Assert.Equal(2, bolt1.PostDeleteUseCount);

            ((CadDocOccurrence)explorer.Frame).IsSelfDeleted = true;
            explorer.Provider.Update(NoActions);

            Assert.Equal(14, explorer.Row(explorer.Root).FaceCount);
            Assert.Equal(2100, explorer.Row(explorer.Root).PolygonCount);
            Assert.Equal(0, explorer.Row(explorer.Frame).FaceCount);
            Assert.Equal(1, bolt1.PostDeleteUseCount);
            Assert.Equal(0, explorer.Row(explorer.Bolt2).PostDeleteUseCount);
            Assert.Equal(0, explorer.Row(explorer.Bolt2).FaceCount);
        }

        [Fact]
        public void RowNamesAndCollapseOnExportImage()
        {
            var explorer = new Explorer();
            ((CadEntity)explorer.Bolt1.Instance).PublishedName = "Front bolt";
            var frame = explorer.Row(explorer.Frame);

            Assert.Equal("Front bolt (Bolt)", explorer.Row(explorer.Bolt1).DisplayName);
            Assert.Equal("Bolt-1", explorer.Row(explorer.Bolt1).SystemName);
            // The root row is always shown as Root, whatever name the root occurrence was created
            // with ("Product" here).
            Assert.Equal("Root", explorer.Row(explorer.Root).DisplayName);
            Assert.Equal(3, frame.ImageIndex);

            ((CadAssembly)explorer.Frame.DagComponent).CollapseOnExport = true;

            Assert.Equal(6, frame.ImageIndex);
        }

        [Fact]
        public void Visibility()
        {
            var explorer = new Explorer();
            // A second GD&T child, so the folder holds one hidden and one visible item and rolls
            // up to Partial.
            var position = explorer.Document.AddChildOccurrence(explorer.Bolt1, EntityType.kGdtOccurrence, "Position");

            explorer.Provider.UpdateVisibility(new Dictionary<int, EHideFlag>
            {
                [explorer.Bolt2.Id] = EHideFlag.Hidden,
                [explorer.Plate.Id] = EHideFlag.Partial,
                [explorer.Gdt.Id] = EHideFlag.Hidden,
                [position.Id] = EHideFlag.Visible,
            });

            var gdtFolder = explorer.Provider.GetTreeObject(explorer.Row(explorer.Gdt).ParentID);
            Assert.Equal(EHideFlag.Partial, gdtFolder.Visibility);
            // Ids come in tree order, and the Partial list includes the GD&T folder's own id.
            Assert.Equal(new[] { explorer.Bolt2.Id, explorer.Gdt.Id }, explorer.Provider.GetHiddenOccurrenceIds());
            Assert.Equal(new[] { gdtFolder.ID, explorer.Plate.Id }, explorer.Provider.GetPartialOccurrenceIds());
            Assert.Contains(explorer.Root.Id, explorer.Provider.GetVisibleOccurrenceIds());
            Assert.Equal(7, explorer.Row(explorer.Bolt2).ImageIndex);
            Assert.Equal(8, explorer.Row(explorer.Plate).ImageIndex);
            Assert.Equal(11, gdtFolder.ImageIndex);
            // Part occurrences come in tree order with their own state. Bolt-1 stays Visible even
            // though its Flatness is hidden.
            Assert.Equal(
                new[] { Tuple.Create(explorer.Bolt2, EHideFlag.Hidden), Tuple.Create(explorer.Bolt1, EHideFlag.Visible), Tuple.Create(explorer.Plate, EHideFlag.Partial) },
                explorer.Provider.GetPartOccurrenceVisibility());
            // Only Position, the one child set Visible, is returned.
            Assert.Equal(new[] { position }, explorer.Provider.GetVisibleChildOccurrences());
            Assert.Equal(
                new[] { explorer.Bolt1.Id, explorer.Gdt.Id, explorer.View.Id, explorer.Plate.Id, position.Id },
                explorer.Provider.GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds());
        }

        [Fact]
        public void MaxPartSize()
        {
            var explorer = new Explorer();

            // The selected bolt's box gives 0.5 and the plate's gives 1.0, so the maximum is 1.0.
            // Selecting Frame-1 counts only its Bolt-2, which gives 0.5.
            explorer.Selection.MakeCurrentSelection(new[] { explorer.Item(explorer.Bolt1), explorer.Item(explorer.Plate) });
            Assert.Equal(1.0, explorer.Provider.MaxPartSize, 9);

            explorer.Selection.MakeCurrentSelection(explorer.Item(explorer.Frame));
            Assert.Equal(0.5, explorer.Provider.MaxPartSize, 9);

            explorer.Selection.Add(new SelectedItem(EntityType.QUERY, 500));
            // Once a query item with id 500 joins the selection, the expected value is 1.0, the
            // Plate's size, even though Plate-1 itself is not selected.
            Assert.Equal(1.0, explorer.Provider.MaxPartSize, 9);
        }
    }
}
