/*
 * Declares calls to pause and resume updates, bracket a sort, and autosize columns.
 */
namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public interface ISelmevexTreeControlObsolete
    {
        void PauseUpdates();

        void ResumeUpdates();

        void BeginSort();

        void EndSort();

        void AutosizeColumns();
    }
}
