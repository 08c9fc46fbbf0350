/*
 * Stack-based object pools. Acquire pops a pooled object or creates a new one, Release pushes it
 * back, and setting quantity pre-fills the pool up to a count. The base Create returns default, so
 * OlPoolPrefab and OlPoolData supply the real creation. OlPoolDataList is a list that tracks
 * acquired items and returns them to its pool one at a time or all at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OlPool<T> {
  protected Stack<T> stack = new Stack<T>();

  protected virtual T Create() { return default(T); }

  public int quantity
  {
    get
    {
      return stack.Count;
    }

    set
    {
      // Setting a smaller value never shrinks the pool.
      while (stack.Count < value)
      {
        stack.Push(Create());
      }
    }
  }

  public T Acquire()
  {
    return (stack.Count > 0) ? (stack.Pop()) : Create();
  }

  public void Release(T t)
  {
    stack.Push(t);
  }
}

public class OlPoolPrefab : OlPool<GameObject> 
{
  protected GameObject prefab;

  public OlPoolPrefab(GameObject kPrefab)
  {
    prefab = kPrefab;
  }

  protected override GameObject Create()
  {
    return Object.Instantiate(prefab) as GameObject;
  }
}

public class OlPoolData<T> : OlPool<T> where T : new()
{
  protected override T Create()
  {
    return new T();
  }
}

public class OlPoolDataList<T> : List<T> where T : new()
{
  protected OlPoolData<T> pool = new OlPoolData<T>();

  public int quantity
  {
    get
    {
      return this.pool.quantity;
    }

    set
    {
      this.pool.quantity = value;
    }
  }

  public T Acquire()
  {
    T t = pool.Acquire();
    Add(t);
    return t;
  }

  public bool Release(T t)
  {
    pool.Release(t);
    // The item is pushed back to the pool even if it was not in the list; the return value reports
    // only whether it was removed.
    return Remove(t);
  }

  public void ReleaseAll()
  {
    for (int i = 0; i < Count; i++)
    {
      pool.Release(this[i]);
    }

    Clear();
  }
}
