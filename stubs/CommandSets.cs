// Stand-in for the CAD toolkit (Selmevex.Core.Framework), not the real one: the recipe's command and argument interfaces, and settings enums.
using System.Collections.Generic;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script
{
    public interface ICadScriptDocument
    {
        ICommand FindFirstCommandWithName(string name);

        ICommandArgs GetCommandArgByActionId(int actionId);

        IEnumerable<IFingerprintBasedArgs> GetCommandArgsForCommandTypeAndEntity(ECadCommandType commandType, ICadEntity entity, ICadProduct product);
    }

    public interface ICommand
    {
        string Name { get; }

        ECadCommandType CommandType { get; }

        IEnumerable<ICommandArgs> CommandArgsList { get; }
    }

    public interface ICommandArgs
    {
        int ActionId { get; }
    }

    public interface IFingerprintBasedArgs : ICommandArgs
    {
        ICoreFingerprint Fingerprint { get; }
    }

    public enum QueryCategory
    {
        kGeneral,
        kZonePlanning
    }

    public interface IQueryCmdArgs : ICommandArgs
    {
        QueryCategory Category { get; }
    }
}

namespace Selmevex.Core.Framework.CommandSets
{
    using Selmevex.Core.Framework.Documents.Script;

    public enum ERestructureAction
    {
        CreateInstance,
        MoveInstanceToAssembly,
        CopyInstanceToAssembly,
        CopyPart,
        CopyAssembly,
        ChangeInstanceReferencedPart,
        CollapseAssembly
    }

    public interface IRestructureProductCmd : ICommand
    {
        bool IsLegalMoveInstanceToAssembly(ICadInstance instance, ICadAssembly assembly);

        bool IsLegalChangeInstanceReference(ICadInstance instance, ICadDagComponent newComponent);
    }

    public interface IRestructureProductCmdArgs : IFingerprintBasedArgs
    {
        ERestructureAction RestuctureAction { get; }

        ICoreFingerprint ChangeInstanceReference_NewComponentFP { get; }

        ICoreFingerprint CopyAssembly_SourceAssemblyFP { get; }

        ICoreFingerprint CopyPart_SourcePartFP { get; }

        ICoreFingerprint CopyInstanceToAssembly_SourceInstanceFP { get; }

        ICoreFingerprint CopyInstanceToAssembly_DestinationInstanceFP { get; }

        ICoreFingerprint MoveInstanceToAssembly_SourceAssemblyFP { get; }

        ICoreFingerprint MoveInstanceToAssembly_InstanceFP { get; }

        ICoreFingerprint CreateInstance_DestinationAssemblyFP { get; }

        ICoreFingerprint CreateInstance_SourceComponentFP { get; }

        void QueryChangeInstanceReference(out ICadInstance instance, out ICadDagComponent newComponent, out ICadDagComponent currentComponent);
    }

    public enum EPartDeletionMode
    {
        DeleteAllInstances,
        DeleteSelectedInstances
    }

    public enum TessellationType
    {
        Standard,
        Custom
    }

    public enum AttributeDeleteMode
    {
        DeleteSelected,
        DeleteAll
    }

    public class ModifiedAttributeValue
    {
        public ModifiedAttributeValue(LateBindingAttributeId attributeId, object value)
        {
            AttributeId = attributeId;
            Value = value;
        }

        public LateBindingAttributeId AttributeId { get; }

        public object Value { get; }
    }
}
