/*
 * Checks how a restructure recipe is mapped back onto tree rows, and how ReorganizeSettingsInfo
 * judges a proposed change. ReorganizeSettingsMapper reads each RestructureProductCmd argument in
 * the recipe and keys it by the id of the entity its fingerprint names; for a row, it then turns
 * the matching arguments into ReorganizeSettings. ReorganizeSettingsInfo compares old and new
 * settings for a source row, an optional target row and an optional new-assembly flag, then
 * reports whether the change is valid and what it changes. Every test runs on the Explorer model,
 * so its structure decides which moves and references are legal.
 */
using System;

using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;
using Xunit;

namespace Selmevex.Core.Component.UI.Tests
{
    public class ReorganizeTests
    {
        [Fact]
        public void ReorganizeMapping()
        {
            var explorer = new Explorer();
            var document = explorer.Document;
            var plate = explorer.Plate.DagComponent;
            var frame = explorer.Frame.DagComponent;
            var recipe = new CadScriptDocument();
            // The first command holds two numbered arguments: move Plate-1's instance with Frame
            // as its source assembly, and point Bolt-1's instance at the Plate component. A
            // second, separate command collapses the Frame component.
            recipe.AddCommand(new RestructureProductCmd(
                "RestructureProductCmd",
                new RestructureProductCmdArgs(document, 1, ERestructureAction.MoveInstanceToAssembly, explorer.Plate.Instance.Fingerprint)
                {
                    MoveInstanceToAssembly_SourceAssemblyFP = frame.Fingerprint,
                    MoveInstanceToAssembly_InstanceFP = explorer.Plate.Instance.Fingerprint,
                },
                new RestructureProductCmdArgs(document, 2, ERestructureAction.ChangeInstanceReferencedPart, explorer.Bolt1.Instance.Fingerprint)
                {
                    ChangeInstanceReference_NewComponentFP = plate.Fingerprint,
                }));
            recipe.AddCommand(new RestructureProductCmd(
                "CollapseAssemblyCmd",
                new RestructureProductCmdArgs(document, 3, ERestructureAction.CollapseAssembly, frame.Fingerprint)));
            // The mapper is given a function that returns the document, not the document itself.
            var mapper = new ReorganizeSettingsMapper(() => document);

            var map = mapper.BuildEntityIdToRestructureArgMap(recipe, document);

            // Keys follow recipe order across both commands. The first two are instance ids; the
            // collapse is keyed by the Frame component's id.
            Assert.Equal(new[] { explorer.Plate.Instance.Id, explorer.Bolt1.Instance.Id, frame.Id }, map.Keys);
            var plateSettings = mapper.GetSettingsForTreeObject(explorer.Row(explorer.Plate), map);
            Assert.Equal(RestructureType.Move, plateSettings.RestructureType);
            // The source assembly is given as a component fingerprint but comes back as the
            // Frame-1 occurrence. ReferencedPart holds the Plate component because this argument
            // does not change Plate-1's reference.
            Assert.Same(explorer.Frame, plateSettings.SourceLocation);
            Assert.Equal(plate.Fingerprint, plateSettings.ReferencedPart);
            Assert.False(plateSettings.CollapseAssembly);
            var boltSettings = (ReorganizeSettings)mapper.GetSettingsForTreeObject(explorer.Row(explorer.Bolt1), map);
            // A reference change alone sets no restructure type, but it records the new part and
            // flags the change.
            Assert.Equal(RestructureType.None, boltSettings.RestructureType);
            Assert.Equal(plate.Fingerprint, boltSettings.ReferencedPart);
            Assert.True(boltSettings.ReferencedPartChanged);
            // The collapse argument, keyed by the Frame component, still reaches the Frame-1 row.
            Assert.True(mapper.GetSettingsForTreeObject(explorer.Row(explorer.Frame), map).CollapseAssembly);
            // The original reference is the Bolt component's fingerprint, the one Bolt-1 had
            // before the recipe changed it.
            Assert.Equal(explorer.Bolt1.DagComponent.Fingerprint, mapper.GetOriginalReferenceFingerprintForInstance(explorer.Bolt1.Instance, recipe, document));
        }

