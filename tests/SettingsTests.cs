/*
 * Checks the UI settings data objects. The tests cover change notification on the settings
 * classes, dirty tracking on annotation settings, per-type attribute edits in
 * SetAttributesDataWrapper, value merging in SettingsCombiner and the command-type lookups in
 * StickerHelpers. Each test drives an object through a series of assignments or calls and then
 * checks the resulting notifications, counts or values. The clone tests change the copy and then
 * read the source to show that the two are independent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Selmevex.Core.Component.UI.Implementation.DataObjects;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;
using Selmevex.Core.Framework.Utility;
using Xunit;
using Combiner = Selmevex.Core.Component.UI.Implementation.DataObjects.SettingsCombiner;
using Stickers = Selmevex.Core.Component.UI.Implementation.DataObjects.StickerHelpers;

namespace Selmevex.Core.Component.UI.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SettingsObjects()
        {
            var changed = new List<string>();
            var reorganize = new ReorganizeSettings();
            var delete = new DeleteSettings();
            var tessellation = new TessellationSettings();
            // All three objects report into one list, so the expected names below follow the order
            // of the assignments that raise.
            reorganize.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            delete.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            tessellation.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            reorganize.RestructureType = RestructureType.Move;
            // Assigning the same RestructureType again raises nothing.
            reorganize.RestructureType = RestructureType.Move;
            reorganize.CollapseAssembly = true;
            delete.DeleteAction = EPartDeletionMode.DeleteAllInstances;
            // Only one of the two DeleteAction assignments raises, as the single DeleteAction
            // entry below shows.
            delete.DeleteAction = EPartDeletionMode.DeleteSelectedInstances;
            // MeshOptimizationPolygons raises no PropertyChanged, and the expected list has no
            // entry for it.
            tessellation.MeshOptimizationPolygons = 50;
            tessellation.TessellateType = TessellationType.Custom;

            Assert.Equal(new[] { "RestructureType", "CollapseAssembly", "DeleteAction", "TessellateType" }, changed);
            // The clone keeps CollapseAssembly, and changing its RestructureType leaves the source
            // at Move.
            var clone = (ReorganizeSettings)reorganize.Clone();
            clone.RestructureType = RestructureType.None;
            Assert.True(clone.CollapseAssembly);
            Assert.Equal(RestructureType.Move, reorganize.RestructureType);
        }

        [Fact]
        public void AnnotationSettingsTrackChanges()
        {
            // Values set in the initializer count as changes.
            var annotation = new AnnotationSettings { Text = "Note", LeaderLineColor = Color.Red };
            Assert.True(annotation.TextChanged);
            Assert.True(annotation.IsAnySettingChanged);

            // After a reset, assigning the values already held does not count as a change.
            annotation.ResetToCleanState();
            annotation.Text = "Note";
            annotation.LeaderLineColor = Color.Red;
            Assert.False(annotation.IsAnySettingChanged);

            // Changing the width marks the settings as changed while TextChanged stays false, so
            // each field is tracked on its own.
            annotation.TextBoxWidth = 40;
            Assert.True(annotation.IsAnySettingChanged);
            Assert.False(annotation.TextChanged);
        }

        [Fact]
        public void SetAttributesData()
        {
            var wrapper = new SetAttributesDataWrapper();
            var changes = 0;
            wrapper.DataChanged += (sender, e) => changes++;
            var components = StandardDynamicObjectTypes.ComponentType.Id;
            var instances = StandardDynamicObjectTypes.InstanceType.Id;
            var mass = new LateBindingAttributeId("Mass");
            var colour = new LateBindingAttributeId("Colour");

            // Seven calls give seven DataChanged events, including the overwrite and the add and
            // remove of the same deletion.
            wrapper.AddOrUpdateAttributeValue(components, new ModifiedAttributeValue(mass, 1.0));
            // The second value for Mass on components replaces the first, so Mass still counts
            // once there.
            wrapper.AddOrUpdateAttributeValue(components, new ModifiedAttributeValue(mass, 2.0));
            wrapper.AddOrUpdateAttributeValue(instances, new ModifiedAttributeValue(mass, 3.0));
            wrapper.AddDeletedAttribute(components, colour);
            // Mass is marked deleted and then unmarked, which leaves only Colour in the deleted
            // count.
            wrapper.AddDeletedAttribute(components, mass);
            wrapper.RemoveDeletedAttribute(components, mass);
            wrapper.SetAttributeDeleteMode(instances, AttributeDeleteMode.DeleteAll);

            Assert.Equal(7, changes);
            // The two values are Mass on components at 2.0 and Mass on instances at 3.0.
            Assert.Equal(2, wrapper.AttributeValueCount);
            Assert.Equal(1, wrapper.DeletedAttributeCount);
            Assert.True(wrapper.DeletedAttributesDirty);
            Assert.Equal(2.0, ((SetAttributesData)wrapper.GetData(components)).AttributeValues[mass].Value);
            Assert.Equal(AttributeDeleteMode.DeleteAll, wrapper.GetData(instances).DeleteAttributesMode);
            // A type that received no edits returns null rather than an empty record.
            Assert.Null(wrapper.GetData(StandardDynamicObjectTypes.GdtType.Id));

            // The clone takes the values and the delete mode, and its edits below leave the source
            // counts at 2 and 1.
            var clone = (SetAttributesDataWrapper)wrapper.Clone();
            clone.AddOrUpdateAttributeValue(components, new ModifiedAttributeValue(new LateBindingAttributeId("Cost"), 5));
            clone.RemoveDeletedAttribute(components, colour);

            Assert.Equal(3, clone.AttributeValueCount);
            Assert.Equal(AttributeDeleteMode.DeleteAll, clone.GetData(instances).DeleteAttributesMode);
            Assert.Equal(2, wrapper.AttributeValueCount);
            Assert.Equal(1, wrapper.DeletedAttributeCount);
        }

        [Fact]
        public void SettingsCombiner()
        {
            // Each field is declared with a name and a type before any values are fed in.
            var combiner = Combiner.CreateNewCombiner
                .WithField("Angle", typeof(double)).And.WithField("Name", typeof(string));

            combiner.ProcessFieldValue("Angle", 2.0);
            // Feeding the same value twice keeps Angle free of conflict, while two different names
            // mark Name as conflicting.
            combiner.ProcessFieldValue("Angle", 2.0);
            combiner.ProcessFieldValue("Name", "first");
            combiner.ProcessFieldValue("Name", "second");

            Assert.False(combiner.HasConflict("Angle"));
            Assert.Equal(2.0, combiner.GetValue("Angle", 0.0));
            Assert.True(combiner.HasConflict("Name"));
            Assert.True(combiner.HasAnyConflict);
            // A conflicting field returns the caller's default instead of either value.
            Assert.Equal("default", combiner.GetValue("Name", "default"));
            // An int for a field declared as double throws ArgumentException, and an undeclared
            // field throws ApplicationException.
            Assert.Throws<ArgumentException>(() => combiner.ProcessFieldValue("Angle", 1));
            Assert.Throws<ApplicationException>(() => combiner.ProcessFieldValue("Size", 1.0));
        }

        [Fact]
        public void SettingsCombinerNullsAndUnsetFields()
        {
            var combiner = Combiner.CreateNewCombiner
                .WithField("Both", typeof(string)).And.WithField("Then", typeof(string)).And.WithField("Unset", typeof(string));

            // Two nulls agree, so Both has no conflict, but a null followed by a value counts as a
            // conflict.
            combiner.ProcessFieldValue<string>("Both", null);
            combiner.ProcessFieldValue<string>("Both", null);
            combiner.ProcessFieldValue<string>("Then", null);
            combiner.ProcessFieldValue("Then", "value");

            Assert.False(combiner.HasConflict("Both"));
            Assert.True(combiner.HasConflict("Then"));
            // A field that was never fed a value also returns the default.
            Assert.Equal("default", combiner.GetValue("Unset", "default"));
        }

        /// <summary>
        /// Each row pairs a command type with its expected sticker image and action flag. The
        /// rename row has a sticker but no action flag.
        /// </summary>
        [Theory]
        [InlineData(ECadCommandType.SetAssemblyStateInstanceAttributes, ExplorerImages.SetAttributesSticker, ActionFlags.SetAttributes)]
        [InlineData(ECadCommandType.SetAssemblyStateComponentAttributesAttribute, ExplorerImages.SetAttributesSticker, ActionFlags.SetAttributes)]
        [InlineData(ECadCommandType.SetAssemblyStateSuppression, ExplorerImages.SuppressSticker, ActionFlags.Suppress)]
        [InlineData(ECadCommandType.SetAssemblyStateRepresentation, ExplorerImages.ExplicitSticker, ActionFlags.SetRepresentation)]
        [InlineData(ECadCommandType.RestructureProduct, ExplorerImages.ReorganizeSticker, ActionFlags.Reorganize)]
        [InlineData(ECadCommandType.ReplaceAssemblyComponentWithPart, ExplorerImages.ReplaceSticker, ActionFlags.Replace)]
        [InlineData(ECadCommandType.SetInstanceNames, ExplorerImages.RenameSticker, ActionFlags.None)]
        public void StickerHelpers(ECadCommandType commandType, ExplorerImages image, ActionFlags flag)
        {
            // The helper returns the image as an int index, which is compared with the enum's
            // integer value.
            Assert.Equal((int)image, Stickers.GetStickerImageIndexFromCommandType(commandType));
            Assert.Equal(flag, Stickers.GetActionFlagFromCommandType(commandType));
        }

        [Fact]
        public void UnknownCommandTypeHasNoStickerImage()
        {
            // For a command type without a sticker, the image lookup throws while the flag lookup
            // falls back to ActionFlags.None.
            Assert.Throws<ArgumentOutOfRangeException>(() => Stickers.GetStickerImageIndexFromCommandType(ECadCommandType.Dirty));
            Assert.Equal(ActionFlags.None, Stickers.GetActionFlagFromCommandType(ECadCommandType.Dirty));
        }
    }
}
