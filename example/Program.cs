/*
 * Builds a small CAD model of a trolley and opens it, then prints the explorer tree rows that the
 * tree provider publishes, indenting each row by its depth. It then selects two occurrences and
 * prints the largest part size and the names of the selected components. The tree only exists
 * after the document is opened and the provider has been updated, and that order must be kept.
 * Rows are read from the list the provider hands to its callback, not from a return value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Implementation.DataObjects.Selection;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Factory;
using Selmevex.Core.Framework.Utility;
using Selmevex.Core.Framework.Utility.Math;

// The host's part: a small model in the stand-in document.
var document = new CadDocument();
var root = document.CreateRootOccurrence("Trolley");
var frame = document.AddAssembly("Frame");
var wheel = document.AddPart("Wheel", 24, 1800, new BoundingBox(new Vector3d(0, 0, 0), new Vector3d(0.2, 0.2, 0.05)));
var axle = document.AddPart("Axle", 6, 400, new BoundingBox(new Vector3d(0, 0, 0), new Vector3d(0.6, 0.03, 0.03)));
// The cast lets Frame-1 act as a parent, so the Wheel part is instanced twice: once as Wheel-2
// inside the frame and once as Wheel-1 directly under the root.
var frameOccurrence = (ICadAssemblyOccurrence)document.AddInstance(root, frame, "Frame-1");
document.AddInstance(frameOccurrence, wheel, "Wheel-2");
var wheelOccurrence = document.AddInstance(root, wheel, "Wheel-1");
var axleOccurrence = document.AddInstance(root, axle, "Axle-1");
// These calls attach child occurrences, one GD&T entry and one view, under Wheel-1 rather than
// adding new part instances.
document.AddChildOccurrence(wheelOccurrence, EntityType.kGdtOccurrence, "Runout 0.05");
document.AddChildOccurrence(wheelOccurrence, EntityType.kViewOccurrence, "Side view");

// The UI's part: the selection and the tree provider, then the document is opened.
var selection = new BasicSelection();
BindingList<ITreeObject> rows = null;
// The rows variable is assigned only inside this callback, so it stays null until the provider
// passes its list.
var provider = new TreeObjectProvider(null, selection, null, list => rows = list);
CoreToolkitFactory.Instance.OpenCadDocument(document);
// An empty array of entity and command pairs asks for an update that carries no pending changes.
provider.Update(new KeyValuePair<ICadEntity, ECadCommandType>[0]);

Console.WriteLine($"Explorer tree ({provider.NodeCount} rows):");
foreach (var row in rows)
{
    var depth = 0;
    // Depth counts ancestors by following ParentID until GetTreeObject returns null. For example,
    // a row whose parent itself has no parent gets depth 1 and is indented by two spaces.
    for (var parent = provider.GetTreeObject(row.ParentID); parent != null; parent = provider.GetTreeObject(parent.ParentID))
    {
        depth++;
    }

    Console.WriteLine($"{new string(' ', 2 * depth)}{row.DisplayName}  faces={row.FaceCount} polygons={row.PolygonCount} image={row.ImageIndex}");
}

var richSelection = new RichSelection(selection, document, new CadScriptDocument());
richSelection.MakeCurrentSelection(new ICadOccurrence[] { wheelOccurrence, axleOccurrence });
// The value is read from the provider after selecting through a RichSelection that wraps the same
// BasicSelection the provider was given. The invariant culture with three decimals prints a dot
// separator, for example 0.600.
Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "Selected Wheel-1 and Axle-1: MaxPartSize = {0:0.000}", provider.MaxPartSize));
Console.WriteLine("Components of the selection: " + string.Join(", ", richSelection.GetComponents().Select(c => c.Name)));
