using System.Collections.Generic;

namespace osu_common.Helpers
{
    /// <summary>
    /// A list that can also keep itself sorted: AddInPlace inserts an item after every item that
    /// compares less than or equal to it (by Comparer&lt;T&gt;.Default), so equal items keep the
    /// order in which they were added.
    /// </summary>
    internal class pList<T> : List<T>
    {
        internal void AddInPlace(T item)
        {
            Comparer<T> comparer = Comparer<T>.Default;
            int low = 0, high = Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (comparer.Compare(this[middle], item) <= 0)
                    low = middle + 1;
                else
                    high = middle;
            }
            Insert(low, item);
        }
    }
}
