/*
 * Defines a virtual folder node labelled "Bodies" under a parent tree object, typed as surface
 * bodies. Its base image index is 15, the same value the supplemental geometry folder passes.
 */
using System.ComponentModel;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class VirtualBodiesFolderTreeObject : VirtualFolderTreeObject
    {
        public VirtualBodiesFolderTreeObject(ITreeObject parentTreeObject, int id, ISynchronizeInvoke uiObject) :
            base(parentTreeObject, id, uiObject, 15)
        {
            // Nothing to do
        }

        public override EntityType CadEntityType => EntityType.igSurfaceBody;
        public override string DisplayName => "Bodies";
    }
}
