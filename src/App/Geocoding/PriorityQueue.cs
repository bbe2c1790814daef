using System;
using System.Collections.Generic;

namespace App.Geocoding
{
    /// <summary>
    /// A binary heap. The compare function returns a positive value when its first item must come
    /// out after its second; the item nothing comes before comes out first.
    /// </summary>
    internal class PriorityQueue<T>
    {
        private readonly List<T> heap = new List<T>();
        private readonly Transform<int, T, T> compare;

        public PriorityQueue(Transform<int, T, T> compare)
        {
            this.compare = compare;
        }

        public int Count
        {
            get { return heap.Count; }
        }

        public void Enqueue(T item)
        {
            heap.Add(item);
            int index = heap.Count - 1;
            while (index > 0 && compare(heap[(index - 1) / 2], heap[index]) > 0)
            {
                Swap(index, (index - 1) / 2);
                index = (index - 1) / 2;
            }
        }

        public void Push(T item)
        {
            Enqueue(item);
        }

        public void Add(T item)
        {
            Enqueue(item);
        }

        public T Peek()
        {
            return heap[0];
        }

        public T Dequeue()
        {
            T top = heap[0];
            heap[0] = heap[heap.Count - 1];
            heap.RemoveAt(heap.Count - 1);
            SiftDown(0);
            return top;
        }

        public T Pop()
        {
            return Dequeue();
        }

        public T Take()
        {
            return Dequeue();
        }

        /// <summary>Removes every item that matches.</summary>
        public void Remove(Predicate<T> match)
        {
            if (heap.RemoveAll(match) > 0)
            {
                for (int i = heap.Count / 2 - 1; i >= 0; i--)
                {
                    SiftDown(i);
                }
            }
        }

        private void SiftDown(int index)
        {
            while (2 * index + 1 < heap.Count)
            {
                int child = 2 * index + 1;
                if (child + 1 < heap.Count && compare(heap[child], heap[child + 1]) > 0)
                {
                    child++;
                }
                if (compare(heap[index], heap[child]) <= 0)
                {
                    break;
                }
                Swap(index, child);
                index = child;
            }
        }

        private void Swap(int a, int b)
        {
            T item = heap[a];
            heap[a] = heap[b];
            heap[b] = item;
        }
    }
}
