/*
 * Defines a virtual folder node labelled "Views" under a parent tree object, typed as the views
 * collection entity. With base image index 12, it shows image 12, 13 or 14 depending on
 * visibility.
 */
using System.ComponentModel;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class VirtualViewsFolderTreeObject : VirtualFolderTreeObject
    {
        public VirtualViewsFolderTreeObject(ITreeObject parentTreeObject, int id, ISynchronizeInvoke uiObject) :
            base(parentTreeObject, id, uiObject, 12)
        {
            // Nothing to do
        }

        public override EntityType CadEntityType => EntityType.igViews;
        public override string DisplayName => "Views";
    }
}
