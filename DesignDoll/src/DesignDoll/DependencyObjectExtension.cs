/*
 * Lazily walks the logical tree depth-first, yielding each DependencyObject child before its
 * descendants.
 */
using System.Collections.Generic;
using System.Windows;


namespace DesignDoll
{
	public static class DependencyObjectExtension
	{
		public static IEnumerable<DependencyObject> AllLogicalChildren(this DependencyObject o)
		{
			foreach (var child in LogicalTreeHelper.GetChildren(o))
			{
				// Children that are not DependencyObjects, such as plain strings, are skipped and
				// never descended into.
				if (!(child is DependencyObject))
					continue;

				yield return (DependencyObject)child;

				foreach (var c in ((DependencyObject)child).AllLogicalChildren())
				{
					yield return c;
				}
			}
		}
	}
}
