/*
 * A stack with fixed capacity. Once it is full, pushing drops the oldest entry by shifting every
 * element down one slot, so only the newest Size entries remain.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace TerraBrush.Undo
{
    [Serializable]
    class FixedSizeStack<T>
    {
        public int Size { get; set; }
        public int Count { get; set; }

        private T[] array;

        public FixedSizeStack(int size)
        {
            this.Size = size;
            array = new T[Size];
        }

        public void Push(T value)
        {
            if (Count < Size)
            {
                array[Count] = value;
                ++Count;
            }
            else
            {
                // The stack is full, so entries slide left to discard array[0], and the new value
                // replaces the top.
                for (int i = 1; i < Count; i++)
                {
                    array[i - 1] = array[i];
                }
                array[Count - 1] = value;
            }
        }

        /// <summary>
        /// Peek and Pop read index Count - 1, so they need Count above zero.
        /// </summary>
        public T Peek()
        {
            return PeekAt(Count - 1);
        }

        public T PeekAt(int index)
        {
            return array[index];
        }

        public T Pop()
        {
            T value = array[Count - 1];
            // Resets the freed slot so the array stops holding the popped value.
            array[Count - 1] = default(T);
            Count--;
            return value;
        }

        public void Clear()
        {
            for (int i = 0; i < Count; i++)
            {
                array[i] = default(T);
            }
            Count = 0;
        }
    }
}
