/*
 * Keeps two Undo histories, one for main mode and one for render mode, and routes every undo call
 * to whichever one SelectUndo holds. Init must run first: until then SelectUndo is null, and each
 * forwarding method returns without doing anything. Switching modes with ChangeSelectUndo clears
 * both histories, so no recorded step survives a mode change.
 */
using System;
using System.Windows;
using Interface;

namespace DesignDoll
{
	public class UndoAdmin
	{
		/// <summary>
		/// The history that all the forwarding methods below act on; it is null until Init runs.
		/// </summary>
		public static Undo SelectUndo;

		private static Undo MainUndo;

		private static Undo RenderUndo;

		/// <summary>
		/// Holds the last mode passed to ChangeSelectUndo.
		/// </summary>
		private static Mode mode;

		private static Func<bool> jk;

		public enum Mode
		{
			MAIN,
			RENDER
		}

		/// <summary>
		/// Creates both histories, selects the main one and calls Undo.bindingInit. It also uses
		/// reflection to read the static MainFunc field of MainWindow and store a Func&lt;bool&gt;
		/// in its slot 9; that predicate reads the static ResourceData field of XNAObject.
		/// </summary>
		public static void Init()
		{
			MainUndo = new Undo();
			RenderUndo = new Undo();
			SelectUndo = MainUndo;
			Undo.bindingInit();

			object mainFunc = typeof(MainWindow).GetField("MainFunc").GetValue(null);
			((dynamic)mainFunc)[9] = new Func<bool>(() =>
			{
				dynamic resourceData = typeof(XNAObject).GetField("ResourceData").GetValue(null);
				// True only when element 2 is in 1..12, element 3 is in 1..31, element 4 is at
				// most 24 and element 5 is at most 60. Elements 4 and 5 have no lower bound.
				return 1 <= resourceData[2] && resourceData[2] <= 12
					&& 1 <= resourceData[3] && resourceData[3] <= 31
					&& resourceData[4] <= 24 && resourceData[5] <= 60;
			});
		}

		public static void ChangeSelectUndo(Mode undoMode)
		{
			mode = undoMode;

			// Both histories are emptied on every call, even one that reselects the current mode.
			MainUndo.ClearUndo();
			RenderUndo.ClearUndo();

			// A value outside the two enum members leaves SelectUndo unchanged, although mode
			// still takes the new value.
			switch (undoMode) {
				case Mode.MAIN:
					SelectUndo = MainUndo;
					break;

				case Mode.RENDER:
					SelectUndo = RenderUndo;
					break;
			}
		}

		/// <summary>
		/// From here on, each method forwards to the selected history and does nothing when none is
		/// selected.
		/// </summary>
		public static void StartUndo(UndoNodeType type = UndoNodeType.Normal)
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.StartUndo(type);
		}

		public static void PauseUndo()
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.PauseUndo();
		}

		public static void ReStartUndo()
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.ReStartUndo();
		}

		public static void UndoUpdate()
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.UndoUpdate();
		}

		public static void SetBeforeAfterData(object setObject, string propertyName, object beforeValue, object afterValue, int index1 = -1, int index2 = -1)
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.SetBeforeAfterData(setObject, propertyName, beforeValue, afterValue, index1, index2);
		}

		public static void SetAfterData(object setObject, string propertyName, object afterValue, int index1 = -1, int index2 = -1)
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.SetAfterData(setObject, propertyName, afterValue, index1, index2);
		}

		public static void SetBeforeData(object setObject, string propertyName, object beforeValue, int index1 = -1, int index2 = -1)
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.SetBeforeData(setObject, propertyName, beforeValue, index1, index2);
		}

		public static void AddActionData(Action before, Action after)
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.AddActionData(before, after);
		}

		public static void EndUndo()
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.EndUndo();
		}

		public static void DisposeUndo()
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.DisposeUndo();
		}

		public static void GoUndo(Window owner)
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.GoUndo(owner);
		}

		public static void GoRedo(Window owner)
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.GoRedo(owner);
		}

		public static void ClearAllUndoData()
		{
			if (SelectUndo == null) {
				return;
			}
			SelectUndo.ClearAllUndoData();
		}
	}
}
