/*
 * Settings for one restructure of a component: the restructure type, the source location, a
 * nullable collapse flag and a referenced part fingerprint.
 */
using Selmevex.Core.Framework.Documents;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public interface IReorganizeSettings
    {
        RestructureType RestructureType { get; set; }

        ICadComponentOccurrence SourceLocation { get; set; }

        bool? CollapseAssembly { get; set; }

        ICoreFingerprint ReferencedPart { get; set; }
    }
}
