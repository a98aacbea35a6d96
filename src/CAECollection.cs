/*
 * Stores command and actual sample pairs as CAEItem values whose Error defaults to command minus
 * actual, in an observable collection that also keeps the minimum and maximum of Command, Actual
 * and Error. SetMinMax(item) drives those limits by Index: Index 0 reseeds them, a positive Index
 * widens them, a negative one zeroes them. AddRange appends a batch with one Add notification.
 * RemoveRangeAt removes a run with one Remove notification and leaves the limits as they are.
 * Reset zeroes the limits and clears the items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace AutotuningModule
{
	public struct CAEItem
	{
		public int Index { get; set; }
		public double Argument { get; set; }
		public int Command { get; set; }
		public int Actual { get; set; }
		public int Error { get; set; }

		/// <summary>
		/// Index is 0 here, so passing such an item to SetMinMax(item) reseeds the limits instead
		/// of widening them.
		/// </summary>
		public CAEItem(int cmd, int act)
		{
			Index = 0;
			Argument = 0.0;
			Command = cmd;
			Actual = act;
			Error = (cmd - act);
		}
		public CAEItem(int index, double argument, int cmd, int act)
		{
			Index = index;
			Argument = argument;
			Command = cmd;
			Actual = act;
			Error = (cmd - act);
		}
		public CAEItem(int index, double argument, int cmd, int act, int err)
		{
			Index = index;
			Argument = argument;
			Command = cmd;
			Actual = act;
			Error = err;
		}
	}

	public class CAECollection : ObservableCollection<CAEItem>
	{
		public int CommandMax { get; private set; }
		public int CommandMin { get; private set; }
		public int ActualMax { get; private set; }
		public int ActualMin { get; private set; }
		public int ErrorMax { get; private set; }
		public int ErrorMin { get; private set; }


		/// <summary>
		/// Items go straight into the inner list, so no per-item event fires; the single Add event
		/// afterwards starts at Count minus the batch size, so 10 held plus 3 added gives 10. items
		/// must also implement the non-generic IList for the cast, as List&lt;T&gt; and arrays do,
		/// or InvalidCastException is thrown.
		/// </summary>
		public void AddRange(IList<CAEItem> items)
		{
			foreach (var item in items)
			{
				this.Items.Add(item);
				this.SetMinMax(item);
			}
			this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (System.Collections.IList)items, (this.Items.Count - items.Count)));
		}

		public void Reset()
		{
			CommandMax = 0;
			CommandMin = 0;
			ActualMax = 0;
			ActualMin = 0;
			ErrorMax = 0;
			ErrorMin = 0;
			base.Clear();
		}

		public double GetLastArgument()
		{
			if (this.Items.Count <= 0) return 0.0;
			return this.Items.Last().Argument;
		}

		public int GetLastIndex()
		{
			if (this.Items.Count <= 0) return -1;
			return this.Items.Last().Index;
		}

		public CAEItem GetLastItem()
		{
			// An empty collection returns a default item marked with Index -1.
			if (this.Items.Count <= 0) return new CAEItem { Index = -1 };
			return this.Items.Last();
		}

		public void RemoveRangeAt(int startingIndex, int count)
		{
			// A negative count makes this constructor throw ArgumentOutOfRangeException.
			List<CAEItem> removed = new List<CAEItem>(count);
			for (int i = 0; i < count; i++)
			{
				// Each removal shifts later items down, so the same index is read on each pass:
				// startingIndex 2 with count 3 removes the items first held at 2, 3 and 4.
				removed.Add(this.Items[startingIndex]);
				this.Items.RemoveAt(startingIndex);
			}
			if (0 < count)
				this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, startingIndex));
		}
		
		/// <summary>
		/// Recomputes the limits from the samples held: seeded from the first sample, then widened
		/// by the rest; with no samples they are 0.
		/// </summary>
		public void SetMinMax()
		{
			if (this.Items.Count > 1)
			{
				// A copy with Index 0 forces the seeding branch, whatever index the first stored
				// item has.
				SetMinMax(new CAEItem(0, 0.0, this.Items[0].Command, this.Items[0].Actual, this.Items[0].Error));
				for (int i = 1; i < this.Items.Count; i++)
				{
					if (CommandMax < this.Items[i].Command)
						CommandMax = this.Items[i].Command;
					if (CommandMin > this.Items[i].Command)
						CommandMin = this.Items[i].Command;
					if (ActualMax < this.Items[i].Actual)
						ActualMax = this.Items[i].Actual;
					if (ActualMin > this.Items[i].Actual)
						ActualMin = this.Items[i].Actual;

					if (ErrorMax < this.Items[i].Error)
						ErrorMax = this.Items[i].Error;
					if (ErrorMin > this.Items[i].Error)
						ErrorMin = this.Items[i].Error;
				}
			}
			else
			{
				if (this.Items.Count == 1)
				{
					CommandMax = this.Items[0].Command;
					CommandMin = this.Items[0].Command;
					ActualMax = this.Items[0].Actual;
					ActualMin = this.Items[0].Actual;
					ErrorMax = this.Items[0].Error;
					ErrorMin = this.Items[0].Error;
				}
				else
				{
					CommandMax = 0;
					CommandMin = 0;
					ActualMax = 0;
					ActualMin = 0;
					ErrorMax = 0;
					ErrorMin = 0;
				}
			}
		}

		public void SetMinMax(CAEItem item)
		{
			// A positive Index widens the current limits, Index 0 reseeds them from this item, and
			// a negative Index resets all of them to 0.
			if (item.Index > 0)
			{
				if (CommandMax < item.Command)
					CommandMax = item.Command;
				if (CommandMin > item.Command)
					CommandMin = item.Command;
				if (ActualMax < item.Actual)
					ActualMax = item.Actual;
				if (ActualMin > item.Actual)
					ActualMin = item.Actual;

				if (ErrorMax < item.Error)
					ErrorMax = item.Error;
				if (ErrorMin > item.Error)
					ErrorMin = item.Error;
			}
			else
			{
				if (item.Index == 0)
				{
					CommandMax = item.Command;
					CommandMin = item.Command;
					ActualMax = item.Actual;
					ActualMin = item.Actual;
					ErrorMax = item.Error;
					ErrorMin = item.Error;
				}
				else
				{
					CommandMax = 0;
					CommandMin = 0;
					ActualMax = 0;
					ActualMin = 0;
					ErrorMax = 0;
					ErrorMin = 0;
				}
			}
		}
	}
}
