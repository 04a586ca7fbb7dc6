// Stand-in for the CAD toolkit (Selmevex.Core.Framework), not the real one: an in-memory recipe of commands and their args.
using System.Collections.Generic;
using System.Linq;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Framework.Documents.Script
{
    public class CadScriptDocument : ICadScriptDocument
    {
        private readonly List<ICommand> commands = new List<ICommand>();

        public void AddCommand(ICommand command) => commands.Add(command);

        public ICommand FindFirstCommandWithName(string name) => commands.FirstOrDefault(c => c.Name == name);

        public ICommandArgs GetCommandArgByActionId(int actionId) => commands.SelectMany(c => c.CommandArgsList).FirstOrDefault(a => a.ActionId == actionId);

        public IEnumerable<IFingerprintBasedArgs> GetCommandArgsForCommandTypeAndEntity(ECadCommandType commandType, ICadEntity entity, ICadProduct product)
        {
            return commands.Where(c => c.CommandType == commandType)
                .SelectMany(c => c.CommandArgsList)
                .OfType<IFingerprintBasedArgs>()
                .Where(a => product.FindEntityByFingerprint(a.Fingerprint) == entity);
        }
    }

    public class CadCommand : ICommand
    {
        public CadCommand(string name, ECadCommandType commandType, params ICommandArgs[] args)
        {
            Name = name;
            CommandType = commandType;
            CommandArgsList = args;
        }

        public string Name { get; }

        public ECadCommandType CommandType { get; }

        public IEnumerable<ICommandArgs> CommandArgsList { get; }
    }

    public sealed record QueryCmdArgs(int ActionId, QueryCategory Category) : IQueryCmdArgs;
}

namespace Selmevex.Core.Framework.CommandSets
{
    public class RestructureProductCmd : CadCommand, IRestructureProductCmd
    {
        public RestructureProductCmd(string name, params ICommandArgs[] args)
            : base(name, ECadCommandType.RestructureProduct, args)
        {
        }

        public bool IsLegalMoveInstanceToAssembly(ICadInstance instance, ICadAssembly assembly)
        {
            return !assembly.Instances.Contains(instance) && assembly != instance.ReferencedEntity && !Holds(instance.ReferencedEntity, assembly);
        }

        public bool IsLegalChangeInstanceReference(ICadInstance instance, ICadDagComponent newComponent)
        {
            return newComponent is ICadAssembly == instance.ReferencedEntity is ICadAssembly &&
                   !(newComponent is ICadAssembly assembly && assembly.Instances.Contains(instance));
        }

        private static bool Holds(ICadDagComponent component, ICadAssembly assembly)
        {
            return component is ICadAssembly holder && holder.Instances.Any(i => i.ReferencedEntity == assembly || Holds(i.ReferencedEntity, assembly));
        }
    }

    public class RestructureProductCmdArgs : IRestructureProductCmdArgs
    {
        private readonly ICadProduct product;

        public RestructureProductCmdArgs(ICadProduct product, int actionId, ERestructureAction action, ICoreFingerprint fingerprint)
        {
            this.product = product;
            ActionId = actionId;
            RestuctureAction = action;
            Fingerprint = fingerprint;
        }

        public int ActionId { get; }

        public ERestructureAction RestuctureAction { get; }

        public ICoreFingerprint Fingerprint { get; }

        public ICoreFingerprint ChangeInstanceReference_NewComponentFP { get; set; }

        public ICoreFingerprint CopyAssembly_SourceAssemblyFP { get; set; }

        public ICoreFingerprint CopyPart_SourcePartFP { get; set; }

        public ICoreFingerprint CopyInstanceToAssembly_SourceInstanceFP { get; set; }

        public ICoreFingerprint CopyInstanceToAssembly_DestinationInstanceFP { get; set; }

        public ICoreFingerprint MoveInstanceToAssembly_SourceAssemblyFP { get; set; }

        public ICoreFingerprint MoveInstanceToAssembly_InstanceFP { get; set; }

        public ICoreFingerprint CreateInstance_DestinationAssemblyFP { get; set; }

        public ICoreFingerprint CreateInstance_SourceComponentFP { get; set; }

        public void QueryChangeInstanceReference(out ICadInstance instance, out ICadDagComponent newComponent, out ICadDagComponent currentComponent)
        {
            instance = product.FindInstanceByFingerprint(Fingerprint);
            newComponent = product.FindEntityByFingerprint(ChangeInstanceReference_NewComponentFP) as ICadDagComponent;
            currentComponent = instance?.ReferencedEntity;
        }
    }
}