        [Fact]
        public void RestructureActionsGiveTheirTypeAndSourceLocation()
        {
            var explorer = new Explorer();
            var document = explorer.Document;
            var frame = explorer.Frame.DagComponent;
            var recipe = new CadScriptDocument();
            // Each action reads its own location field: CreateInstance reads the destination
            // assembly, CopyInstanceToAssembly the source instance, and CopyAssembly the source
            // assembly.
            recipe.AddCommand(new RestructureProductCmd(
                "RestructureProductCmd",
                new RestructureProductCmdArgs(document, 1, ERestructureAction.CreateInstance, explorer.Bolt2.Instance.Fingerprint)
                {
                    CreateInstance_DestinationAssemblyFP = frame.Fingerprint,
                },
                new RestructureProductCmdArgs(document, 2, ERestructureAction.CopyInstanceToAssembly, explorer.Plate.Instance.Fingerprint)
                {
                    CopyInstanceToAssembly_SourceInstanceFP = explorer.Bolt1.Instance.Fingerprint,
                },
                new RestructureProductCmdArgs(document, 3, ERestructureAction.CopyAssembly, explorer.Frame.Instance.Fingerprint)
                {
                    CopyAssembly_SourceAssemblyFP = frame.Fingerprint,
                }));
            var mapper = new ReorganizeSettingsMapper(() => document);
            var map = mapper.BuildEntityIdToRestructureArgMap(recipe, document);

            var created = mapper.GetSettingsForTreeObject(explorer.Row(explorer.Bolt2), map);
            var copied = mapper.GetSettingsForTreeObject(explorer.Row(explorer.Plate), map);
            var deepCopied = mapper.GetSettingsForTreeObject(explorer.Row(explorer.Frame), map);

            // CreateInstance maps to Add, CopyInstanceToAssembly to Copy and CopyAssembly to
            // DeepCopy. An assembly fingerprint resolves to the Frame-1 occurrence and an instance
            // fingerprint to Bolt-1.
            Assert.Equal(RestructureType.Add, created.RestructureType);
            Assert.Same(explorer.Frame, created.SourceLocation);
            Assert.Equal(RestructureType.Copy, copied.RestructureType);
            Assert.Same(explorer.Bolt1, copied.SourceLocation);
            Assert.Equal(RestructureType.DeepCopy, deepCopied.RestructureType);
            Assert.Same(explorer.Frame, deepCopied.SourceLocation);
            // With a null document the mapper returns an empty map instead of throwing.
            Assert.Empty(mapper.BuildEntityIdToRestructureArgMap(recipe, null));
        }

        [Fact]
        public void ReorganizeValidation()
        {
            var explorer = new Explorer();

            // Plate-1 sits under Root, so moving it into Frame-1 changes its location, and every
            // flag comes out true.
            var info = Info(explorer, Move(explorer.Plate), explorer.Row(explorer.Plate), explorer.Row(explorer.Frame));

            Assert.True(info.SettingsAreValid);
            Assert.True(info.SettingsAreDifferent);
            Assert.True(info.RestructureOptionAdded);
            Assert.True(info.RestructuringApplied);
            Assert.True(info.SourceLocationDoesNotMatchTargetLocation);
        }

        [Fact]
        public void IllegalMovesAreInvalid()
        {
            var explorer = new Explorer();
            var document = explorer.Document;
            // Inner-1 is nested inside Frame-1, which gives a target that lies inside the
            // occurrence being moved.
            var inner = document.AddInstance(explorer.Frame, document.AddAssembly("Inner"), "Inner-1");

            // All four moves are expected invalid: Plate into Bolt-1, which is a part; Bolt-2 into
            // Frame, which already holds it; Frame into its own descendant Inner-1; and the root
            // itself.
            Assert.False(Info(explorer, Move(explorer.Plate), explorer.Row(explorer.Plate), explorer.Row(explorer.Bolt1)).SettingsAreValid);
            Assert.False(Info(explorer, Move(explorer.Bolt2), explorer.Row(explorer.Bolt2), explorer.Row(explorer.Frame)).SettingsAreValid);
            Assert.False(Info(explorer, Move(explorer.Frame), explorer.Row(explorer.Frame), explorer.Row(inner)).SettingsAreValid);
            Assert.False(Info(explorer, Move(explorer.Root), explorer.Row(explorer.Root), explorer.Row(explorer.Frame)).SettingsAreValid);
        }

        [Fact]
        public void NoChangeUnchangedCopyAndCollapse()
        {
            var explorer = new Explorer();
            var copy = new ReorganizeSettings { RestructureType = RestructureType.Copy, SourceLocation = explorer.Plate };

            // Empty new settings against empty old ones make no difference, and that is expected
            // invalid. A copy identical to the old settings is still valid, but nothing counts as
            // applied.
            var noChange = Info(explorer, new ReorganizeSettings(), explorer.Row(explorer.Bolt1));
            var unchangedCopy = Info(explorer, copy, explorer.Row(explorer.Plate), null, false, copy);

            Assert.False(noChange.SettingsAreDifferent);
            Assert.False(noChange.SettingsAreValid);
            Assert.True(unchangedCopy.SettingsAreValid);
            Assert.False(unchangedCopy.RestructuringApplied);
            // Collapse is expected valid only on an assembly row (Frame-1, not Plate-1) and
            // invalid when combined with Add.
            Assert.True(Info(explorer, new ReorganizeSettings { CollapseAssembly = true }, explorer.Row(explorer.Frame)).CollapseOptionChanged);
            Assert.True(Info(explorer, new ReorganizeSettings { CollapseAssembly = true }, explorer.Row(explorer.Frame)).SettingsAreValid);
            Assert.False(Info(explorer, new ReorganizeSettings { CollapseAssembly = true }, explorer.Row(explorer.Plate)).SettingsAreValid);
            Assert.False(Info(explorer, new ReorganizeSettings { RestructureType = RestructureType.Add, CollapseAssembly = true }, explorer.Row(explorer.Frame)).SettingsAreValid);
        }

