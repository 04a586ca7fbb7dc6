using System.ComponentModel;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects
{
    /// <summary>
    /// BindingList that raises ListChanged on the thread that created uiObject; with a null
    /// uiObject, events fire on whatever thread made the change.
    /// </summary>
    public class UiSyncList<T> : BindingList<T>
    {
        private readonly ISynchronizeInvoke uiObject;
        private readonly System.Action<ListChangedEventArgs> fireEventDelegate;

        public UiSyncList(ISynchronizeInvoke uiObject)
        {
            this.uiObject = uiObject;
            // Stored once so every list change reuses the same delegate instead of building a new
            // one.
            fireEventDelegate = FireEvent;
        }

        protected override void OnListChanged(ListChangedEventArgs args)
        {
            if(uiObject != null)
            {
                try
                {
                    // When called from a different thread, this will call FireEvent on the thread that uiObject was created on
                    // When called from the same thread, this will call FireEvent directly as a function call
                    // Without this, when used as a binding source for a ListControl, the ListControl will get thread cross-call errors
                    if(uiObject.InvokeRequired)
                    {
                        // Invoke blocks until FireEvent has run on the UI thread, so handlers see
                        // the change before the list is modified again.
                        uiObject.Invoke(fireEventDelegate, new object[] { args });
                    }
                    else
                    {
                        fireEventDelegate(args);
                    }
                }
                catch (System.InvalidOperationException ex)
                {
                    if(ex.TargetSite.Name != "MarshaledInvoke") // Sometimes .Invoke throws this but works. Otherwise, rethrow it
                    {
                        throw;
                    }
                }
            }
            else
            {
                fireEventDelegate(args);
            }
        }

        /// <summary>
        /// Goes to the BindingList implementation; calling the override here would recurse.
        /// </summary>
        private void FireEvent(ListChangedEventArgs args)
        {
            base.OnListChanged(args);
        }
    }
}
