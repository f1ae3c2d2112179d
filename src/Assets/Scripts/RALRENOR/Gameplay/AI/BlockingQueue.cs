/*
 * Implements a FIFO queue shared between threads: Dequeue waits on the queue's monitor until
 * Enqueue adds an item and pulses one waiter. Null items are rejected, and enumeration never ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace RALRENOR.AI
{
	public class BlockingQueue<T> : IEnumerable<T>, IEnumerable
	{
		private Queue<T> _queue = new Queue<T>();
		private int _count;

		public T Dequeue()
		{
			lock (_queue)
			{
				// The count is rechecked after every wake-up before an item is taken.
				while (_count <= 0)
				{
					Monitor.Wait(_queue);
				}

				_count--;
				return _queue.Dequeue();
			}
		}

		public void Enqueue(T data)
		{
			if (data == null) throw new ArgumentNullException("data");
			lock (_queue)
			{
				_queue.Enqueue(data);
				_count++;
				Monitor.Pulse(_queue);
			}
		}

		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			while (true) yield return Dequeue();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable<T>)this).GetEnumerator();
		}
	}
}