        [Fact]
        public void ChangeReference()
        {
            var explorer = new Explorer();
            // A new assembly with no instances, used as a reference target.
            var cart = explorer.Document.AddAssembly("Cart");

            // Pointing a part at another part is valid. Pointing Bolt-1 at an assembly is invalid,
            // and so is pointing Frame-1 at the root's component, which contains Frame-1. Pointing
            // Frame-1 at the empty Cart is valid, while a fingerprint that matches no entity is
            // invalid.
            var toPlate = Info(explorer, Reference(explorer.Plate.DagComponent.Fingerprint), explorer.Row(explorer.Bolt1));

            Assert.True(toPlate.ReferencedPartChanged);
            Assert.True(toPlate.SettingsAreValid);
            Assert.False(Info(explorer, Reference(explorer.Frame.DagComponent.Fingerprint), explorer.Row(explorer.Bolt1)).SettingsAreValid);
            Assert.False(Info(explorer, Reference(explorer.Root.DagComponent.Fingerprint), explorer.Row(explorer.Frame)).SettingsAreValid);
            Assert.True(Info(explorer, Reference(cart.Fingerprint), explorer.Row(explorer.Frame)).SettingsAreValid);
            Assert.False(Info(explorer, Reference(new CoreFingerprint(Guid.NewGuid())), explorer.Row(explorer.Bolt1)).SettingsAreValid);
        }

        [Fact]
        public void DeepCopyAndCreateAssembly()
        {
            var explorer = new Explorer();
            var deepCopy = new ReorganizeSettings { RestructureType = RestructureType.DeepCopy };

            // Deep copy is expected invalid on Root and valid on Plate-1. With createAssembly
            // true, the assembly rows Frame-1 and Root are valid and the part row Plate-1 is not.
            Assert.False(Info(explorer, deepCopy, explorer.Row(explorer.Root)).SettingsAreValid);
            Assert.True(Info(explorer, deepCopy, explorer.Row(explorer.Plate)).SettingsAreValid);
            Assert.True(Info(explorer, new ReorganizeSettings(), explorer.Row(explorer.Frame), null, true).SettingsAreValid);
            Assert.True(Info(explorer, new ReorganizeSettings(), explorer.Row(explorer.Root), null, true).SettingsAreValid);
            Assert.False(Info(explorer, new ReorganizeSettings(), explorer.Row(explorer.Plate), null, true).SettingsAreValid);
        }

        [Fact]
        public void NullArgumentsAreRejected()
        {
            var settings = new ReorganizeSettings();
            var command = new RestructureProductCmd("RestructureProductCmd");

            // Each call passes null for the old settings, the new settings or the command, with
            // the source and the later arguments also null.
            Assert.Throws<ArgumentNullException>(() => new ReorganizeSettingsInfo(null, settings, null, command, null, null, false));
            Assert.Throws<ArgumentNullException>(() => new ReorganizeSettingsInfo(settings, null, null, command, null, null, false));
            Assert.Throws<ArgumentNullException>(() => new ReorganizeSettingsInfo(settings, settings, null, null, null, null, false));
        }

        /// <summary>
        /// Builds Move settings whose source is the given occurrence.
        /// </summary>
        private static ReorganizeSettings Move(ICadComponentOccurrence source) =>
            new ReorganizeSettings { RestructureType = RestructureType.Move, SourceLocation = source };

        /// <summary>
        /// Builds settings that only set the referenced part, leaving the restructure type at its
        /// default.
        /// </summary>
        private static ReorganizeSettings Reference(ICoreFingerprint component) => new ReorganizeSettings { ReferencedPart = component };

        /// <summary>
        /// Old settings default to an empty ReorganizeSettings; each call gets a fresh
        /// RestructureProductCmd and the Explorer's document, and the target and createAssembly are
        /// optional.
        /// </summary>
        private static ReorganizeSettingsInfo Info(Explorer explorer, ReorganizeSettings newSettings, ITreeObject source, ITreeObject target = null, bool createAssembly = false, ReorganizeSettings oldSettings = null) =>
            new ReorganizeSettingsInfo(oldSettings ?? new ReorganizeSettings(), newSettings, source, new RestructureProductCmd("RestructureProductCmd"), explorer.Document, target, createAssembly);
    }
}
