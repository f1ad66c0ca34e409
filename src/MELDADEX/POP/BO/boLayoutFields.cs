/*
 * Keeps an ordered list of boLayoutField items and lets callers add, remove, clear, index by
 * position, look up by key or column name, and enumerate them. Both lookups return the first match
 * in list order, or the type's default when nothing matches.
 */
using System.Collections;
using System.Collections.Generic;

namespace MELDADEX.POP.BO
{
	public partial class boLayoutFields : System.Collections.Generic.IEnumerable<boLayoutField>
	{
		System.Collections.Generic.List<boLayoutField> items;
		int position;
		static string searchKey;
		static string searchColName;
		
		public boLayoutFields ()
		{
			items = new List<boLayoutField>();
			position = 0;
		}
		
		/// <summary>
		/// Returns the same object it was given, so a caller can add a field and keep using it in
		/// one expression.
		/// </summary>
		public boLayoutField Add (boLayoutField boField)
		{
			items.Add(boField);
			return boField;
		}
		
		
		public void Remove (boLayoutField boField)
		{
			// Removes only the first equal entry; nothing happens if the field is not in the list.
			items.Remove(boField);
		}
		
		public void RemoveAll ()
		{
			position = 0;
			searchKey = "";
			items.Clear();
		}
		
		public boLayoutField this[int index]
		{
			get { return items[index]; }
		}
		
		public boLayoutField this[string key]
		{
			get {
				// The key goes into a static field that MatchesKey reads, so it has to be set just
				// before Find runs the predicate over the items.
				searchKey = key;
				return items.Find(MatchesKey);
			}	
		}
		
		public boLayoutField Search (string colName)
		{
			searchColName = colName;
			return items.Find(MatchesColName);
		}
	
		static bool MatchesKey (boLayoutField f)
		{
			return (f.Key == searchKey);
		}
		
		static bool MatchesColName (boLayoutField f)
		{
			return (f.ColName == searchColName);
		}
		
#region IEnumerable 
		public int Count {
			get {
				return items.Count;
			}
		}                // You have to add data via Add()
		
		// Needed to implement the IEnumerable interface.
		public System.Collections.Generic.IEnumerator<boLayoutField> GetEnumerator ()
		{
			// Iterates the live list, so adding or removing items during a foreach throws
			// InvalidOperationException.
			foreach (boLayoutField item in items)
				yield return item;
		}
		
		global::System.Collections.IEnumerator
		System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
#endregion	
	}
} 
