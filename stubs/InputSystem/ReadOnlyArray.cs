// Stand-in for the Input System (com.unity.inputsystem): UnityEngine.InputSystem.Utilities.ReadOnlyArray<T>.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>A read-only view on (a slice of) an array, as the Input System hands out its lists.</summary>
    public struct ReadOnlyArray<TValue> : IReadOnlyList<TValue>
    {
        internal TValue[] m_Array;
        internal int m_StartIndex;
        internal int m_Length;

        public ReadOnlyArray(TValue[] array)
        {
            m_Array = array;
            m_StartIndex = 0;
            m_Length = array?.Length ?? 0;
        }

        public int Count => m_Length;

        public TValue this[int index]
        {
            get
            {
                if (index < 0 || index >= m_Length)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return m_Array[m_StartIndex + index];
            }
        }

        public IEnumerator<TValue> GetEnumerator()
        {
            for (var i = 0; i < m_Length; ++i)
                yield return m_Array[m_StartIndex + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
