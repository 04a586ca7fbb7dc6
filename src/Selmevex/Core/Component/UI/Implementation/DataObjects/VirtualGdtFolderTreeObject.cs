/*
 * Defines a virtual folder node labelled "GD&T" under a parent tree object, typed as the GD&T
 * entity. With base image index 9, it shows image 9, 10 or 11 depending on visibility.
 */
using System.ComponentModel;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class VirtualGdtFolderTreeObject : VirtualFolderTreeObject
    {
        public VirtualGdtFolderTreeObject(ITreeObject parentTreeObject, int id, ISynchronizeInvoke uiObject) : base(parentTreeObject, id, uiObject, 9)
        {
            // Nothing to do
        }

        public override EntityType CadEntityType => EntityType.igGdt;
        public override string DisplayName => "GD&T";
    }
}
