// Stand-in for the CAD toolkit (Selmevex.Core.Framework), not the real one: the dynamic object model's ids.
namespace Selmevex.Core.Framework.DynamicObjectModel
{
    public sealed record DynamicObjectTypeId(string Name);

    public sealed record LateBindingAttributeId(string Name);

    public sealed class DynamicObjectType
    {
        public DynamicObjectType(string name)
        {
            Id = new DynamicObjectTypeId(name);
        }

        public DynamicObjectTypeId Id { get; }
    }

    public static class StandardDynamicObjectTypes
    {
        public static DynamicObjectType ComponentType { get; } = new DynamicObjectType("Component");

        public static DynamicObjectType InstanceType { get; } = new DynamicObjectType("Instance");

        public static DynamicObjectType OccurrenceType { get; } = new DynamicObjectType("Occurrence");

        public static DynamicObjectType ComponentOccurrenceType { get; } = new DynamicObjectType("ComponentOccurrence");

        public static DynamicObjectType GdtType { get; } = new DynamicObjectType("Gdt");

        public static DynamicObjectType ViewType { get; } = new DynamicObjectType("View");

        public static DynamicObjectType SupplementalGeometryType { get; } = new DynamicObjectType("SupplementalGeometry");

        public static DynamicObjectType WorkspaceType { get; } = new DynamicObjectType("Workspace");

        public static DynamicObjectType DocumentType { get; } = new DynamicObjectType("Document");

        public static DynamicObjectType DocumentPageType { get; } = new DynamicObjectType("DocumentPage");
    }
}
