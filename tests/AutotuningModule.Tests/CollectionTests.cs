/*
 * Exercises CAECollection's batch edits, the single notification each batch raises and the min/max
 * bookkeeping it drives. It also covers EnumerationManager's description lookups,
 * SimulSpeedQueue's moving window and MyUtility's unit conversions.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using AutotuningModule.AtCommand;
using Xunit;

namespace AutotuningModule.Tests
{
    public class CollectionTests
    {
        [Fact]
        public void AddRangeRaisesOneAddAndKeepsMinMax()
        {
            var data = new CAECollection();
            var events = new List<NotifyCollectionChangedEventArgs>();
            data.CollectionChanged += (sender, e) => events.Add(e);

            // Each AddRange call raises one Add event for its whole batch. The second batch starts
            // at index 2, after the first two items.
            data.AddRange(new[] { new CAEItem(0, 0.0, 10, 8), new CAEItem(1, 0.8, -5, 2) });
            data.AddRange(new[] { new CAEItem(2, 1.6, 30, 25) });

            // The error is command minus actual (the third argument minus the fourth): 10-8=2,
            // -5-2=-7 and 30-25=5, so ErrorMin is -7. GetLastArgument returns the second argument
            // of the last item.
            Assert.Equal(2, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[1].Action);
            Assert.Equal(2, events[0].NewItems.Count);
            Assert.Equal(2, events[1].NewStartingIndex);
            Assert.Equal(30, data.CommandMax);
            Assert.Equal(-5, data.CommandMin);
            Assert.Equal(25, data.ActualMax);
            Assert.Equal(-7, data.ErrorMin);
            Assert.Equal(1.6, data.GetLastArgument());

            // After a batch that starts again at index 0, the earlier 30 and -5 no longer count,
            // so max and min are both 4.
            data.AddRange(new[] { new CAEItem(0, 0.0, 4, 3) });
            Assert.Equal(4, data.CommandMax);
            Assert.Equal(4, data.CommandMin);

            data.Reset();
            data.Add(new CAEItem(5, 0.0, 30, 25));
            data.Add(new CAEItem(6, 0.8, 10, 8));
            // SetMinMax recomputes over every item added by plain Add. The errors 5 and 2 give
            // ErrorMin 2.
            data.SetMinMax();
            Assert.Equal(30, data.CommandMax);
            Assert.Equal(10, data.CommandMin);
            Assert.Equal(8, data.ActualMin);
            Assert.Equal(2, data.ErrorMin);
        }

        [Fact]
        public void RemoveRangeAtRaisesOneRemoveAndEmptyHasNoLastItem()
        {
            var data = new CAECollection();
            data.AddRange(new[] { new CAEItem(0, 0.0, 1, 1), new CAEItem(1, 1.0, 2, 2), new CAEItem(2, 2.0, 3, 3) });
            NotifyCollectionChangedEventArgs removed = null;
            data.CollectionChanged += (sender, e) => removed = e;

            data.RemoveRangeAt(0, 2);
            Assert.Equal(NotifyCollectionChangedAction.Remove, removed.Action);
            Assert.Equal(2, removed.OldItems.Count);
            // GetLastIndex returns the remaining item's Index, 2, not its position 0.
            Assert.Equal(2, data.GetLastIndex());

            data.RemoveRangeAt(0, 1);
            // On an empty collection, GetLastItem gives an item with Index -1 and the last
            // argument reads 0.0.
            Assert.Equal(-1, data.GetLastItem().Index);
            Assert.Equal(0.0, data.GetLastArgument());
        }

        [Fact]
        public void SamplingPeriodChoicesAreTheBrowsableDescriptions()
        {
            // GetValues lists descriptions, GetValue maps one back to its member, and unknown text
            // gives null.
            Assert.Equal(new object[] { "0.8㎳", "1.6㎳", "3.2㎳", "6.4㎳" }, EnumerationManager.GetValues(typeof(DataSamplingPeriodTypes)));
            Assert.Equal(DataSamplingPeriodTypes.Period3, EnumerationManager.GetValue(typeof(DataSamplingPeriodTypes), "3.2㎳"));
            Assert.Null(EnumerationManager.GetValue(typeof(DataSamplingPeriodTypes), "0.4㎳"));
            Assert.Null(EnumerationManager.GetDescription(typeof(DataSamplingPeriodTypes), DataSamplingPeriodTypes.Period0));
        }

        [Fact]
        public void SpeedQueueAveragesItsWindow()
        {
            var queue = new SimulSpeedQueue(3);
            foreach (var value in new[] { 10, 20, 30, 40 })
            {
                queue.Add(value);
            }
            // Only the last three values are kept: 20+30+40=90, average 30. Shrinking the window
            // to two drops the oldest, giving 30+40=70, average 35.
            Assert.Equal(90, queue.Sum);
            Assert.Equal(30, queue.Avg);

            queue.SetSize(2);
            Assert.Equal(70, queue.Sum);
            Assert.Equal(35, queue.Avg);
        }

        [Fact]
        public void UnitConversions()
        {
            // 3000 × 10000 / 60 = 500000. The third check matches the 3.2㎳ choice that maps to
            // Period3.
            Assert.Equal(500000, MyUtility.ConvertRpmToPps(10000, 3000), 6);
            Assert.Equal(3000, MyUtility.ConvertPpsToRpm(10000, 500000), 6);
            Assert.Equal(3.2, MyUtility.ConvertDataSamplingPeriodToMillisecond(3, 0.4), 6);
        }
    }
}
