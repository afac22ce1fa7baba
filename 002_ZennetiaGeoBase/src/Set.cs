using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase
{
	/// <summary>
	/// The <see cref="Set{T}"/> class provides a modifiable,
	/// unordered set of strongly typed objects.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	[Unobfuscated]
	public class Set<T> : ICollection<T>
	{
		/// <summary>
		/// Elements are stored as dictionary keys, and the bool value is never read, so membership,
		/// uniqueness and null handling all follow the dictionary's key rules and its default
		/// equality comparer.
		/// </summary>
		Dictionary<T, bool> set;

		/// <summary>
		/// Create a new instance of a <see cref="Set{T}"/>.
		/// </summary>
		public Set()
		{
			set = new Dictionary<T, bool>();
		}

		/// <summary>
		/// Create a new instance of a <see cref="Set{T}"/>
		/// and allocate the argument size.
		/// </summary>
		/// <param name="size"></param>
		public Set(Int32 size)
		{
			set = new Dictionary<T, bool>(size);
		}

		/// <summary>
		/// Create a new instance of a <see cref="Set{T}"/>
		/// and initialize with all elements in <see cref="IEnumerable{T}"/>
		/// </summary>
		/// <param name="list"></param>
		public Set(IEnumerable<T> list)
		{
			set = new Dictionary<T, bool>();
			AddRange(list);
		}

		internal Set(Set<T> otherSet)
		{
			set = new Dictionary<T, bool>(otherSet.set);
		}

		/// <summary>
		/// Adds all elements in <see cref="IEnumerable{T}"/> to the set.
		/// </summary>
		/// <param name="list"></param>
		public void AddRange(IEnumerable<T> list)
		{
			if (list != null)
				foreach (T item in list)
					set[item] = true;
		}

		public Boolean Intersects(Set<T> other)
		{
			// Iterating the smaller set bounds the work by the smaller count. With equal counts no
			// swap happens, so the recursion always ends.
			if (other.Count < Count)
				return other.Intersects(this);

			foreach (T item in this)
				if (other.Contains(item))
					return true;

			return false;
		}

		internal Set<T> IntersectionWith(Set<T> other)
		{
			// Calls itself with the operands swapped so that the loop always runs over the smaller
			// set. For counts 3 and 100, it does 3 lookups instead of 100.
			if (Count > other.Count)
				return other.IntersectionWith(this);

			Set<T> newSet = new Set<T>();

			foreach (T item in this)
				if (other.Contains(item))
					newSet.Add(item);

			return newSet;
		}

		/// <summary>
		/// Stops at the first element found, so it may enumerate only part of the sequence. An
		/// empty sequence gives false.
		/// </summary>
		public Boolean Intersects(IEnumerable<T> other)
		{
			foreach (T item in other)
			{
				if (Contains(item))
					return true;
			}
			return false;
		}

		/// <summary>
		/// True when every element of other is in this set, so an empty other always gives true.
		/// </summary>
		public Boolean HasSubset(Set<T> other)
		{
			foreach (T item in other)
			{
				if (!Contains(item))
					return false;
			}
			return true;
		}


		/// <summary>
		/// Returns the set as an array.
		/// </summary>
		/// <returns></returns>
		public T[] ToArray()
		{
			T[] newSet = new T[set.Count];
			set.Keys.CopyTo(newSet, 0);
			return newSet;
		}

		/// <summary>
		/// Determines whether this set equals the passed object.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			Set<T> set = obj as Set<T>;
			if (set == null)
				return false;
			return Equals(set);
		}

		/// <summary>
		/// Gets a hash code built from the elements of this set.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// XOR ignores order, so equal sets give the same hash whatever their enumeration
			// order. Null elements add nothing to the hash. Two equal elements cancel out, so the
			// hash is only a coarse filter.
			Int32 hash = 0;
			foreach (T item in this)
				if (item != null)
					hash ^= item.GetHashCode();
			return hash;
		}

		/// <summary>
		/// Determines if this set equals the other set.
		/// </summary>
		/// <param name="other"></param>
		/// <returns>
		/// <c>true</c>, if the other set contains the same objects as this set;
		/// otherwise, <c>false</c>.
		/// </returns>
		public Boolean Equals(Set<T> other)
		{
			if (other == null)
				return false;
			// Equal counts plus one-way containment are enough here, because neither set can hold
			// duplicates.
			if (Count != other.Count)
				return false;
			foreach (T item in this)
				if (!other.Contains(item))
					return false;
			return true;
		}

		/// <summary>
		/// Adds an element to the set.
		/// </summary>
		/// <param name="item"></param>
		public void Add(T item)
		{
			// Assigning through the indexer overwrites an existing key instead of throwing. OnAdd
			// still fires when the item was already present.
			set[item] = true;
			if (OnAdd != null)
				OnAdd(item);
		}

		/// <summary>
		/// Clears the set.
		/// </summary>
		public void Clear()
		{
			set.Clear();
		}

		/// <summary>
		/// Determines whether the set contains the item.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		public Boolean Contains(T item)
		{
			return set.ContainsKey(item);
		}

		/// <summary>
		/// Copies all elements of the set to the given array.
		/// </summary>
		/// <param name="array"></param>
		/// <param name="arrayIndex"></param>
		public void CopyTo(T[] array, int arrayIndex)
		{
			set.Keys.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets the size of this set
		/// </summary>
		public Int32 Count
		{
			get
			{
				return set.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this
		/// instance is read only.
		/// </summary>
		public Boolean IsReadOnly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Removes an element from the set.
		/// </summary>
		/// <param name="item"></param>
		public Boolean Remove(T item)
		{
			return set.Remove(item);
		}

		/// <summary>
		/// Returns default(T) when the set is empty, which looks the same as a stored default
		/// value. The item chosen follows the dictionary's order and is not guaranteed.
		/// </summary>
		public T Any()
		{
			IEnumerator<T> enumerator = this.GetEnumerator();
			if (!enumerator.MoveNext())
				return default (T);
			return enumerator.Current;
		}
        
        /// <summary>
        /// Only Add raises this event. AddRange, the constructors and IntersectionWith's source
        /// sets do not.
        /// </summary>
        public event Action<T> OnAdd;

		/// <summary>
		/// Gets an enumerator that can be used for iterating the set.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<T> GetEnumerator()
		{
			return new Enumerator(set);
		}

		/// <summary>
		/// Gets an enumerator that can be used for iterating the set.
		/// </summary>
		/// <returns></returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return new Enumerator(set);
		}

		/// <summary>
		/// Enumerator for iterating a <see cref="Set{T}"/>
		/// </summary>
		public class Enumerator : IEnumerator<T>
		{
			Dictionary<T, bool>.Enumerator enumerator;
			Dictionary<T, bool> set;

			/// <summary>
			/// Create an instance of <see cref="Enumerator"/>
			/// for internal use.
			/// </summary>
			/// <param name="set"></param>
			public Enumerator(Dictionary<T, bool> set)
			{
				this.enumerator = set.GetEnumerator();
				this.set = set;
			}

			/// <summary>
			/// Gets the current element.
			/// </summary>
			public T Current
			{
				get { return enumerator.Current.Key; }
			}

			/// <summary>
			/// Releases unmanaged resources and performs
			/// other cleanup operations before the
			/// <see cref="Enumerator"/> is reclaimed by garbage
			/// collection.
			/// </summary>
			~Enumerator()
			{
				// When finalizing, the wrapped struct enumerator is left alone. Only an explicit
				// Dispose releases it.
				Dispose(false);
			}

			private void Dispose(bool disposing)
			{
				if (disposing) enumerator.Dispose();
			}

			/// <summary>
			/// Releases all resources used by the <see cref="Enumerator"/>
			/// </summary>
			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			/// <summary>
			/// Gets the current untyped element.
			/// </summary>
			object System.Collections.IEnumerator.Current
			{
				get { return enumerator.Current.Key; }
			}

			/// <summary>
			/// Advances the enumerator to the next element of the enumeration.
			/// </summary>
			public Boolean MoveNext()
			{
				return enumerator.MoveNext();
			}

			/// <summary>
			/// Sets the enumerator to its initial position, which is before
			/// the first element in the collection.
			/// </summary>
			public void Reset()
			{
				// Takes a fresh dictionary enumerator, since the struct one cannot be rewound in
				// place.
				enumerator = set.GetEnumerator();
			}
		}
	}
}
