/*
 * Defines a virtual folder node labelled "2D Overlay Annotations" under a parent tree object,
 * typed as overlay text boxes. With base image index 18, it shows image 18, 19 or 20 depending on
 * visibility.
 */
using System.ComponentModel;
using Selmevex.Core.Component.UI.Interfaces.DataObjects;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class VirtualOverlayTextBoxFolderTreeObject : VirtualFolderTreeObject
    {
        public VirtualOverlayTextBoxFolderTreeObject(ITreeObject parentTreeObject, int id, ISynchronizeInvoke uiObject) :
            base(parentTreeObject, id, uiObject, 18)
        {
            // Nothing to do
        }

        public override EntityType CadEntityType => EntityType.igOverlayTextBox;
        public override string DisplayName => "2D Overlay Annotations";
    }
}
