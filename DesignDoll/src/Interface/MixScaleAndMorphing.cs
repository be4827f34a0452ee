/*
 * Merges the scale and morphing tags of the selected objects into averaged tags on the clicked
 * object, as one undoable step. It gathers tag data from every selected node and builds new tags
 * whose values are means. It then removes the other selected nodes and the clicked node's old
 * morphing and scale tags, attaches the new tags and records the list order. Undo and redo are
 * multicast delegates built in the same order as the changes, so undo repairs the removed items
 * before it detaches the new tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DesignDoll;
using Interface.Properties;

namespace Interface
{
	internal class MixScaleAndMorphing
	{
		public static void Apply(UC_ObjectListNode clickObject)
		{
			if (clickObject == null) { return; }

			// With fewer than two selected objects, the method shows a message and changes
			// nothing.
			if (TCObject.SelectedObjCount <= 1)
			{
				MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_commandFailed, Resources.string_multipleSelection), false);
				return;
			}

			var morphingTagDataList = new List<MorphingTagData>();
			var scaleTagDataList = new List<ScaleTagData>();

			foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
			{
				if (node.IsSelected == true)
				{
					foreach (UC_Tag tag in node.TagPanel.Children)
					{
						Data data = AllData.GetData(tag.DataKey);
						if (data.BaseDataType == PropertyWindowType.MORPHING)
						{
							morphingTagDataList.Add((MorphingTagData)data);
						}
						else if (data.BaseDataType == PropertyWindowType.SCALE)
						{
							scaleTagDataList.Add((ScaleTagData)data);
						}
					}
				}
			}

			// Mixing needs two or more tags of one kind; the other kind may have just one, which
			// is then copied as its own average.
			if (scaleTagDataList.Count < 2 && morphingTagDataList.Count < 2)
			{
				MyMessageBox.Show(MainWindow.window, Resources.message_mixError, false);
				return;
			}

			UC_Tag morphingTag = null;
			UC_Tag scaleTag = null;

			if (morphingTagDataList.Count > 0)
			{
				morphingTag = new UC_Tag(PropertyWindowType.MORPHING);
				// The new tag's data is fetched through its DataKey and filled in below.
				var newMorphingTag = (MorphingTagData)AllData.GetData(morphingTag.DataKey);

				float[][] newMorphingData = new float[ModelParts.targetModel.Length][];
				for (int i = 0; i < newMorphingData.Count(); i++)
				{
					newMorphingData[i] = new float[ModelParts.targetModel[i].Length];
				}

				// Each source adds its value times 1/count, which gives the mean; sources of 0.2,
				// 0.5 and 0.6 sum to about 0.433, stored after rounding as 0.43.
				float invCount = 1f / morphingTagDataList.Count;
				foreach (var morphingTagData in morphingTagDataList)
				{
					for (int i = 0; i < newMorphingData.Count(); i++)
					{
						for (int ii = 0; ii < newMorphingData[i].Count(); ii++)
						{
							newMorphingData[i][ii] += morphingTagData.GetMorphingData(i, ii) * invCount;
						}
					}
				}

				// Values are written by naming the field in SpeedSettingListReady, followed by one
				// SpeedSettingList call per element.
				AllData.SpeedSettingListReady(newMorphingTag, "_morphingData");
				for (int i = 0; i < newMorphingData.Count(); i++)
				{
					for (int ii = 0; ii < newMorphingData[i].Count(); ii++)
					{
						AllData.SpeedSettingList(i, ii, (float)Math.Round(newMorphingData[i][ii], 2));
					}
				}
			}

			if (scaleTagDataList.Count > 0)
			{
				scaleTag = new UC_Tag(PropertyWindowType.SCALE);
				var newScaleTag = (ScaleTagData)AllData.GetData(scaleTag.DataKey);

				// The arrays are sized from the new tag, and every source tag is read up to those
				// same lengths.
				Microsoft.Xna.Framework.Vector3[] newScaleData = new Microsoft.Xna.Framework.Vector3[newScaleTag.scaleData.Count];
				Microsoft.Xna.Framework.Vector3[] newStartOffsetData = new Microsoft.Xna.Framework.Vector3[newScaleTag.startOffsetData.Count];
				Microsoft.Xna.Framework.Vector3[] newEndOffsetData = new Microsoft.Xna.Framework.Vector3[newScaleTag.endOffsetData.Count];

				float invCount = 1f / scaleTagDataList.Count;
				foreach (var scaleTagData in scaleTagDataList)
				{
					for (int i = 0; i < newScaleData.Length; i++)
					{
						newScaleData[i] += scaleTagData.scaleData[i] * invCount;
					}
					for (int i = 0; i < newStartOffsetData.Length; i++)
					{
						newStartOffsetData[i] += scaleTagData.startOffsetData[i] * invCount;
					}
					for (int i = 0; i < newEndOffsetData.Length; i++)
					{
						newEndOffsetData[i] += scaleTagData.endOffsetData[i] * invCount;
					}
				}

				AllData.SpeedSettingListReady(newScaleTag, "_scaleData");
				for (int i = 0; i < newScaleTag.scaleData.Count; i++)
				{
					AllData.SpeedSettingList(i, newScaleData[i]);
				}

				AllData.SpeedSettingListReady(newScaleTag, "_startOffsetData");
				for (int i = 0; i < newScaleTag.startOffsetData.Count; i++)
				{
					AllData.SpeedSettingList(i, newStartOffsetData[i]);
				}

				AllData.SpeedSettingListReady(newScaleTag, "_endOffsetData");
				for (int i = 0; i < newScaleTag.endOffsetData.Count; i++)
				{
					AllData.SpeedSettingList(i, newEndOffsetData[i]);
				}
			}

			if (morphingTag == null && scaleTag == null)
			{
				MyMessageBox.Show(MainWindow.window, string.Format(Resources.message_error, Resources.string_mixModel), false);
				return;
			}

			Action undoAction = null;
			Action redoAction = null;

			var sortAction = new SortActionClass();
			// The list order is captured before any removal so that undo can restore it.
			sortAction.SetBeforeList();

			foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
			{
				if (node.IsSelected == true)
				{
					// Other selected objects are removed as a whole, while the clicked object
					// loses only its morphing and scale tags.
					if (node != clickObject)
					{
						undoAction += node.Repair;
						redoAction += node.RemoveConect;
					}
					else
					{
						foreach (UC_Tag tag in node.TagPanel.Children)
						{
							Data data = AllData.GetData(tag.DataKey);
							if (data.BaseDataType == PropertyWindowType.MORPHING || data.BaseDataType == PropertyWindowType.SCALE)
							{
								undoAction += tag.Repair;
								redoAction += tag.RemoveConect;
							}
						}
					}
				}
			}
			// The removals happen now; redo is invoked before the new tags are added to it, so
			// this first call only removes.
			redoAction();

			if (scaleTag != null)
			{
				TCObject.AddTag(clickObject, scaleTag, -1, false);
				// Delegates run in the order they were added, so undo detaches the new tag only
				// after the earlier Repair calls.
				undoAction += scaleTag.RemoveConect;
				redoAction += scaleTag.Repair;
			}

			if (morphingTag != null)
			{
				TCObject.AddTag(clickObject, morphingTag, -1, false);
				undoAction += morphingTag.RemoveConect;
				redoAction += morphingTag.Repair;
			}

			// The after list is captured once all changes are made, so SortAfter replays the final
			// order.
			sortAction.setAfterList();
			undoAction += sortAction.SortBefore;
			redoAction += sortAction.SortAfter;

			clickObject.ChangeTagEvent();
			undoAction += clickObject.ChangeTagEvent;
			redoAction += clickObject.ChangeTagEvent;

			// ここから、操作の記録開始
			UndoAdmin.StartUndo(UndoNodeType.Normal);

			// 選択状態の解除
			foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
			{
				// Only the clicked object stays selected and every tag is deselected, inside the
				// undo record begun above.
				TCObject.ChangeIsSelected(node, node == clickObject ? true : false);

				foreach (UC_Tag tag in node.TagPanel.Children)
				{
					TCObject.ChangeIsSelected(node, tag, false);
				}
			}

			// The delegate pair is added between StartUndo and EndUndo, in the same record as the
			// selection changes.
			UndoAdmin.AddActionData(undoAction, redoAction);
			PropertyWindowAdmin.SelectPropertyWindowAllChanged();
			UndoAdmin.EndUndo();

			morphingTagDataList.Clear();
			scaleTagDataList.Clear();
		}
	}
}
