/*
 * Supports the component explorer's editing UI: it works out reorganize settings for tree nodes,
 * gathers attribute edits per object type, merges field values across many items and picks a
 * sticker image and action flag for each command type. ReorganizeSettingsMapper first turns a
 * script document into a map from entity id to restructure args. Then, for each tree node, it
 * reads that map into a fresh settings object, resolving fingerprints against the product its
 * delegate returns. SetAttributesDataWrapper creates the data for an object type on its first
 * write and raises DataChanged after every change. SettingsCombiner keeps the first value of each
 * named field and marks the field as conflicted when a later value differs.
 */
namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Selmevex.Core.Component.UI.Interfaces;
	using Selmevex.Core.Component.UI.Interfaces.DataObjects;
	using Selmevex.Core.Framework.CommandSets;
	using Selmevex.Core.Framework.Documents;
	using Selmevex.Core.Framework.Documents.Script;
	using Selmevex.Core.Framework.Utility;
	using DynamicObjectModel = Selmevex.Core.Framework.DynamicObjectModel;

	/// <summary>
	/// Works in two stages: callers build the entity-id map once with
	/// BuildEntityIdToRestructureArgMap, then pass that map to GetSettingsForTreeObject for each
	/// tree node.
	/// </summary>
	public class ReorganizeSettingsMapper : IReorganizeSettingsMapper
	{
		/// <summary>
		/// Invoked on every lookup in the Set* helpers, so fingerprints resolve against whatever
		/// product the delegate returns when the action is processed.
		/// </summary>
		private readonly Func<ICadProduct> getProductFunc;

		public ReorganizeSettingsMapper(Func<ICadProduct> getProductFunc)
		{
			this.getProductFunc = getProductFunc;
		}

		/// <summary>
		/// Create and return a dictionary of all assembly restructures that have been applied to this assembly.
		/// The key in the dictionary is the id of the assembly (or part) that was the target of the restructure,
		/// while the value is the restructure argument.
		/// </summary>
		/// <param name="cadScriptDocument">
		/// Script document that contains all the command arguments
		/// to use to create the entity id to restructure arg map.
		/// </param>
		/// <param name="cadProduct">The cad product to use.</param>
		/// <returns>A map of entity id to restructure arg associated with that entity.</returns>
		public Dictionary<int, List<IFingerprintBasedArgs>> BuildEntityIdToRestructureArgMap(ICadScriptDocument cadScriptDocument, ICadProduct cadProduct)
		{
			// The map is created before the null check, so callers always get a dictionary, which
			// is empty when there is no product.
			Dictionary<int, List<IFingerprintBasedArgs>> entityIdToRestructureArgsMap = new Dictionary<int, List<IFingerprintBasedArgs>>();

			if (cadProduct == null)
			{
				return entityIdToRestructureArgsMap;
			}

			// Only the first command with each name is read. Both commands feed the same map, so
			// an entity touched by both has its restructure args ahead of its collapse args in its
			// list.
			ICommand restructureProdCmd = cadScriptDocument.FindFirstCommandWithName("RestructureProductCmd");
			if (restructureProdCmd != null)
			{
				PopulateEntityIdToRestructureArgMapForCommand(cadProduct, (IRestructureProductCmd)restructureProdCmd, entityIdToRestructureArgsMap);
			}

			ICommand collapseAssemblyCmd = cadScriptDocument.FindFirstCommandWithName("CollapseAssemblyCmd");
			if (collapseAssemblyCmd != null)
			{
				PopulateEntityIdToRestructureArgMapForCommand(cadProduct, (IRestructureProductCmd)collapseAssemblyCmd, entityIdToRestructureArgsMap);
			}

			return entityIdToRestructureArgsMap;
		}

		/// <summary>
		/// Appends each arg of the command to the list of the entity its fingerprint resolves to in
		/// the product. For example, two args that both resolve to entity 7 leave dict[7] holding
		/// both, in command order.
		/// </summary>
		private static void PopulateEntityIdToRestructureArgMapForCommand(ICadProduct cadProduct, IRestructureProductCmd cmd, Dictionary<int, List<IFingerprintBasedArgs>> dict)
		{
			foreach (ICommandArgs commandArg in cmd.CommandArgsList)
			{
				IRestructureProductCmdArgs restructureArgs = (IRestructureProductCmdArgs)commandArg;
				// Args whose fingerprint finds no entity in the product are dropped.
				ICadEntity entity = cadProduct.FindEntityByFingerprint(restructureArgs.Fingerprint);
				if (entity != null)
				{
					List<IFingerprintBasedArgs> listForThisEntity;

					// TryGetValue leaves the list null when the id is absent, which is how the
					// first arg for an entity is detected.
					dict.TryGetValue(entity.Id, out listForThisEntity);

					if (listForThisEntity == null)
					{
						listForThisEntity = new List<IFingerprintBasedArgs>() { restructureArgs };
						dict.Add(entity.Id, listForThisEntity);
					}
					else
					{
						listForThisEntity.Add(restructureArgs);
					}
				}
			}
		}

		/// <summary>
		/// The map must come from BuildEntityIdToRestructureArgMap. A null tree object yields the
		/// default settings unchanged.
		/// </summary>
		public IReorganizeSettings GetSettingsForTreeObject(ITreeObject treeObject, Dictionary<int, List<IFingerprintBasedArgs>> entityIdToRestructureArgsMap)
		{
			// Start with a new default set of settings.
			ReorganizeSettings reorganizeSettings = DefaultReorganizeSettings;

			if (treeObject != null)
			{
				ICoreFingerprint newComponentFP = null;

				// Args are looked up by the node's occurrence instance, or by its data object for
				// the root, while the collapse flag below is looked up by the node's component.
				IEnumerable<IFingerprintBasedArgs> argList = GetInstanceArgList(treeObject, entityIdToRestructureArgsMap);

				// If there is an assembly state arg list associated with this entity, then we need to examine the
				// restructure args and update the settings accordingly.
				SetCollapseAssembly(reorganizeSettings, treeObject, entityIdToRestructureArgsMap);
				// Args apply in list order, so a later action overwrites RestructureType and
				// SourceLocation set by an earlier one. Actions that map to None, such as
				// CollapseAssembly or ChangeInstanceReferencedPart, leave those fields as they
				// were.
				if (argList != null)
				{
					foreach (IRestructureProductCmdArgs args in argList)
					{
						// Convert the restructure action to one of our reorganize product types.
						RestructureType rType = MapRestructureAction(args.RestuctureAction);

						if (rType != RestructureType.None)
						{
							reorganizeSettings.RestructureType = rType;
							ProcessRestructureAction(reorganizeSettings, args);
						}

						// A reference change maps to None, so it is only caught here. If there are
						// several, the last one's new component fingerprint is used.
						if (args.RestuctureAction == ERestructureAction.ChangeInstanceReferencedPart)
						{
							newComponentFP = args.ChangeInstanceReference_NewComponentFP;
						}
					}
				}

				// If change reference didn't actually happen, no need to waste time with the lookup
				if (newComponentFP != null)
				{
					// Both branches overwrite any ReferencedPart the Set* helpers stored during
					// the loop. ReferencedPartChanged is what tells a changed reference from the
					// node's own component.
					reorganizeSettings.ReferencedPart = newComponentFP;
					reorganizeSettings.ReferencedPartChanged = true;
				}
				else
				{
					// Otherwise, there's no opportunity for confusion, so just use the current name.
					reorganizeSettings.ReferencedPart = GetComponentSignature(treeObject);
					reorganizeSettings.ReferencedPartChanged = false;
				}
			}

			return reorganizeSettings;
		}

		/// <summary>
		/// Queries the script document directly instead of a prebuilt map. It returns the original
		/// component fingerprint from the first ChangeInstanceReferencedPart arg, or null when
		/// there is no such arg or its original component is null.
		/// </summary>
		public ICoreFingerprint GetOriginalReferenceFingerprintForInstance(ICadInstance cadInstance, ICadScriptDocument cadScriptDocument, ICadProduct cadProduct)
		{
			IEnumerable<IFingerprintBasedArgs> argList = GetInstanceArgList(cadInstance, cadScriptDocument, cadProduct);
			if (argList != null)
			{
				foreach (IRestructureProductCmdArgs args in argList)
				{
					if (args != null && args.RestuctureAction == ERestructureAction.ChangeInstanceReferencedPart)
					{
						ICadInstance inst;
						ICadDagComponent userDesignatedMasterComponent, originalComponent;
						args.QueryChangeInstanceReference(out inst, out userDesignatedMasterComponent, out originalComponent);
						return originalComponent?.Fingerprint;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// An expression-bodied property, so each access builds a new object; settings mutated for
		/// one tree node never leak into another.
		/// </summary>
		private static ReorganizeSettings DefaultReorganizeSettings => new ReorganizeSettings
		{
			RestructureType = RestructureType.None,
			CollapseAssembly = null,
			SourceLocation = null,
			ReferencedPart = null,
			ReferencedPartChanged = false,
		};

		/// <summary>
		/// Only reached when MapRestructureAction returned a type other than None, so the five
		/// cases match exactly the mapped actions.
		/// </summary>
		private void ProcessRestructureAction(IReorganizeSettings settings, IRestructureProductCmdArgs args)
		{
			switch (args.RestuctureAction)
			{
				case ERestructureAction.CreateInstance:
					this.SetCreateInstance(settings, args);
					break;
				case ERestructureAction.MoveInstanceToAssembly:
					this.SetMoveInstance(settings, args);
					break;

				case ERestructureAction.CopyInstanceToAssembly:
					this.SetShallowCopy(settings, args);
					break;
				case ERestructureAction.CopyPart:
					this.SetCopyPart(settings, args);
					break;
				case ERestructureAction.CopyAssembly:
					this.SetCopyAssembly(settings, args);
					break;
			}

			return;
		}

		/// <summary>
		/// SourceLocation becomes the source assembly's first occurrence. It is null when the
		/// fingerprint resolves to nothing or the assembly has no occurrences.
		/// </summary>
		private void SetCopyAssembly(IReorganizeSettings settings, IRestructureProductCmdArgs args)
		{
			ICadAssembly cadAssm = getProductFunc().FindAssemblyByFingerprint(args.CopyAssembly_SourceAssemblyFP);
			settings.SourceLocation = cadAssm != null ? cadAssm.Occurrences.FirstOrDefault() : null;
		}

		private void SetCopyPart(IReorganizeSettings settings, IRestructureProductCmdArgs args)
		{
			ICadPart cadPart = getProductFunc().FindPartByFingerprint(args.CopyPart_SourcePartFP);
			settings.SourceLocation = cadPart != null ? cadPart.Occurrences.FirstOrDefault() : null;
		}

		/// <summary>
		/// A copy instance reads two instances: the source gives SourceLocation through its first
		/// instance occurrence, and the destination instance gives ReferencedPart through its
		/// referenced entity.
		/// </summary>
		private void SetShallowCopy(IReorganizeSettings settings, IRestructureProductCmdArgs args)
		{
			ICadProduct cadProd = getProductFunc();

			ICadInstance cadInst = cadProd.FindInstanceByFingerprint(args.CopyInstanceToAssembly_SourceInstanceFP);
			settings.SourceLocation = cadInst != null ? cadInst.InstanceOccurrences.FirstOrDefault() : null;

			ICadInstance masterPartInst = cadProd.FindInstanceByFingerprint(args.CopyInstanceToAssembly_DestinationInstanceFP);
			settings.ReferencedPart = (masterPartInst != null) ? masterPartInst.ReferencedEntity.Fingerprint : null;
		}

		/// <summary>
		/// SourceLocation comes from the source assembly and ReferencedPart from the moved
		/// instance's referenced entity; each is null if its lookup fails.
		/// </summary>
		private void SetMoveInstance(IReorganizeSettings settings, IRestructureProductCmdArgs args)
		{
			ICadProduct cadProd = getProductFunc();

			ICadAssembly cadAssm = cadProd.FindAssemblyByFingerprint(args.MoveInstanceToAssembly_SourceAssemblyFP);
			settings.SourceLocation = cadAssm != null ? cadAssm.Occurrences.FirstOrDefault() : null;

			ICadInstance cadInst = cadProd.FindInstanceByFingerprint(args.MoveInstanceToAssembly_InstanceFP);
			settings.ReferencedPart = (cadInst != null) ? cadInst.ReferencedEntity.Fingerprint : null;
		}

		/// <summary>
		/// SourceLocation is taken from the destination assembly here, while ReferencedPart is
		/// copied straight from the args without a product lookup.
		/// </summary>
		private void SetCreateInstance(IReorganizeSettings settings, IRestructureProductCmdArgs args)
		{
			ICadAssembly cadAssm = getProductFunc().FindAssemblyByFingerprint(args.CreateInstance_DestinationAssemblyFP);
			settings.SourceLocation = cadAssm != null ? cadAssm.Occurrences.FirstOrDefault() : null;

			settings.ReferencedPart = args.CreateInstance_SourceComponentFP;
		}

		/// <summary>
		/// Replaces the default null with true when any arg stored under the node's component id is
		/// a CollapseAssembly action, and with false otherwise.
		/// </summary>
		private static void SetCollapseAssembly(IReorganizeSettings settings, ITreeObject treeObject, IDictionary<int, List<IFingerprintBasedArgs>> entityIdToRestructureArgMap)
		{
			ICadAssembly cadAssembly = treeObject.Component as ICadAssembly;
			ICadPart cadPart = treeObject.Component as ICadPart;
			// An assembly wins over a part; for any other component type both casts give null.
			ICadDagComponent component = (ICadDagComponent)cadAssembly ?? cadPart;

			settings.CollapseAssembly = GetArgsFromEntityMap(component, entityIdToRestructureArgMap)
				.Any(arg => ((IRestructureProductCmdArgs)arg).RestuctureAction == ERestructureAction.CollapseAssembly);
		}

		/// <summary>
		/// Overload used by GetOriginalReferenceFingerprintForInstance; it asks the script document
		/// for the arg list instead of reading the map.
		/// </summary>
		private static IEnumerable<IFingerprintBasedArgs> GetInstanceArgList(ICadEntity cadEntity, ICadScriptDocument cadScriptDocument,
			ICadProduct cadProduct)
		{
			return cadScriptDocument.GetCommandArgsForCommandTypeAndEntity(ECadCommandType.RestructureProductWhole, cadEntity,
				cadProduct);
		}

		private static IEnumerable<IFingerprintBasedArgs> GetInstanceArgList(ITreeObject treeObject, IDictionary<int, List<IFingerprintBasedArgs>> entityIdToRestructureArgsMap)
		{
			ICadEntity cadEntity;
			// The root assembly node uses its DataObject as the entity; every other node uses its
			// occurrence's instance.
			if (treeObject is RootAssemblyOccurrenceTreeObject)
			{
				cadEntity = treeObject.DataObject as ICadEntity;
			}
			else
			{
				cadEntity = treeObject.OccurrenceInstance;
			}

			return GetArgsFromEntityMap(cadEntity, entityIdToRestructureArgsMap);
		}

		private static IEnumerable<IFingerprintBasedArgs> GetArgsFromEntityMap(ICadEntity cadEntity, IDictionary<int, List<IFingerprintBasedArgs>> entityIdToRestructureArgsMap)
		{
			List<IFingerprintBasedArgs> list;
			entityIdToRestructureArgsMap.TryGetValue(cadEntity.Id, out list);
			// Returns an empty list rather than null, so callers can enumerate or call Any without
			// a null check.
			return list ?? new List<IFingerprintBasedArgs>(0);
		}

		/// <summary>
		/// Virtual so subclasses can supply another fingerprint; it gives null when the node or its
		/// component is null.
		/// </summary>
		protected virtual ICoreFingerprint GetComponentSignature(ITreeObject treeObject)
		{
			return treeObject != null && treeObject.Component != null ? treeObject.Component.Fingerprint : null;
		}

		/// <summary>
		/// For example, CopyPart and CopyAssembly both map to DeepCopy, and any unlisted action
		/// maps to None.
		/// </summary>
		private static RestructureType MapRestructureAction(ERestructureAction restructureAction)
		{
			switch (restructureAction)
			{
				case ERestructureAction.MoveInstanceToAssembly:
					return RestructureType.Move;
				case ERestructureAction.CopyInstanceToAssembly:
					return RestructureType.Copy;
				case ERestructureAction.CreateInstance:
					return RestructureType.Add;

				case ERestructureAction.CopyPart:
				case ERestructureAction.CopyAssembly:
					return RestructureType.DeepCopy;

				default:
					return RestructureType.None;
			}
		}
	}

	/// <summary>
	/// Holds the attribute edits for each object type, creates that type's data on its first write
	/// and raises DataChanged after each mutation.
	/// </summary>
	public class SetAttributesDataWrapper : ISetAttributesDataWrapper, ICloneable
	{
		/// <summary>
		/// One entry per object type id; entries are added but never removed here.
		/// </summary>
		readonly Dictionary<DynamicObjectModel.DynamicObjectTypeId, ISetAttributesData> allData = new Dictionary<DynamicObjectModel.DynamicObjectTypeId, ISetAttributesData>();

		public event EventHandler<EventArgs> DataChanged;

		/// <summary>
		/// Each value must implement ICloneable or the cast throws. The clone starts with no
		/// DataChanged subscribers and with DeletedAttributesDirty false.
		/// </summary>
		public object Clone()
		{
			SetAttributesDataWrapper newWrapper = new SetAttributesDataWrapper();
			foreach (KeyValuePair<DynamicObjectModel.DynamicObjectTypeId, ISetAttributesData> data in allData)
			{
				newWrapper.AddData(data.Key, (ISetAttributesData)((ICloneable)data.Value).Clone());
			}
			return newWrapper;
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key; Clone is the only caller here and copies keys
		/// that are already distinct.
		/// </summary>
		void AddData(DynamicObjectModel.DynamicObjectTypeId objectTypeId, ISetAttributesData data)
		{
			allData.Add(objectTypeId, data);
		}

		/// <summary>
		/// Return the set attributes data for the given object type id, or null if none exists.
		/// Does not add the data if none exists, <see cref="GetDataAddAsNeeded"/> does that.
		/// </summary>
		/// <param name="objectTypeId"></param>
		/// <returns></returns>
		public ISetAttributesData GetData(DynamicObjectModel.DynamicObjectTypeId objectTypeId)
		{
			ISetAttributesData setData;
			allData.TryGetValue(objectTypeId, out setData);
			return setData;
		}

		/// <summary>
		/// Return the set attributes data corresponding to the given object type id,
		/// or create a new one if none exists, add it to the collection, and return a reference.
		/// </summary>
		/// <param name="objectTypeId"></param>
		/// <returns></returns>
		private ISetAttributesData GetDataAddAsNeeded(DynamicObjectModel.DynamicObjectTypeId objectTypeId)
		{
			ISetAttributesData setData = GetData(objectTypeId);
			if (setData == null)
			{
				// Created even when the caller is removing a deleted attribute or only setting the
				// delete mode.
				setData = new SetAttributesData();
				allData.Add(objectTypeId, setData);
			}

			return setData;
		}

		/// <summary>
		/// Exposes the live dictionary, so adding an entry while a caller enumerates it makes that
		/// enumeration throw.
		/// </summary>
		public IEnumerable<KeyValuePair<DynamicObjectModel.DynamicObjectTypeId, ISetAttributesData>> AllData => allData;

		/// <summary>
		/// Summed across all object types; zero when there are no entries.
		/// </summary>
		public int AttributeValueCount => allData.Values.Sum(data => data.AttributeValueCount);

		public int DeletedAttributeCount => allData.Values.Sum(data => data.DeletedAttributeCount);

		/// <summary>
		/// Set by the three deletion-related methods but not by AddOrUpdateAttributeValue; nothing
		/// in this class sets it back to false.
		/// </summary>
		public bool DeletedAttributesDirty { get; set; }

		public void AddOrUpdateAttributeValue(DynamicObjectModel.DynamicObjectTypeId objectTypeId, ModifiedAttributeValue modifiedAttributeValue)
		{
			GetDataAddAsNeeded(objectTypeId).AddOrUpdateAttributeValue(modifiedAttributeValue);

			// Raised synchronously after the change is stored, so handlers see the updated data.
			if (DataChanged != null)
			{
				DataChanged(this, new EventArgs());
			}
		}

		public void AddDeletedAttribute(DynamicObjectModel.DynamicObjectTypeId objectTypeId, DynamicObjectModel.LateBindingAttributeId lateBindingAttributeId)
		{
			GetDataAddAsNeeded(objectTypeId).AddOrUpdateDeletedAttribute(lateBindingAttributeId);
			DeletedAttributesDirty = true;

			if (DataChanged != null)
			{
				DataChanged(this, new EventArgs());
			}
		}

		public void RemoveDeletedAttribute(DynamicObjectModel.DynamicObjectTypeId objectTypeId, DynamicObjectModel.LateBindingAttributeId lateBindingAttributeId)
		{
			GetDataAddAsNeeded(objectTypeId).RemoveDeletedAttribute(lateBindingAttributeId);

			DeletedAttributesDirty = true;

			if (DataChanged != null)
			{
				DataChanged(this, new EventArgs());
			}
		}

		public void SetAttributeDeleteMode(DynamicObjectModel.DynamicObjectTypeId objectTypeId, AttributeDeleteMode mode)
		{
			GetDataAddAsNeeded(objectTypeId).DeleteAttributesMode = mode;

			DeletedAttributesDirty = true;

			if (DataChanged != null)
			{
				DataChanged(this, new EventArgs());
			}
		}
	}

	/// <summary>
	/// Merges values reported for named fields across many items. Fields are declared fluently, as
	/// in CreateNewCombiner.WithField("a", typeof(int)).And.WithField(...), then each item's values
	/// are fed to ProcessFieldValue and read back with GetValue.
	/// </summary>
	public class SettingsCombiner
	{
		/// <summary>
		/// Keyed by field name; a field that was never declared throws when it is read or written.
		/// </summary>
		private readonly Dictionary<string, FieldInfo> fieldMap = new Dictionary<string, FieldInfo>();

		/// <summary>
		/// Private, so instances come only from CreateNewCombiner, which builds a new one on each
		/// access.
		/// </summary>
		private SettingsCombiner()
		{
			//Do Nothing.
		}

		public static SettingsCombiner CreateNewCombiner => new SettingsCombiner();

		/// <summary>
		/// Returns the same instance and changes nothing; it only lets declaration calls chain.
		/// </summary>
		public SettingsCombiner And => this;

		/// <summary>
		/// Declaring the same field name twice makes Dictionary.Add throw.
		/// </summary>
		public SettingsCombiner WithField(string fieldName, Type fieldType)
		{
			fieldMap.Add(fieldName, new FieldInfo(fieldType));
			return this;
		}

		/// <summary>
		/// For example, feeding 3, 3 and then 4 to an int field stores 3, matches the second 3 and
		/// marks a conflict on the 4. The conflict is never cleared.
		/// </summary>
		public void ProcessFieldValue<T>(string fieldName, T value)
		{
			// T must equal the declared type exactly, so a string passed to a field declared as
			// object throws.
			if (typeof(T) != GetFieldType(fieldName))
			{
				throw new ArgumentException("Type mismatch", "value");
			}

			// The first value is stored even when it is null, and it still counts as initialized.
			if (OriginalValueNotInitialized(fieldName))
			{
				InitializeOriginalValue(fieldName, value);
				return;
			}

			if (ValueDoesNotMatchOriginal(fieldName, value))
			{
				SetConflictForField(fieldName);
			}
		}

		public bool HasConflict(string fieldName)
		{
			return fieldMap[fieldName].HasConflict;
		}

		/// <summary>
		/// True when at least one declared field has a conflict; false when there are no fields.
		/// </summary>
		public bool HasAnyConflict => fieldMap.Keys.Any(fieldName => HasConflict(fieldName));

		/// <summary>
		/// Returns defaultValue when the field has a conflict or has received no value yet;
		/// otherwise it returns the first value cast to T.
		/// </summary>
		public T GetValue<T>(string fieldName, T defaultValue)
		{
			if (HasConflict(fieldName))
			{
				return defaultValue;
			}

			FieldInfo fieldInfo = fieldMap[fieldName];
			if (!fieldInfo.InitializedFirstValue)
			{
				return defaultValue;
			}

			return (T)(fieldInfo.FirstValue);
		}

		private void SetConflictForField(string fieldName)
		{
			fieldMap[fieldName].HasConflict = true;
		}

		/// <summary>
		/// Null followed by null matches. Null followed by 5 conflicts, and so does 5 followed by
		/// null, because Equals(null) is false. Boxed values compare by Equals, so 3 matches 3.
		/// </summary>
		private bool ValueDoesNotMatchOriginal<T>(string fieldName, T value)
		{
			object firstValue = fieldMap[fieldName].FirstValue;
			if (firstValue == null && value == null)
			{
				return false;
			}

			if (firstValue == null)
			{
				return true;
			}

			return !firstValue.Equals(value);
		}

		private void InitializeOriginalValue<T>(string fieldName, T value)
		{
			fieldMap[fieldName].FirstValue = value;
		}

		private bool OriginalValueNotInitialized(string fieldName)
		{
			return !fieldMap[fieldName].InitializedFirstValue;
		}

		private Type GetFieldType(string fieldName)
		{
			FieldInfo fieldInfo;
			if (fieldMap.TryGetValue(fieldName, out fieldInfo))
			{
				return fieldInfo.FieldType;
			}

			throw new ApplicationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Field name '{0}' not found.", fieldName));
		}

		/// <summary>
		/// Per-field state: the declared type, the first value received and a conflict flag.
		/// </summary>
		[System.Reflection.Obfuscation(Exclude = true)]
		private class FieldInfo
		{
			private object firstValue;

			public FieldInfo(Type fieldType)
			{
				FieldType = fieldType;
			}

			public bool HasConflict { get; set; }

			public bool InitializedFirstValue { get; private set; }

			/// <summary>
			/// Setting the value, even to null, is what marks the field as initialized.
			/// </summary>
			public object FirstValue
			{
				get => firstValue;
				set
				{
					firstValue = value;
					InitializedFirstValue = true;
				}
			}

			public Type FieldType { get; }
		}
	}

	/// <summary>
	/// Maps command types to the explorer's sticker image index and action flag. The two maps cover
	/// different command sets; for example, only the flag map lists RestructureProduct and
	/// SetComponentAllowedStates.
	/// </summary>
	public static class StickerHelpers
	{
		/// <summary>
		/// Any command type not listed throws ArgumentOutOfRangeException.
		/// </summary>
		public static int GetStickerImageIndexFromCommandType(ECadCommandType commandType)
		{
			switch (commandType)
			{
				// Attribute Set Commands
				case ECadCommandType.SetAssemblyStateComponentAttributes:
				case ECadCommandType.SetAssemblyStateComponentAttributesAttribute:
				case ECadCommandType.SetAssemblyStateInstanceAttributes:
				case ECadCommandType.SetAssemblyStateInstanceAttributesAttribute:
					return (int)ExplorerImages.SetAttributesSticker;
				// Set Suppression
				case ECadCommandType.SetAssemblyStateSuppression:
					return (int)ExplorerImages.SuppressSticker;
				// Set Representation
				case ECadCommandType.SetAssemblyStateRepresentation:
					return (int)ExplorerImages.ExplicitSticker;
				// Reorganize Command
				case ECadCommandType.RestructureProductInstanceComponents:
					return (int)ExplorerImages.ReorganizeSticker;
				// Replace Command
				case ECadCommandType.ReplaceAssemblyComponentWithPart:
				case ECadCommandType.ReplaceAssemblyComponentWithAssembly:
					return (int)ExplorerImages.ReplaceSticker;
				// Rename Command
				case ECadCommandType.SetComponentNames:
				case ECadCommandType.SetComponentNamesAttribute:
				case ECadCommandType.SetInstanceNames:
					return (int)ExplorerImages.RenameSticker;
			}

			throw new ArgumentOutOfRangeException(nameof(commandType));
		}

		/// <summary>
		/// Unlisted command types get ActionFlags.None, the same value the rename cases return
		/// explicitly.
		/// </summary>
		public static ActionFlags GetActionFlagFromCommandType(ECadCommandType commandType)
		{
			switch (commandType)
			{
				// Attribute Set Commands
				case ECadCommandType.SetAssemblyStateComponentAttributes:
				case ECadCommandType.SetAssemblyStateComponentAttributesAttribute:
				case ECadCommandType.SetAssemblyStateInstanceAttributes:
				case ECadCommandType.SetAssemblyStateInstanceAttributesAttribute:
					return ActionFlags.SetAttributes;
				// Replace Command
				case ECadCommandType.ReplaceAssemblyComponentWithPart:
				case ECadCommandType.ReplaceAssemblyComponentWithAssembly:
					return ActionFlags.Replace;
				// Reorganize Command
				case ECadCommandType.RestructureProduct:
					return ActionFlags.Reorganize;
				// Representation Command
				case ECadCommandType.SetAssemblyStateRepresentation:
					return ActionFlags.SetRepresentation;
				// Suppress Command
				case ECadCommandType.SetAssemblyStateSuppression:
					return ActionFlags.Suppress;
				// Rename Command
				case ECadCommandType.SetComponentNames:
				case ECadCommandType.SetComponentNamesAttribute:
				case ECadCommandType.SetInstanceNames:
				case ECadCommandType.SetComponentAllowedStates:
					return ActionFlags.None;
			}

			return ActionFlags.None;
		}
	}
}
