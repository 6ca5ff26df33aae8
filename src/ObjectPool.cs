/*
 * Pool of preallocated objects handed out by Get and all released at once by Reset.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolItem<T> where T : new()
{
	public PoolItem() { this.item = new T (); }
	public T item;
	/// <summary>
	/// True means the item is free to hand out.
	/// </summary>
	public bool valid;
}

class ObjectPool<T> where T : new()
{
	List<PoolItem<T>> elements = new List<PoolItem<T>> ();

	public ObjectPool (int capacity)
	{
		for (int i=0; i<capacity; i++) {
			PoolItem<T> element = new PoolItem<T> ();

			element.valid = true;
			elements.Add (element);
		}
	}

    T Expand()
    {
        // Items added on demand start with valid false, so they are already taken when returned.
        PoolItem<T> element = new PoolItem<T>();
        elements.Add(element);
        return element.item;
    }

    public T Get()
    {
        var element = elements.Find(delegate(PoolItem<T> x)
        {
            return (x.valid == true);
        });

        if (element != null)
        {
            element.valid = false;
            return element.item;
        }
        return this.Expand();
    }

	/// <summary>
	/// Marks items free without resetting their contents.
	/// </summary>
	public void Reset(){
		for (int i=0; i<elements.Count; i++) {
			elements [i].valid = true;
		}
	}
}
