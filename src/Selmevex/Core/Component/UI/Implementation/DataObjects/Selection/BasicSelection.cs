/*
 * Keeps the application's set of selected items and reports each change through a SelectionChanged
 * event. BasicSelection stores items as the keys of one dictionary and also keeps a second index,
 * from parent occurrence id to face pid, for items that carry face info. Every add and removal
 * path updates both structures, so part-based face queries stay a direct lookup. Most mutating
 * methods change state first and then raise one event, or none when nothing changed; Clear always
 * raises one and Cleanup never does. GuidBasedSelection holds a single Guid and raises an event
 * when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Selmevex.Core.Framework.Utility;

namespace Selmevex.Core.Component.UI.Implementation.DataObjects.Selection
{
	/// <summary>
	/// Represents the current selection within the current instance of the application
	/// </summary>
	public class BasicSelection : IBasicSelection, IEnumerable<ISelectedItem>
	{
		/// <summary>
		/// Event that gets fired whenever it looks like the selection has changed
		/// </summary>
		public event EventHandler<SelectionChangedEventArgs<ISelectedItem>> SelectionChanged;

		/// <summary>
		/// Thread id captured at construction; FireSelectionChangedNotification compares it with
		/// the calling thread and calls Debugger.Break when an event is raised from another thread.
		/// </summary>
		private readonly int createdThreadId;

		/// <summary>
		/// Index for items with HasFaceInfo, keyed by ParentOccurrenceId and then by Pid; it holds
		/// one item per pair, and RemoveItemFromPartIdMap drops inner dictionaries once they are
		/// empty.
		/// </summary>
		private readonly Dictionary<int, Dictionary<int, ISelectedItem>> partIdToFacePidToItemMap =
			new Dictionary<int, Dictionary<int, ISelectedItem>>();

		/// <summary>
		/// Used as a set: the bool value is always false and never read, and membership follows
		/// ISelectedItem's own equality; key enumeration order drives FirstItem and the
		/// enumerators.
		/// </summary>
		private readonly Dictionary<ISelectedItem, bool> fastSelectedItems = new Dictionary<ISelectedItem, bool>();
		/// <summary>
		/// Cleared when this item is removed or the selection is replaced or cleared, after which
		/// LastItemAdded falls back to FirstItem.
		/// </summary>
		private ISelectedItem lastItemAdded;

		/// <summary>
		/// Constructor. Records the creation <see cref="Thread.ManagedThreadId" />
		/// </summary>
		public BasicSelection()
		{
			createdThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		public void Add(ISelectedItem item)
		{
			// The static object.Equals compares references first, so a null item is caught without
			// calling any overridden Equals on it.
			if (Equals(item, null))
			{
				throw new ArgumentNullException("item");
			}

			// ValidateItem rejects the ALL_OCCURRENCES, COMPONENT and INVALID types.
			if (!ValidateItem(item))
			{
				throw new InvalidOperationException("Attempted to add an invalid item to the selection.");
			}

			// An item counts as a duplicate only if the dictionary finds an equal key and a linear
			// scan also finds one with the same EntityId, Pid and TypeOfEntity; otherwise AddItem
			// runs and an ADD event fires.
			if (fastSelectedItems.ContainsKey(item) && ContainsExactItem(item))
			{
				return;
			}

			AddItem(item);

			FireSelectionChangedNotification(
				new SelectionChangedEventArgs<ISelectedItem>(SelectionChangeType.ADD, item));
		}

		/// <summary>
		/// Raises no event and performs no validation, so the batch methods can add many items and
		/// report them once.
		/// </summary>
		private void AddItem(ISelectedItem item)
		{
			fastSelectedItems[item] = false;
			lastItemAdded = item;

			if (item.HasFaceInfo)
			{
				if (!partIdToFacePidToItemMap.ContainsKey(item.ParentOccurrenceId))
				{
					partIdToFacePidToItemMap.Add(item.ParentOccurrenceId, new Dictionary<int, ISelectedItem>());
				}
				// A later face item with the same part and pid replaces the earlier one in the
				// index.
				partIdToFacePidToItemMap[item.ParentOccurrenceId][item.Pid] = item;
			}
		}

		private bool ContainsExactItem(ISelectedItem item)
		{
			return fastSelectedItems.Keys.Any(SearchForExactItem(item));
		}

		private bool ContainsItem(ISelectedItem item)
		{
			return fastSelectedItems.ContainsKey(item);
		}

		private void FireSelectionChangedNotification(SelectionChangedEventArgs<ISelectedItem> args)
		{
			if (createdThreadId != Thread.CurrentThread.ManagedThreadId)
			{
                Debugger.Break();
			}
			// Copying the delegate to a local keeps a handler that unsubscribes between the null
			// check and the call from causing a null invocation.
			var temp = SelectionChanged;
			if (temp != null)
			{
				temp(this, args);
			}
		}

		public void Clear()
		{
			// Keys are snapshotted before clearing so the CLEAR event can report every removed
			// item; the event fires even when the selection was already empty.
			var oldItems = fastSelectedItems.Keys.ToArray();
			fastSelectedItems.Clear();
			lastItemAdded = null;
			partIdToFacePidToItemMap.Clear();

			FireSelectionChangedNotification(new SelectionChangedEventArgs<ISelectedItem>(SelectionChangeType.CLEAR, new ISelectedItem[0], oldItems));
		}

		public int Count
		{
			get { return fastSelectedItems.Count; }
		}
        
		private ISelectedItem FirstItem
		{
			get { return fastSelectedItems.Keys.FirstOrDefault(); }
		}

		public ISelectedItem LastItemAdded
		{
			get
			{
				// Falls back to the first key when the last added item was removed or none was
				// added; the result is null when the selection is empty.
				return lastItemAdded ?? FirstItem;
			}
		}

		IEnumerator<ISelectedItem> IEnumerable<ISelectedItem>.GetEnumerator()
		{
			return fastSelectedItems.Keys.GetEnumerator();
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return fastSelectedItems.Keys.GetEnumerator();
		}

		/// <summary>
		/// Equal items in the array simply overwrite the same key, so the last one ends up as
		/// lastItemAdded and in the face index.
		/// </summary>
		public void MakeCurrentSelection(ISelectedItem[] newSelection)
		{
			MakeCurrentSelectionPrivate(newSelection, false);
		}

		public void MakeCurrentSelection(ISelectedItem item)
		{
			MakeCurrentSelection(new[] { item });
		}

		/// <summary>
		/// Skips items already added during this call, so among equal items the first one stays in
		/// the face index.
		/// </summary>
		public void MakeCurrentSelectionAndEliminateDuplicates(IEnumerable<ISelectedItem> newSelection)
		{
			MakeCurrentSelectionPrivate(newSelection, true);
		}

		/// <summary>
		/// <para>Add and remove items from the selection at the same time.</para>
		/// <para>This method fires only 1 SelectionChanged event, if anything has changed.</para>
		/// <para>Cannot handle items that are in both the itemsToAdd and itemsToRemove parameters.</para>
		/// </summary>
		/// <param name="itemsToAdd">Items that will be added to the selection if they are not already selected.</param>
		/// <param name="itemsToRemove">Items that will be removed from the selection if they are currently selected.</param>
		public void AddAndRemoveItemsInCurrentSelection(IEnumerable<ISelectedItem> itemsToAdd, IEnumerable<ISelectedItem> itemsToRemove)
		{
			// Removals run before additions, so an item in both lists is removed and then re-added
			// and appears in both arrays; for example, with {A} selected, removing [A] and adding
			// [A, B] reports added [A, B] and removed [A] and leaves {A, B}.
			var removed = new List<ISelectedItem>();
			var added = new List<ISelectedItem>();

			foreach (var item in itemsToRemove)
			{
				if (fastSelectedItems.ContainsKey(item))
				{
					RemoveItem(item);
					removed.Add(item);
				}
			}

			foreach (var item in itemsToAdd)
			{
				if (!fastSelectedItems.ContainsKey(item))
				{
					AddItem(item);
					added.Add(item);
				}
			}

			var removedArray = removed.ToArray();
			var addedArray = added.ToArray();

			if (removedArray.Length > 0 || addedArray.Length > 0)
			{
				FireSelectionChangedNotification(
					new SelectionChangedEventArgs<ISelectedItem>(SelectionChangeType.INSERT_AND_REMOVE, addedArray, removedArray));
			}
		}

		/// <summary>
		/// <para>Deselect some previously selected items.</para>
		/// <para>If you need to both deselect some items and add new items to the selection then you should consider using AddAndRemoveItemsInCurrentSelection.</para>
		/// </summary>
		/// <param name="itemsToRemove">Items to deselect.  Should be a subset of items that are already in the selection.</param>
		public void Deselect(IEnumerable<ISelectedItem> itemsToRemove)
		{
			// Only items actually present are removed and reported; unknown items are ignored, and
			// no event fires if none matched.
			List<ISelectedItem> removed = new List<ISelectedItem>();

			foreach (var item in itemsToRemove)
			{
				if (fastSelectedItems.ContainsKey(item))
				{
					removed.Add(item);
					RemoveItem(item);
				}
			}

			if (removed.Count > 0)
			{
				FireSelectionChangedNotification(
					new SelectionChangedEventArgs<ISelectedItem>(SelectionChangeType.REMOVE, new ISelectedItem[0], removed));
			}
		}

		private void MakeCurrentSelectionPrivate(IEnumerable<ISelectedItem> newSelection, bool checkForDuplicates)
		{
			// The event reports the whole old and new sets even where they overlap; for example,
			// old {A, B} and new [B, C] report added [B, C] and removed [A, B].
			var oldItems = fastSelectedItems.Keys.ToArray();
			fastSelectedItems.Clear();
			lastItemAdded = null;
			partIdToFacePidToItemMap.Clear();
			if (!checkForDuplicates)
			{
				foreach (var item in newSelection)
				{
					AddItem(item);
				}
			}
			else
			{
				foreach (var item in newSelection)
				{
					if (!ContainsItem(item))
					{
						AddItem(item);
					}
				}
			}
            
			var newItems = fastSelectedItems.Keys.ToArray();

			// The event is skipped only when the selection was empty before and after.
			if (oldItems.Length > 0 || newItems.Length > 0)
			{
				FireSelectionChangedNotification(new SelectionChangedEventArgs<ISelectedItem>(SelectionChangeType.INSERT_AND_REMOVE, newItems, oldItems));
			}
		}

		/// <summary>
		/// Returns the EntityId of the first item in the selection or 0 if there is
		/// nothing selected
		/// </summary>
		public int FirstItemEntityId
		{
			get
			{
				// Returns 0 for an empty selection, unlike SelectedQueryId, which returns -1.
				if (FirstItem != null)
				{
					return FirstItem.EntityId;
				}
				return 0;
			}
		}
        
		public bool IsAnyComponentOccurrenceSelected
		{
			// Uses a bitwise flag test, unlike the neighbouring properties, which need an exact
			// TypeOfEntity match.
			get { return fastSelectedItems.Keys.Any(SearchForEntityType(EntityType.COMPONENT_OCCURRENCE)); }
		}

		public bool IsAnyAssemblyOccurrenceSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.ASSEMBLY_OCCURRENCE)); }
		}

		public bool IsAnyQuerySelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.QUERY)); }
		}

		public int SelectedQueryId
		{
			get
			{
				// Matches by flag and takes the first query in key order, or returns -1 when none
				// is selected.
				var queries = GetFilteredItems(EntityType.QUERY).ToArray();
				if (queries.Length > 0)
				{
					return queries[0].EntityId;
				}
				return -1;
			}
		}
		
		public bool IsWorkspaceSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.WORKSPACE)); }
		}

		public bool IsAnyFaceSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.PART_FACE)); }
		}

		public bool IsAnyGdtOccurrenceSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.DIMENSION_OCCURRENCE)); }
		}
        
		public bool IsAnyOverlayTextBoxOccurrenceSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.OVERLAY_TEXT_BOX_OCCURRENCE)); }
		}

		public bool IsAnySupplementalGeometryOccurrenceSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.SUPPLEMENTAL_GEOMETRY_OCCURRENCE)); }
		}

		public bool IsAnyDocumentSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.DRAWING_DOCUMENT)); }
		}

		public bool IsAnyDocumentPageSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.DRAWING_DOCUMENT_PAGE)); }
		}

		public bool IsAnyViewOccurrenceSelected
		{
			get { return fastSelectedItems.Keys.Any(SearchForExactEntityType(EntityType.DRAWING_VIEW_OCCURRENCE)); }
		}

		public int ComponentOccurrenceCount
		{
			// Counts items sharing any flag bit with the type, so they need not match it exactly.
			get { return fastSelectedItems.Keys.Count(SearchForEntityType(EntityType.COMPONENT_OCCURRENCE)); }
		}
        
		public int GdtOccurrenceCount
		{
			get { return fastSelectedItems.Keys.Count(SearchForEntityType(EntityType.DIMENSION_OCCURRENCE)); }
		}

		/// <summary>
		/// Removes every item whose EntityId is listed and raises no event; an id listed twice
		/// collects its items twice, and the second Remove of each finds nothing.
		/// </summary>
		public void Cleanup(IEnumerable<int> entityIdsToRemove)
		{
			List<ISelectedItem> itemsToRemove = new List<ISelectedItem>();
			foreach (int entityIdToRemove in entityIdsToRemove)
			{
				itemsToRemove.AddRange(fastSelectedItems.Keys.Where(i => i.EntityId == entityIdToRemove));
			}

			foreach (var itemToRemove in itemsToRemove)
			{
				fastSelectedItems.Remove(itemToRemove);
				if (Equals(itemToRemove, lastItemAdded))
				{
					lastItemAdded = null;
				}
				RemoveItemFromPartIdMap(itemToRemove);
			}
		}

		private void RemoveItemFromPartIdMap(ISelectedItem item)
		{
			// The index entry is kept while another selected face item with the same part and pid
			// remains; the empty inner dictionary is dropped so ContainsFaceItemOnPart sees no
			// part entry.
			if (item.HasFaceInfo && !fastSelectedItems.Keys.Any(SearchForFaceItemByPart(item.ParentOccurrenceId, item.Pid)))
			{
				Dictionary<int, ISelectedItem> dict;
				partIdToFacePidToItemMap.TryGetValue(item.ParentOccurrenceId, out dict);
				if (dict != null)
				{
					dict.Remove(item.Pid);
					if (dict.Count == 0)
					{
						partIdToFacePidToItemMap.Remove(item.ParentOccurrenceId);
					}
				}
			}
		}


		public IEnumerable<ISelectedItem> GetFilteredItems(EntityType filter)
		{
			// The result is lazy over the live keys, so changing the selection while enumerating
			// it makes the dictionary enumeration throw.
			return fastSelectedItems.Keys.Where(item => (item.TypeOfEntity & filter) != 0);
		}
        
		public bool ContainsNonFaceItem(int entityId)
		{
			return fastSelectedItems.Keys.Any(SearchForNonFaceItem(entityId));
		}
        
		public bool ContainsNonFaceItem(EntityType entityType, int entityId)
		{
			// Builds a SelectedItem from the type and id and does a hash lookup, so the result
			// depends on how SelectedItem equality compares with the stored items.
			return fastSelectedItems.ContainsKey(new SelectedItem(entityType, entityId));
		}

		public bool ContainsFaceItemOnOccurrence(int occurrenceId, int facePid)
		{
			// Matches the occurrence against EntityId with a linear scan, whereas the part-based
			// queries match ParentOccurrenceId through the index.
			return fastSelectedItems.Keys.Any(SearchForFaceItemByOccurrence(occurrenceId, facePid));
		}

		/// <summary>
		/// A single index lookup with no scan of the selection.
		/// </summary>
		public bool ContainsFaceItemOnPart(int partId)
		{
			Dictionary<int, ISelectedItem> dict;
			partIdToFacePidToItemMap.TryGetValue(partId, out dict);
			return dict != null && dict.Count > 0;
		}

		public bool ContainsFaceItemOnPart(int partId, int facePid)
		{
			Dictionary<int, ISelectedItem> dict;
			partIdToFacePidToItemMap.TryGetValue(partId, out dict);
			return dict != null && dict.ContainsKey(facePid);
		}
        
		public bool ContainsItemWithEntityId(int entityId)
		{
			return fastSelectedItems.Keys.Any(SearchForEntityId(entityId));
		}

		public void RemoveNonFaceItem(int entityId)
		{
			RemoveItems(SearchForNonFaceItem(entityId));
		}

		private void RemoveItems(Func<ISelectedItem, bool> search)
		{
			// Matches are copied to an array before removal because removing keys while Where is
			// still enumerating them would throw; all removals are reported in one REMOVE event.
			var matches = fastSelectedItems.Keys.Where(search).ToArray();
			foreach (var item in matches)
			{
				RemoveItem(item);
			}
			if (matches.Length > 0)
			{
				FireSelectionChangedNotification(new SelectionChangedEventArgs<ISelectedItem>(SelectionChangeType.REMOVE, new ISelectedItem[0],
																							  matches));
			}
		}

		private void RemoveItem(ISelectedItem item)
		{
			fastSelectedItems.Remove(item);
			// Clearing lastItemAdded makes LastItemAdded fall back to FirstItem rather than return
			// a deselected item.
			if (Equals(item, lastItemAdded))
			{
				lastItemAdded = null;
			}
			RemoveItemFromPartIdMap(item);
		}

		public void RemoveFaceItemOnPart(int partId, int facePid)
		{
			RemoveItems(SearchForFaceItemByPart(partId, facePid));
		}

		public void RemoveItemsWithEntityType(EntityType entityType)
		{
			RemoveItems(SearchForEntityType(entityType));
		}
        
		public void RemoveItemsWithEntityId(int entityId)
		{
			RemoveItems(SearchForEntityId(entityId));
		}

		private static Func<ISelectedItem, bool> SearchForEntityId(int entityId)
		{
			return item => item.EntityId == entityId;
		}

		private static Func<ISelectedItem, bool> SearchForNonFaceItem(int entityId)
		{
			return item => item.EntityId == entityId && !item.HasFaceInfo;
		}

		private static Func<ISelectedItem, bool> SearchForFaceItemByOccurrence(int occurrenceId, int facePid)
		{
			return item => item.EntityId == occurrenceId && item.Pid == facePid && item.HasFaceInfo;
		}
        
		private static Func<ISelectedItem, bool> SearchForFaceItemByPart(int partId, int facePid)
		{
			return item => item.HasFaceInfo && item.ParentOccurrenceId == partId && item.Pid == facePid;
		}

		private static Func<ISelectedItem, bool> SearchForExactItem(ISelectedItem itemToFind)
		{
			return item => item.EntityId == itemToFind.EntityId && item.Pid == itemToFind.Pid &&
													   item.TypeOfEntity == itemToFind.TypeOfEntity;
		}

		private static Func<ISelectedItem, bool> SearchForEntityType(EntityType typeOfEntity)
		{
			return item => (item.TypeOfEntity & typeOfEntity) > 0;
		}

		private static Func<ISelectedItem, bool> SearchForExactEntityType(EntityType typeOfEntity)
		{
			return item => item.TypeOfEntity == typeOfEntity;
		}

		private static bool ValidateItem(ISelectedItem item)
		{
			// Items of these three types are refused by Add; the batch and replace methods do not
			// call this check.
			return item.TypeOfEntity != EntityType.ALL_OCCURRENCES &&
				   item.TypeOfEntity != EntityType.COMPONENT &&
				   item.TypeOfEntity != EntityType.INVALID;
		}
	}


	/// <summary>
	/// 	<para>Represents the current selection within the current instance of the application for 
	/// an item that will be identified by a Guid.</para>
	/// </summary>
	public class GuidBasedSelection
	{
		/// <summary>
		/// Raised with one new and one old Guid each time SelectedItem changes value.
		/// </summary>
		public event EventHandler<SelectionChangedEventArgs<Guid>> SelectionChanged;

		Guid selectedItem;
		public Guid SelectedItem 
		{
			get { return this.selectedItem; }
			set 
			{ 
				// Assigning the current value does nothing, and the old value is reported even
				// when nothing was selected before.
				if( this.selectedItem != value )
				{
					var oldItems = new List<Guid>( 1 ) { this.selectedItem };
					
					this.selectedItem = value;

					if( this.SelectionChanged != null )
					{
						var newItems = new List<Guid>( 1 ) { this.selectedItem };
						this.SelectionChanged( this,  new SelectionChangedEventArgs<Guid>( SelectionChangeType.INSERT_AND_REMOVE, newItems, oldItems ) );
					}
				}
			}
		}

		public int Count
		{
			// Guid.Empty stands for no selection, so the count is either 0 or 1.
			get { return ( this.selectedItem != Guid.Empty ) ? 1 : 0; }
		}
	}

}
