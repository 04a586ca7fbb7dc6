/*
 * Contract for the attribute edits of one object type: counts, delete mode, adding or replacing a
 * value, and marking or unmarking an attribute id as deleted.
 */
using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.DynamicObjectModel;

namespace Selmevex.Core.Component.UI.Interfaces
{
    public interface ISetAttributesData
    {
        int AttributeValueCount { get; }

        int DeletedAttributeCount { get; }

        AttributeDeleteMode DeleteAttributesMode { get; set; }

        void AddOrUpdateAttributeValue(ModifiedAttributeValue modifiedAttributeValue);

        void AddOrUpdateDeletedAttribute(LateBindingAttributeId lateBindingAttributeId);

        void RemoveDeletedAttribute(LateBindingAttributeId lateBindingAttributeId);
    }
}
