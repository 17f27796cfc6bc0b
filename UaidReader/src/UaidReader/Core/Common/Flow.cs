/*
 * A cursor over an array that exposes the element at Offset and can copy a run of elements from
 * there. Offset starts at 0, so Current is readable right after construction; a loop that calls
 * MoveNext before reading starts at index 1. After Dispose the array reference is cleared and any
 * further access throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UaidReader.Abstraction;

namespace UaidReader.Core.Common
{
  public class Flow<T> : Disposable, IEnumerator<T>, IEnumerator
  {
    private T[] Data { get; set; }
    public int Offset { get; private set; }
    /// <summary>
    /// Throws IndexOutOfRangeException on an empty array, since Offset 0 has no element.
    /// </summary>
    public T Current => Data[Offset];
    object IEnumerator.Current => Data[Offset];

    public Flow(T[] arr)
    {
      Data = arr ?? throw new ArgumentNullException(nameof(arr));
      Offset = 0;
    }

    public bool MoveNext()
    {
      // Advances only while a next element exists; at the last element it returns false and leaves
      // Offset there.
      if ((Offset + 1) < Data.Length)
      {
        ++Offset;
        return true;
      }
      return false;
    }
    public void Reset()
    {
      Offset = 0;
    }
    protected override void Dispose(bool disposing)
    {
      Data = null;
      base.Dispose(disposing);
    }

    public T[] Take(int Count)
    {
      // Clamps to what remains without moving Offset: with 5 elements and Offset 3, Take(10)
      // copies 2 elements, indexes 3 and 4.
      Count = Math.Min(Count, (Data.Length - Offset));
      var arr = new T[Count];
      Array.Copy(Data, Offset, arr, 0, Count);
      return arr;
    }
  }
}
