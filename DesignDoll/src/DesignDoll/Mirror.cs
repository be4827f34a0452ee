/*
 * Maps a bone index to its mirrored partner through a fixed table of nine left/right pairs.
 * GetLeftPair and GetRightPair search in one direction and first check the main window's symmetry
 * checkbox for the bone's range. GetPair searches both directions and ignores the checkboxes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;


using BonePair = DesignDoll.Mirror.BonePair;

namespace DesignDoll
{
	public class Mirror
	{
		/// <summary>
		/// Left indexes 9–13 and 19–22 pair with 14–18 and 23–26; indexes 0–8 have no partner.
		/// </summary>
		static List<BonePair> pairList;

		static Mirror()
		{
			pairList = new List<BonePair>();
			pairList.Add(new BonePair(9, 14));
			pairList.Add(new BonePair(10, 15));
			pairList.Add(new BonePair(11, 16));
			pairList.Add(new BonePair(12, 17));
			pairList.Add(new BonePair(13, 18));
			pairList.Add(new BonePair(19, 23));
			pairList.Add(new BonePair(20, 24));
			pairList.Add(new BonePair(21, 25));
			pairList.Add(new BonePair(22, 26));
		}

		/// <summary>
		/// Returns -3 when the checkbox for the bone's range (0–8, 9–18, 19–26) is unchecked, the
		/// right partner of a left bone, -2 for a right bone, otherwise -1; e.g. 10 gives 15, 15
		/// gives -2. Indexes outside 0–26 skip the checkbox test.
		/// </summary>
		public static int GetLeftPair(int left)
		{
			foreach (var item in pairList)
			{
				if (left >= 0 && left <= 8)
				{
					if (Interface.MainWindow.window.CheckBox_Symmetry_spine.IsChecked) { }
					else { return -3; }
				}
				else if (left >= 9 && left <= 18)
				{
					if (Interface.MainWindow.window.CheckBox_Symmetry_arm.IsChecked) { }
					else { return -3; }
				}
				else if (left >= 19 && left <= 26)
				{
					if (Interface.MainWindow.window.CheckBox_Symmetry_leg.IsChecked) { }
					else { return -3; }
				}
				if (item.Left == left)
				{
					return item.Right;
				}
				if (item.Right == left)
				{
					return -2;
				}
			}
			return -1;
		}
		/// <summary>
		/// Mirror of GetLeftPair: 15 gives 10, 10 gives -2.
		/// </summary>
		public static int GetRightPair(int right)
		{
			foreach (var item in pairList)
			{
				if (right >= 0 && right <= 8)
				{
					if (Interface.MainWindow.window.CheckBox_Symmetry_spine.IsChecked) {}
					else { return -3; }
				}
				else if (right >= 9 && right <= 18)
				{
					if (Interface.MainWindow.window.CheckBox_Symmetry_arm.IsChecked) { }
					else { return -3; }
				}
				else if (right >= 19 && right <= 26)
				{
					if (Interface.MainWindow.window.CheckBox_Symmetry_leg.IsChecked) { }
					else { return -3; }
				}
				if (item.Right == right)
				{
					return item.Left;
				}
				if (item.Left == right)
				{
					return -2;
				}
			}
			return -1;
		}

		/// <summary>
		/// E.g. 23 gives 19 and 19 gives 23.
		/// </summary>
		public static int GetPair(int bone)
		{
			foreach (var item in pairList)
			{
				if (item.Right == bone)
				{
					return item.Left;
				}
				if (item.Left == bone)
				{
					return item.Right;
				}
			}
			return -1;
		}

		#region BonePair
		public struct BonePair
		{
			public int Left;
			public int Right;
			public BonePair(int L, int R)
			{
				Left = L;
				Right = R;
			}
		}
		#endregion
	}
}
