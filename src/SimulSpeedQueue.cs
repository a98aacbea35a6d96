/*
 * A moving sum and integer average over the last Size values added. Add keeps the running Sum by
 * adding the new value and taking off the oldest one once the queue holds more than Size.
 */
using System.Collections.Generic;

namespace AutotuningModule
{
    public class SimulSpeedQueue
    {
        public int Avg { get; private set; }
        public int Size { get; private set; }
        public int Sum { get; private set; }

        private Queue<int> _queue = new Queue<int>();

        public SimulSpeedQueue()
        {
            Size = 10;
        }

        public SimulSpeedQueue(int size)
        {
            Size = size;
        }

        public void Add(int value)
        {
            _queue.Enqueue(value);
            Sum += value;
            if (_queue.Count > Size)
                Sum -= _queue.Dequeue();
            // Divides by Size, not by the number of values held, so the average starts low until
            // the queue fills: with Size 10, adding 50 once gives Avg 5. Integer division
            // truncates, and a Size of 0 makes this throw DivideByZeroException.
            Avg = Sum / Size;
        }
        public void Clear()
        {
            _queue.Clear();
            Avg = 0;
            Sum = 0;
        }
        /// <summary>
        /// Shrinking drops the oldest values and recomputes Avg. Growing keeps Sum and Avg as they
        /// are until the next Add.
        /// </summary>
        public void SetSize(int size)
        {
            Size = size;
            if (_queue.Count > Size)
            {
                while (_queue.Count > Size)
                    Sum -= _queue.Dequeue();
                Avg = Sum / Size;
            }
        }
    }
}
