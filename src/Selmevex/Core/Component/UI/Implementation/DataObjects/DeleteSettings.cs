/*
 * Holds the part deletion mode chosen in the UI, starting at DeleteAllInstances, and raises
 * PropertyChanged for DeleteAction only when the assigned mode differs from the current one.
 */
using System.ComponentModel;

using Selmevex.Core.Framework.CommandSets;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    public class DeleteSettings : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public EPartDeletionMode DeleteAction
        {
            get { return deleteAction; }
            set
            {
                if (deleteAction != value)
                {
                    deleteAction = value;
                    FirePropertyChanged("DeleteAction");
                }
            }
        }

        private void FirePropertyChanged(string propertyName)
        {
            // The event is null when nothing has subscribed, so this check skips the invoke.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private EPartDeletionMode deleteAction = EPartDeletionMode.DeleteAllInstances;
    }
}
