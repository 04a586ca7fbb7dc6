/*
 * Builds and holds the explorer tree rows and answers queries about them. Rows are looked up by
 * id. Update takes pairs of entities and command types, and visibility is read as id lists or
 * changed through a map from entity id to hide flag. PauseTreeUpdates and ResumeTreeUpdates are
 * meant to be called as a pair around a batch of changes.
 */
using System;
using System.Collections.Generic;

using Selmevex.Core.Framework.Documents;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Interfaces.DataObjects
{
    public interface ITreeObjectProvider
    {
        ITreeObject GetTreeObject(int id);

        void PauseTreeUpdates();

        void ResumeTreeUpdates();

        /// <summary>
        /// This takes many parent ids in one call and returns the entity ids of their children as a
        /// single sequence.
        /// </summary>
        IEnumerable<int> GetChildTreeObjectEntityIds(IEnumerable<int> parentIds);

        void Update(IEnumerable<KeyValuePair<ICadEntity, ECadCommandType>> entitiesWithActions);

        double MaxPartSize { get; }

        int NodeCount { get; }

        IEnumerable<int> GetVisibleOccurrenceIds();

        IEnumerable<int> GetPartialOccurrenceIds();

        IEnumerable<int> GetHiddenOccurrenceIds();

        IEnumerable<int> GetVisibleOrPartiallyVisiblePartOccurrenceIdsOrGdtOccurrenceIdsOrSupplementalGeometryOccurrenceIds();

        IEnumerable<Tuple<ICadComponentOccurrence, EHideFlag>> GetPartOccurrenceVisibility();

        IEnumerable<ICadChildOccurrence> GetVisibleChildOccurrences();

        void UpdateVisibility(Dictionary<int, EHideFlag> entityVisibilityMap);

        /// <summary>
        /// Passes each row to the visitor action in turn.
        /// </summary>
        void VisitAllNodes(Action<ITreeObject> visitorAction);
    }
}
