using System;
using System.Collections;
using System.Collections.Generic;

namespace Almevex.Util
{
	/// <summary>
	/// A thread-safe hashtable, just like Dictionary but whose members are guaranteed
	/// to be thread safe for use in multi-threaded programs.
	/// </summary>
	internal class SafeDictionary<TKey,TValue>: IDictionary<TKey,TValue>, IDictionary
	{

    /// <summary>
    /// The underlying Dictionary structure.
    /// </summary>
    private readonly IDictionary<TKey,TValue> _underlying;
    
    /// Exposes the underlying dictionary instance.
    /// Strictly speaking this violates the contract but is necessary for the moment for backwards compatibility
    public IDictionary<TKey,TValue> Underlying
    {
      // Reads and writes through this reference do not take this object's lock, so they are not
      // serialized with the members below.
      get { return this._underlying;}
    }
    
		/// <summary>
		/// Default constructor.
		/// </summary>
		public SafeDictionary()
		{
			this._underlying = new Dictionary<TKey,TValue>();
		}

		/// <summary>
		/// Constructor with another IDictionary as an argument.
		/// </summary>
		/// <param name="dictionary"></param>
		public SafeDictionary(IDictionary<TKey,TValue> dictionary)
		{
			if(dictionary == null)
				this._underlying = new Dictionary<TKey,TValue>();
			else
				this._underlying = new Dictionary<TKey,TValue>(dictionary);
		}

		/// <summary>
		/// Constructor witht a custom comparer 
		/// </summary>
		/// <param name="comparer"></param>
		public SafeDictionary(IEqualityComparer<TKey> comparer)
		{
			this._underlying = new Dictionary<TKey,TValue>(comparer);
		}

		/// <summary>
		/// Constructor with a custom capacity.
		/// </summary>
		/// <param name="capacity"></param>
		public SafeDictionary(int capacity)
		{
			this._underlying = new Dictionary<TKey,TValue>(capacity);
		}

		/// <summary>
		/// Creates a sfae dictionary with a custom capacity and comparer.
		/// </summary>
		/// <param name="capacity"></param>
		/// <param name="comparer"></param>
		public SafeDictionary(int capacity, IEqualityComparer<TKey> comparer)
		{
			this._underlying = new Dictionary<TKey,TValue>(capacity, comparer);
		}

		/// <inheritdoc/>
		public TValue this [TKey key]
		{
			get
			{
				lock(this)
				{
					// A missing key yields default(TValue) rather than the KeyNotFoundException a
					// plain Dictionary would throw.
					return this._underlying.ContainsKey(key) ? this._underlying[key] : default(TValue);
				}
			}

			set
			{
        lock(this)
        {
          this._underlying[key] = value;
        }
			}
		}

    /* IDictionary implementation */
    public object this[object key]
    {
      get
			{
				lock(this)
				{
					// A missing key yields null here as well.
					return ((IDictionary)this._underlying).Contains(key) ? ((IDictionary)_underlying)[key] : null;
				}
			}

			set
			{
        lock(this)
        {
          ((IDictionary)this._underlying)[key] = value;
        }
			}
    }

    /// <inheritdoc/>
		public void Add(TKey key, TValue value)
		{
			lock(this)
			{
				this._underlying.Add(key,value);
			}
		}

		/// <inheritdoc/>
		public bool ContainsKey(TKey key)
		{
			lock(this)
			{
				return this._underlying.ContainsKey(key);
			}
		}

		/// <inheritdoc/>
		public ICollection<TKey> Keys
		{
			get
			{
				lock(this)
				{
					// Returns a snapshot list, not a live view, so later adds and removes are not
					// reflected.
					return new List<TKey>(this._underlying.Keys);
				}
			}
		}

		/// <inheritdoc/>
		public bool Remove(TKey key)
		{
			lock(this)
			{
				return this._underlying.Remove(key);
			}
		}

