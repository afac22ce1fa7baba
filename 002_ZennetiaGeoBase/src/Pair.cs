using System.Collections.Generic;

namespace Zennetia.GeoBase
{
	/// <summary>Two values; pairs with equal parts are equal, so a pair can be a set or dictionary key.</summary>
	public class Pair<T1, T2>
	{
		public T1 first;
		public T2 second;

		public Pair(T1 first, T2 second)
		{
			this.first = first;
			this.second = second;
		}

		public override bool Equals(object obj)
		{
			var other = obj as Pair<T1, T2>;
			return other != null && EqualityComparer<T1>.Default.Equals(first, other.first)
				&& EqualityComparer<T2>.Default.Equals(second, other.second);
		}

		public override int GetHashCode()
		{
			return EqualityComparer<T1>.Default.GetHashCode(first) * 31 + EqualityComparer<T2>.Default.GetHashCode(second);
		}
	}
}
