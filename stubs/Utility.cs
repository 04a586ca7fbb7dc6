// Stand-in for the CAD toolkit (Selmevex.Core.Framework), not the real one: selection types, entity kinds and name helpers.
using System;
using System.Collections.Generic;

namespace Selmevex.Core.Framework.Utility
{
    [Flags]
    public enum EntityType
    {
        INVALID = 0,
        ERROR = INVALID,
        kAssemblyOccurrence = 1 << 0,
        AssemblyOccurrence = kAssemblyOccurrence,
        OCC_ASSEMBLY = kAssemblyOccurrence,
        ASSEMBLY_OCCURRENCE = kAssemblyOccurrence,
        kPartOccurrence = 1 << 1,
        PartOccurrence = kPartOccurrence,
        OCC_PART = kPartOccurrence,
        COMPONENT_OCCURRENCE = kAssemblyOccurrence | kPartOccurrence,
        kGdtOccurrence = 1 << 2,
        AssemblyGdtOccurrence = kGdtOccurrence,
        DIMENSION_OCCURRENCE = kGdtOccurrence,
        kSupplementalGeometryOccurrence = 1 << 3,
        AssemblySuppleObject = kSupplementalGeometryOccurrence,
        SupplementalGeometry = kSupplementalGeometryOccurrence,
        SUPPLEMENTAL_GEOMETRY_OCCURRENCE = kSupplementalGeometryOccurrence,
        kViewOccurrence = 1 << 4,
        AssemblyView = kViewOccurrence,
        igView = kViewOccurrence,
        DRAWING_VIEW_OCCURRENCE = kViewOccurrence,
        kOverlayTextBoxOccurrence = 1 << 5,
        OVERLAY_TEXT_BOX = kOverlayTextBoxOccurrence,
        OVERLAY_TEXT_BOX_OCCURRENCE = kOverlayTextBoxOccurrence,
        kFaceOccurrence = 1 << 6,
        FACE = kFaceOccurrence,
        PART_FACE = kFaceOccurrence,
        kCommandArgs = 1 << 7,
        QUERY = kCommandArgs,
        kWorkspace = 1 << 8,
        WORKSPACE = kWorkspace,
        kDocument = 1 << 9,
        DRAWING_DOCUMENT = kDocument,
        kDocumentPage = 1 << 10,
        DRAWING_DOCUMENT_PAGE = kDocumentPage,
        kPart = 1 << 11,
        GENERIC_PART = kPart,
        kAssemblyType = 1 << 12,
        ASSEMBLY = kAssemblyType,
        kAllComponentType = kPart | kAssemblyType,
        COMPONENT = kAllComponentType,
        kAllOccurrencesToSkip = 1 << 13,
        ALL_OCCURRENCES = kAllOccurrencesToSkip,
        Body = 1 << 14,
        kShapeRepresentationCompositionSol = 1 << 15,
        kMeasurementOccurrence = 1 << 16,
        kInstance = 1 << 17,
        kGdtType = 1 << 18,
        kSupplementalGeometryType = 1 << 19,
        kViewType = 1 << 20,
        kOverlayTextBoxsType = 1 << 21,
        OCCURRENCE = 1 << 22,
        OBJECT_3D = 1 << 23,
        igGdt = 1 << 24,
        igSuppGeom = 1 << 25,
        igViews = 1 << 26,
        igSurfaceBody = 1 << 27,
        igOverlayTextBox = 1 << 28
    }

    public enum ECadCommandType
    {
        Dirty,
        DirtyAssembly,
        Sim,
        SimNeeded,
        SimInvalid,
        SetAssemblyStateComponentAttributes,
        SetAssemblyStateComponentAttributesAttribute,
        SetAssemblyStateInstanceAttributes,
        SetAssemblyStateInstanceAttributesAttribute,
        SetAssemblyStateSuppression,
        SetAssemblyStateRepresentation,
        RestructureProduct,
        RestructureProductInstanceComponents = RestructureProduct,
        RestructureProductWhole = RestructureProduct,
        ReplaceAssemblyComponentWithPart,
        ReplaceAssemblyComponentWithAssembly,
        SetComponentNames,
        SetComponentNamesAttribute,
        SetInstanceNames,
        SetComponentAllowedStates
    }

    public interface ISelectedItem
    {
        int EntityId { get; }

        EntityType TypeOfEntity { get; }

        bool HasFaceInfo { get; }

        int ParentOccurrenceId { get; }

        int Pid { get; }
    }

    public enum SelectionChangeType
    {
        ADD,
        REMOVE,
        CLEAR,
        INSERT_AND_REMOVE
    }

    public class SelectionChangedEventArgs<T> : EventArgs
    {
        public SelectionChangedEventArgs(SelectionChangeType changeType, T item)
            : this(changeType, new[] { item }, new T[0])
        {
        }

        public SelectionChangedEventArgs(SelectionChangeType changeType, IEnumerable<T> newItems, IEnumerable<T> oldItems)
        {
            ChangeType = changeType;
            NewItems = newItems;
            OldItems = oldItems;
        }

        public SelectionChangeType ChangeType { get; }

        public IEnumerable<T> NewItems { get; }

        public IEnumerable<T> OldItems { get; }
    }

    public interface IBasicSelection : IEnumerable<ISelectedItem>
    {
        event EventHandler<SelectionChangedEventArgs<ISelectedItem>> SelectionChanged;

        int Count { get; }

        int SelectedQueryId { get; }

        bool IsAnyQuerySelected { get; }

        bool IsAnyComponentOccurrenceSelected { get; }

        bool IsAnyAssemblyOccurrenceSelected { get; }

        bool IsAnyGdtOccurrenceSelected { get; }

        bool IsAnyOverlayTextBoxOccurrenceSelected { get; }

        bool IsAnySupplementalGeometryOccurrenceSelected { get; }

        bool IsAnyDocumentSelected { get; }

        bool IsAnyDocumentPageSelected { get; }

        bool IsAnyViewOccurrenceSelected { get; }

        bool IsWorkspaceSelected { get; }

        int ComponentOccurrenceCount { get; }

        int GdtOccurrenceCount { get; }

        IEnumerable<ISelectedItem> GetFilteredItems(EntityType filter);

        void Cleanup(IEnumerable<int> entityIdsToRemove);

        void MakeCurrentSelection(ISelectedItem[] newSelection);

        void MakeCurrentSelectionAndEliminateDuplicates(IEnumerable<ISelectedItem> newSelection);

        void RemoveItemsWithEntityType(EntityType entityType);
    }

    public interface IRichSelection
    {
    }

    public static class NameHelpers
    {
        public static string FormatDisplayName(string instanceName, string componentName)
        {
            if (string.IsNullOrEmpty(componentName) || instanceName == componentName)
            {
                return instanceName;
            }

            return instanceName + " (" + componentName + ")";
        }
    }
}

namespace Selmevex.Core.Framework.Utility.Math
{
    public class Vector3d
    {
        public Vector3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }
    }

    public class BoundingBox
    {
        public BoundingBox(Vector3d min, Vector3d max)
        {
            Min = min;
            Max = max;
        }

        public Vector3d Min { get; }

        public Vector3d Max { get; }

        public double Size()
        {
            double dx = Max.X - Min.X, dy = Max.Y - Min.Y, dz = Max.Z - Min.Z;
            return System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }
}
