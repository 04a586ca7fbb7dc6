/*
 * Collects the attribute edits for one object type: modified values keyed by attribute id, a set
 * of attribute ids marked deleted, and a delete mode. The two collections are independent, so one
 * id can hold both a new value and a deletion mark. Clone copies all three into a new instance.
 */
using System;
using System.Collections.Generic;

using Selmevex.Core.Component.UI.Interfaces;
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class SetAttributesData : ISetAttributesData, ICloneable
    {
        private readonly Dictionary<LateBindingAttributeId, ModifiedAttributeValue> attributeValues = new Dictionary<LateBindingAttributeId, ModifiedAttributeValue>();
        private readonly HashSet<LateBindingAttributeId> deletedAttributes = new HashSet<LateBindingAttributeId>();

        /// <summary>
        /// This is a read-only view of the live dictionary, so callers cannot add entries but do
        /// see later changes.
        /// </summary>
        public IReadOnlyDictionary<LateBindingAttributeId, ModifiedAttributeValue> AttributeValues => attributeValues;

        public int AttributeValueCount => attributeValues.Count;

        public int DeletedAttributeCount => deletedAttributes.Count;

        public AttributeDeleteMode DeleteAttributesMode { get; set; }

        public void AddOrUpdateAttributeValue(ModifiedAttributeValue modifiedAttributeValue)
        {
            // The indexer assignment replaces any earlier value with the same AttributeId, so
            // there is at most one entry per id.
            attributeValues[modifiedAttributeValue.AttributeId] = modifiedAttributeValue;
        }

        public void AddOrUpdateDeletedAttribute(LateBindingAttributeId lateBindingAttributeId)
        {
            // HashSet.Add ignores an id that is already present, and Remove below does nothing for
            // an id that is absent.
            deletedAttributes.Add(lateBindingAttributeId);
        }

        public void RemoveDeletedAttribute(LateBindingAttributeId lateBindingAttributeId)
        {
            deletedAttributes.Remove(lateBindingAttributeId);
        }

        public object Clone()
        {
            // The clone gets its own collections, so adding or removing entries in one instance
            // leaves the other unchanged.
            var clone = new SetAttributesData { DeleteAttributesMode = DeleteAttributesMode };
            foreach (var attributeValue in attributeValues.Values)
            {
                clone.AddOrUpdateAttributeValue(attributeValue);
            }

            clone.deletedAttributes.UnionWith(deletedAttributes);
            return clone;
        }
    }
}
