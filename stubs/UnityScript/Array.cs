// Stand-in for the UnityScript runtime (UnityScript.Lang.Array): UnityScript's dynamic array, a list of objects.
using System;
using System.Collections;

namespace UnityScript.Lang
{
    // CollectionBase gives Count, Clear, RemoveAt, foreach and IList (IndexOf, Remove, ...).
    [Serializable]
    public class Array : CollectionBase
    {
        public Array() { }

        public Array(params object[] items)
        {
            InnerList.AddRange(items);
        }

        // A built-in array converts to a new Array holding a copy of its items.
        public static implicit operator Array(System.Array items)
        {
            if (items == null) return null;
            Array result = new Array();
            result.InnerList.AddRange(items);
            return result;
        }

        public object this[int index]
        {
            get { return InnerList[index]; }
            set { InnerList[index] = value; }
        }

        // Number of items; setting it cuts the end off or pads with nulls.
        public int length
        {
            get { return InnerList.Count; }
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException("value");
                if (value < InnerList.Count) InnerList.RemoveRange(value, InnerList.Count - value);
                while (InnerList.Count < value) InnerList.Add(null);
            }
        }

        // Appends and returns the new length.
        public int push(object item)
        {
            InnerList.Add(item);
            return InnerList.Count;
        }

        public int Push(object item) { return push(item); }

        // Removes and returns the last item; null when empty.
        public object pop()
        {
            int last = InnerList.Count - 1;
            if (last < 0) return null;
            object item = InnerList[last];
            InnerList.RemoveAt(last);
            return item;
        }

        // Removes count items at start (a negative start counts from the end), inserts items there,
        // and returns the removed items.
        public Array splice(int start, int count, params object[] items)
        {
            int size = InnerList.Count;
            if (start < 0) start = Math.Max(0, size + start);
            if (start > size) start = size;
            count = Math.Max(0, Math.Min(count, size - start));
            Array removed = new Array();
            removed.InnerList.AddRange(InnerList.GetRange(start, count));
            InnerList.RemoveRange(start, count);
            if (items != null) InnerList.InsertRange(start, items);
            return removed;
        }

        // Reverses in place and returns this array.
        public Array reverse()
        {
            InnerList.Reverse();
            return this;
        }

        // A new built-in array of the element type holding the items; InvalidCastException if one does not fit.
        public System.Array ToBuiltin(Type elementType)
        {
            System.Array result = System.Array.CreateInstance(elementType, InnerList.Count);
            InnerList.CopyTo(result);
            return result;
        }
    }
}
