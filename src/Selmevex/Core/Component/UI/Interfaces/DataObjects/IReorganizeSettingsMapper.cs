/*
 * Maps restructure arguments from a script document onto explorer tree rows. One call builds a
 * dictionary from entity id to that entity's restructure arguments for a product. That dictionary
 * is then passed to the per-row lookup, so it can be built once and reused across many rows. A
 * third call finds the reference fingerprint recorded for an instance.
 */
using System.Collections.Generic;

using Selmevex.Core.Framework.CommandSets;
using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Documents.Script;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public interface IReorganizeSettingsMapper
    {
        Dictionary<int, List<IFingerprintBasedArgs>> BuildEntityIdToRestructureArgMap(ICadScriptDocument cadScriptDocument, ICadProduct cadProduct);

        IReorganizeSettings GetSettingsForTreeObject(ITreeObject treeObject, Dictionary<int, List<IFingerprintBasedArgs>> entityIdToRestructureArgsMap);

        ICoreFingerprint GetOriginalReferenceFingerprintForInstance(ICadInstance cadInstance, ICadScriptDocument cadScriptDocument, ICadProduct cadProduct);
    }
}
