/*
 * Groups attribute edit sets by dynamic object type. GetData returns the set for one type id, and
 * AllData enumerates every type with its set. Each edit method takes the type id first, followed
 * by the same arguments as ISetAttributesData. Subscribers learn of changes through DataChanged,
 * and DeletedAttributesDirty is a flag that callers can both read and set.
 */
using System;
using System.Collections.Generic;

using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.UI.Interfaces
{
    public interface ISetAttributesDataWrapper
    {
        event EventHandler<EventArgs> DataChanged;

        ISetAttributesData GetData(DynamicObjectTypeId objectTypeId);

        IEnumerable<KeyValuePair<DynamicObjectTypeId, ISetAttributesData>> AllData { get; }

        int AttributeValueCount { get; }

        int DeletedAttributeCount { get; }

        bool DeletedAttributesDirty { get; set; }

        void AddOrUpdateAttributeValue(DynamicObjectTypeId objectTypeId, ModifiedAttributeValue modifiedAttributeValue);

        void AddDeletedAttribute(DynamicObjectTypeId objectTypeId, LateBindingAttributeId lateBindingAttributeId);

        void RemoveDeletedAttribute(DynamicObjectTypeId objectTypeId, LateBindingAttributeId lateBindingAttributeId);

        void SetAttributeDeleteMode(DynamicObjectTypeId objectTypeId, AttributeDeleteMode mode);
    }
}
