/*
 * Builds one small CAD model and the tree provider that mirrors it, shared by the UI tests. The
 * provider is created first, with a callback that stores the row list it builds; the model is then
 * filled and opened through the shared toolkit factory. Row and Item look up an entity's tree row
 * by id and turn that row into a selection entry.
 */
using System.Collections.Generic;
using System.ComponentModel;

using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

namespace Selmevex.Core.Component.UI.Tests
{
    /// <summary>
    /// The host's and the UI's part: a model (Root holds Frame-1 [Bolt-2], Bolt-1 [GD&amp;T, view] and Plate-1),
    /// a selection and a tree provider, and the document opened through the toolkit factory.
    /// </summary>
    internal sealed class Explorer
    {
        public readonly CadDocument Document = new CadDocument();
        public readonly BasicSelection Selection = new BasicSelection();
        public readonly RecordingTreeControl Control = new RecordingTreeControl();
        public readonly TreeObjectProvider Provider;
        public readonly ICadAssemblyOccurrence Root;
        public readonly ICadAssemblyOccurrence Frame;
        public readonly ICadComponentOccurrence Bolt1;
        public readonly ICadComponentOccurrence Bolt2;
        public readonly ICadComponentOccurrence Plate;
        public readonly ICadChildOccurrence Gdt;
        public readonly ICadChildOccurrence View;
        public BindingList<ITreeObject> Rows;

        public Explorer()
        {
            // The callback is the only way Rows gets set, so Rows stays null until the provider
            // builds a tree for an opened document that has a root.
            Provider = new TreeObjectProvider(Control, Selection, null, rows => Rows = rows);
            Root = Document.CreateRootOccurrence("Product");
            // The tests read the two numbers as face and polygon counts per instance: Bolt gives
            // 10 and 100, Plate gives 4 and 2000. Bolt is added before the Frame, so Frame-1's
            // Bolt-2 comes ahead of the root-level Bolt-1 in tree order.
            var bolt = Document.AddPart("Bolt", 10, 100, Box(0.3, 0.4));
            var plate = Document.AddPart("Plate", 4, 2000, Box(0.6, 0.8));
            Frame = (ICadAssemblyOccurrence)Document.AddInstance(Root, Document.AddAssembly("Frame"), "Frame-1");
            Bolt2 = Document.AddInstance(Frame, bolt, "Bolt-2");
            Bolt1 = Document.AddInstance(Root, bolt, "Bolt-1");
            Plate = Document.AddInstance(Root, plate, "Plate-1");
            Gdt = Document.AddChildOccurrence(Bolt1, EntityType.kGdtOccurrence, "Flatness");
            View = Document.AddChildOccurrence(Bolt1, EntityType.kViewOccurrence, "Top");
            // Opening the document through the factory hands it to the provider; later edits to
            // Document show up in the tree as well.
            CoreToolkitFactory.Instance.OpenCadDocument(Document);
        }

        /// <summary>
        /// The box runs from the origin to (x, y, 0), so its diagonal is sqrt(x² + y²): 0.5 for the
        /// Bolt box and 1.0 for the Plate box.
        /// </summary>
        public static BoundingBox Box(double x, double y) => new BoundingBox(new Vector3d(0, 0, 0), new Vector3d(x, y, 0));

        public ITreeObject Row(ICadEntity entity) => Provider.GetTreeObject(entity.Id);

        public ISelectedItem Item(ICadEntity entity) => Row(entity).CreateSelectedItem();
    }

    /// <summary>
    /// Keeps the name of each call in the order it arrived, so tests can compare the exact sequence
    /// the provider sends to its control.
    /// </summary>
    internal sealed class RecordingTreeControl : ISelmevexTreeControlObsolete
    {
        public readonly List<string> Calls = new List<string>();

        public void PauseUpdates() => Calls.Add("PauseUpdates");

        public void ResumeUpdates() => Calls.Add("ResumeUpdates");

        public void BeginSort() => Calls.Add("BeginSort");

        public void EndSort() => Calls.Add("EndSort");

        public void AutosizeColumns() => Calls.Add("AutosizeColumns");
    }
}
