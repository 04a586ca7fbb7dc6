/*
 * Compares an old and a new set of reorganize settings once, in the constructor, and stores the
 * result as read-only flags. The flags record what changed, whether the two settings differ,
 * whether restructuring is applied and whether the combination is valid. The new restructure type
 * picks the validity check: None and Add check assembly creation or a collapse/referenced-part
 * change, Copy, Move and MoveAndComment check moving the source into the target assembly, and
 * DeepCopy checks the selected object. The move and reference checks resolve entities through the
 * product and ask the restructure command whether the operation is legal.
 */
using System;

using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class ReorganizeSettingsInfo : IReorganizeSettingsInfo
    {
        /// <summary>
        /// Old settings, new settings and the command are required. A null source or target is
        /// allowed, and the validators treat it as invalid wherever they need it.
        /// </summary>
        public ReorganizeSettingsInfo(
            IReorganizeSettings oldSettings,
            IReorganizeSettings newSettings, 
            ITreeObject sourceObject,
            IRestructureProductCmd restructureProductCmd,
            ICadProduct product,
            ITreeObject targetLocation,
            bool createAssembly)
        {
            if (oldSettings == null) throw new ArgumentNullException("oldSettings");
            if (newSettings == null) throw new ArgumentNullException("newSettings");
            if (restructureProductCmd == null) throw new ArgumentNullException("restructureProductCmd");

            // True only when both objects are given and their entity IDs differ.
            SourceLocationDoesNotMatchTargetLocation = targetLocation != null && sourceObject != null &&
                                                       sourceObject.EntityId != targetLocation.EntityId;

            // Only a non-null new part that does not equal the old one counts. Clearing the part
            // to null is not a change, but going from null to a part is.
            ReferencedPartChanged = newSettings.ReferencedPart != null && !newSettings.ReferencedPart.Equals(oldSettings.ReferencedPart);
            // Any one of these differences is enough, so a moved target alone marks the settings
            // as different.
            SettingsAreDifferent = oldSettings.RestructureType != newSettings.RestructureType ||
                                   oldSettings.CollapseAssembly != newSettings.CollapseAssembly ||
                                   ReferencedPartChanged ||
                                   SourceLocationDoesNotMatchTargetLocation;

            // The restructuring of the assembly was added when it wasn't before.
            RestructureOptionAdded = oldSettings.RestructureType == RestructureType.None &&
                                     newSettings.RestructureType != RestructureType.None;
            
            // The source location is compared by reference, so a different occurrence object
            // counts as changed.
            RestructureOptionChanged = newSettings.RestructureType != oldSettings.RestructureType ||
                                       newSettings.SourceLocation != oldSettings.SourceLocation;
            
            // A null new value never counts as a change. For example, old true and new null gives
            // false, while old null and new false gives true.
            CollapseOptionChanged = newSettings.CollapseAssembly != null && newSettings.CollapseAssembly !=oldSettings.CollapseAssembly;

            switch (newSettings.RestructureType)
            {
                case RestructureType.None:
                case RestructureType.Add:
                    // The createAssembly argument routes None and Add to the assembly-creation
                    // check and skips the collapse/reference check.
                    if (createAssembly)
                    {
                        SettingsAreValid = ValidateCreateAssembly(sourceObject);
                    }
                    else
                    {
                        SettingsAreValid = ValidateNoRestructure(CollapseOptionChanged, ReferencedPartChanged,
                            newSettings, sourceObject, restructureProductCmd, product);
                    }

                    break;
                case RestructureType.Copy:
                case RestructureType.Move:
                case RestructureType.MoveAndComment:
                    SettingsAreValid = ValidateCopyMove(RestructureOptionChanged, newSettings,
                        restructureProductCmd, product, targetLocation);
                    break;
                case RestructureType.DeepCopy:
                    SettingsAreValid = ValidateDeepCopyInPlace(sourceObject);
                    break;
                // Any restructure type not listed above throws.
                default:
                    throw new ArgumentOutOfRangeException("newSettings");
            }
            // Requires a changed type or source and a type other than None, so switching from Move
            // back to None is not applied restructuring.
            RestructuringApplied = RestructureOptionChanged && newSettings.RestructureType != RestructureType.None;
            // Invalidate anything with an add because the value cannot change, the user needs to make
            // the change directly.
            if (RestructureOptionAdded && (CollapseOptionChanged || ReferencedPartChanged))
            {
                // This overrides whatever the validator returned. For example, going from None to
                // Add while also picking a new referenced part is invalid.
                SettingsAreValid = false;
            }
        }

        /// <summary>
        /// Valid only when there is a source and at least one of the collapse or referenced-part
        /// changes is present and allowed for that source.
        /// </summary>
        private static bool ValidateNoRestructure(
            bool collapseOptionChanged,
            bool referencedPartChanged,
            IReorganizeSettings newSettings,
            ITreeObject sourceObject,
            IRestructureProductCmd restructureProductCmd,
            ICadProduct product)
        {
            if (sourceObject == null)
            {
                return false;
            }

            // With neither change there is nothing to apply, so this counts as invalid and not as
            // a no-op.
            if (!collapseOptionChanged && !referencedPartChanged)
            {
                return false;
            }

            // A collapse change is accepted only on an assembly occurrence.
            if (collapseOptionChanged && sourceObject.CadEntityType != EntityType.OCC_ASSEMBLY)
            {
                return false;
            }

            if (referencedPartChanged)
            {
                if (newSettings.ReferencedPart == null)
                {
                    return false;
                }

                // The new fingerprint must resolve to a component in this product, and the command
                // must accept it as the source instance's new reference.
                var newPart = product.FindEntityByFingerprint(newSettings.ReferencedPart) as ICadDagComponent;
                if (newPart == null)
                {
                    return false;
                }
                
                if (!restructureProductCmd.IsLegalChangeInstanceReference(sourceObject.OccurrenceInstance, newPart))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool ValidateCopyMove(
            bool restructureOptionChanged,
            IReorganizeSettings newSettings,
            IRestructureProductCmd restructureProductCmd,
            ICadProduct product,
            ITreeObject targetLocation)
        {
            bool restructureSettingsValid = false;
            // If neither type nor source changed, the move is accepted without checking the source
            // or target.
            if (!restructureOptionChanged)
            {
                restructureSettingsValid = true;
            }
            else if(newSettings.SourceLocation != null && targetLocation != null)
            {
                var sourceOccurrence = newSettings.SourceLocation;
                var targetObject = targetLocation;

                // The source may not be the root occurrence and must be a part or assembly
                // occurrence.
                bool sourceOccurrenceValid = sourceOccurrence != product.RootOccurrence &&
                                             (sourceOccurrence.TypeOfEntity == EntityType.OCC_PART ||
                                              sourceOccurrence.TypeOfEntity == EntityType.OCC_ASSEMBLY);
                // The source cannot be the target's own data object, and the target must be an
                // assembly occurrence.
                restructureSettingsValid = sourceOccurrence != targetObject.DataObject &&
                                           sourceOccurrenceValid &&
                                           targetObject.CadEntityType == EntityType.OCC_ASSEMBLY;

                //  Must be legal according to the command
                if (restructureSettingsValid)
                {
                    var sourceInstance = sourceOccurrence.Instance;
                    var targetAssembly = targetObject.Component as ICadAssembly;
                    // The source's parent is looked up by ID in the product, so it has to exist
                    // there as a component occurrence.
                    var sourceParent = product.EntityById(sourceOccurrence.Parent.Id) as ICadComponentOccurrence;
                    // Rejects a move into the assembly that already holds the source, and for
                    // MoveAndComment also rejects a target that is the parent occurrence itself.
                    // The command gets the final say. For example, moving a part whose parent
                    // component already is the target assembly fails.
                    restructureSettingsValid = sourceInstance != null &&
                                                targetAssembly != null &&
                                                sourceParent != null &&
                                                sourceParent.DagComponent != targetAssembly &&
                                                !(newSettings.RestructureType == RestructureType.MoveAndComment &&
                                                  sourceParent == targetObject.Occurrence) &&
                                                restructureProductCmd.IsLegalMoveInstanceToAssembly(sourceInstance,
                                                    targetAssembly);
                }
            }
            return restructureSettingsValid;
        }

        private static bool ValidateCreateAssembly(ITreeObject sourceObject)
        {
            // && binds tighter than ||, so this reads as (non-null and assembly) or root; for a
            // null source the is-check is false.
            return sourceObject != null && sourceObject.CadEntityType == EntityType.OCC_ASSEMBLY ||
                   sourceObject is RootAssemblyOccurrenceTreeObject;
        }

        private static bool ValidateDeepCopyInPlace(ITreeObject selectedInstance)
        {
            // Deep copy in place needs a selection, and that selection cannot be the root tree
            // object.
            return selectedInstance != null &&
                   !(selectedInstance is RootAssemblyOccurrenceTreeObject);
        }

        /// <summary>
        /// Each flag is get-only and set once in the constructor, so the object is a fixed snapshot
        /// of one comparison.
        /// </summary>
        public bool SettingsAreDifferent { get; }
        public bool SettingsAreValid { get; }
        public bool RestructureOptionAdded { get; }
        public bool CollapseOptionChanged { get; }
        public bool RestructureOptionChanged { get; }
        public bool ReferencedPartChanged { get; }
        public bool RestructuringApplied { get; }
        public bool SourceLocationDoesNotMatchTargetLocation { get; }
    }
}
