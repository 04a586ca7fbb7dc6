/*
 * Presents the product's root assembly occurrence in the component tree, built with base image
 * index 0 and always shown under the fixed published name "Root".
 */
using System.ComponentModel;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class RootAssemblyOccurrenceTreeObject : AssemblyOccurrenceTreeObject
    {
        public RootAssemblyOccurrenceTreeObject(
            ICadAssemblyOccurrence cadAssemblyOccurrence,  
            ISynchronizeInvoke uiObject)
            : base(cadAssemblyOccurrence, 0, uiObject)
        {
        }

        public override string DisplayName
        {
            get { return PublishedName; }
        }

        public override string PublishedName
        {
            get { return "Root"; }
        }
    }
}