		/// <inheritdoc/>
		public bool TryGetValue(TKey key, out TValue value)
		{
			lock(this)
			{
				return this._underlying.TryGetValue(key,out value);
			}
		}

		/// <summary>
		/// This property is synchronized and returns a copy of the Values collection of the
		/// underlying dictionary.
		/// </summary>
		public ICollection<TValue> Values
		{
			get
			{
				lock(this)
				{
					return new List<TValue>(this._underlying.Values);
				}
			}
		}

		/// <inheritdoc/>
		public void Add(KeyValuePair<TKey, TValue> item)
		{
			lock(this)
			{
				this._underlying.Add(item);
			}
		}

		/// <inheritdoc/>
		public void Clear()
		{
			lock(this)
			{
				this._underlying.Clear();
			}
		}

		/// <inheritdoc/>
		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			lock(this)
			{
				return this._underlying.Contains(item);
			}
		}

		/// <inheritdoc/>
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			lock(this)
			{
				this._underlying.CopyTo(array,arrayIndex);
			}
		}

		/// <inheritdoc/>
		public int Count
		{
			get
			{
				lock(this)
				{
					return this._underlying.Count;
				}
			}
		}

		/// <inheritdoc/>
		public bool IsReadOnly
		{
			get
			{
				lock(this)
				{
					return this._underlying.IsReadOnly;
				}
			}
		}

		/// <inheritdoc/>
		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			lock(this)
			{
				return this._underlying.Remove(item);
			}
		}

		/// <inheritdoc/>
		public IEnumerator<KeyValuePair<TKey, TValue>>	GetEnumerator()
		{
			lock(this)
			{
        // Enumerating a copy lets callers iterate outside the lock without being invalidated by
        // concurrent changes. Later changes are not seen.
        return new List<KeyValuePair<TKey, TValue>>(this._underlying).GetEnumerator();
			}
    }
    
    IEnumerator IEnumerable.GetEnumerator()
    {
			lock(this)
			{
        return GetEnumerator();
			}
    }
  
    // IDictionary members
    public void Add(object key, object value)
    {
			lock(this)
			{
				((IDictionary)this._underlying).Add(key,value);
			}
    }
    
    public bool Contains(object key)
    {
			lock(this)
			{
				return ((IDictionary)this._underlying).Contains(key);
			}
    }
    
    IDictionaryEnumerator IDictionary.GetEnumerator()
    {
			lock(this)
			{
				// The cast holds because every constructor stores a Dictionary. The copy keeps the
				// original comparer so key lookups in the snapshot behave the same.
				return ((IDictionary)new Dictionary<TKey,TValue>(this._underlying, ((Dictionary<TKey,TValue>)this._underlying).Comparer)).GetEnumerator();
			}
    }
    
    public bool IsFixedSize
    {
      get
			{
				lock(this)
				{
					return ((IDictionary)this._underlying).IsFixedSize;
				}
			}
    }
    
    ICollection IDictionary.Keys
    {
      get
			{
				lock(this)
				{
					return new ArrayList(((IDictionary)this._underlying).Keys);
				}
			}
    }
      
    
    public void Remove(object key)
    {
			lock(this)
			{
				((IDictionary)this._underlying).Remove(key);
			}
    }
      
    ICollection IDictionary.Values
    {
      get
			{
				lock(this)
				{
					return new ArrayList(((IDictionary)this._underlying).Values);
				}
			}
    }

    // ICollection methods (needed to inherit from ICollection)
    public void CopyTo(Array array,int index)
    {
      lock(this)
      {
        ((IDictionary)this._underlying).CopyTo(array, index);
      }
    }
    
    public bool IsSynchronized
    {
      get
			{
				lock(this)
				{
					return true;
				}
			}
    }
    
    public object SyncRoot
    {
      get
			{
				lock(this)
				{
					// Every member locks this same object, so an external lock on SyncRoot
					// excludes all of them.
					return this;
				}
			}
    }
	}
}
