using System;
using System.Collections;

namespace ISYCommon {
	/// <summary>
	/// Sorter for the treeview display
	/// </summary>
	public class NodeCompare : IComparer {
		public enum ComparisonType {
			FullName,
			Name,
			Address,
			Category,
			Location
		}

		/// <summary>
		/// how do we want the list sorted?
		/// </summary>
		public ComparisonType ComparisonMethod { get; set; }

		/// <summary>
		/// the comparison method
		/// </summary>
		/// <param name="x">first node to compare</param>
		/// <param name="y">second node to compare</param>
		/// <returns>sort order</returns>
		public int Compare( object x, object y ) {
			node xx = (node)x;
			node yy = (node)y;

			// Both arguments must be node instances, or the casts throw InvalidCastException. The
			// order is whatever node.CompareTo returns for the chosen ComparisonMethod.
			return xx.CompareTo( yy, ComparisonMethod, xx );
		}
	}
}
