/*
 * Saves and restores up to ten model poses by number. SetPose deep-copies the pose tag data and
 * hand tag data of the one selected model into static slots, and GetPose swaps clones of a slot
 * into that model's tags as one undoable step. Init must run first, since it allocates the slots.
 * PoseTagChangeCheck recomputes a model's pose data and, when bone lengths change, rescales and
 * re-places the pose's control points.
 */
using System;
using System.Windows;
using Microsoft.Xna.Framework;
using System.Reflection;
using Microsoft.Xna.Framework.Graphics;
namespace DesignDoll
{
	//PoseCaptureClass
	internal class PoseCapture
	{
		/// <summary>
		/// Ten slots shared by SetPose and GetPose and indexed by the pose number, so a number
		/// outside 0 to 9 throws; both arrays stay null until Init runs.
		/// </summary>
		static PoseTagData[] PoseTagDataList;
		static HandTagData[] HandTagDataList;

		public static void Init()
		{
            PoseTagDataList = new PoseTagData[10];
            HandTagDataList = new HandTagData[10];
			// Reads the static MainFunc field by reflection and stores a predicate at index 12.
			// The predicate is true only when ResourceData[8] is within 2011 to 2046 and
			// ResourceData[9] is within 24 to 60, both ends included.
			object MainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
			((dynamic)MainFunc)[12] = new Func<bool>(() =>
			{
				object resource = typeof(XNAObject).GetField("ResourceData").GetValue(null);
				return
				2011 <= ((dynamic)resource)[8] &&
				((dynamic)resource)[8] <= 2046 &&
				24 <= ((dynamic)resource)[9] &&
				((dynamic)resource)[9] <= 60;
			});
        }

		//ポーズ保存
		public static void SetPose(int num)
		{
			UC_ObjectListNode objNode = null;
			foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
			{
				if (node.type == PropertyWindowType.MODEL && node.IsSelected)
				{
					objNode = node;
					break;
				}
			}
			// Capture needs a selected model found in the list, exactly one selected object, and a
			// count of exactly 1 at TagCount index 2.
			if (objNode == null || TCObject.SelectedObjCount != 1 || objNode.TagCount[2] != 1)
			{
				Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_poseCaptureError);
				return;
			}

			if (objNode.TagCount[8] >= 2)
			{
				Interface.MyMessageBox.Show(Interface.MainWindow.window, String.Format(Interface.Properties.Resources.message_commandFailed, Interface.Properties.Resources.string_multipleSelection));
				return;
			}

			// Both slots are cleared first, so a model without a hand tag leaves the hand slot
			// null and GetPose then keeps that model's current hand tags.
			PoseTagDataList[num] = null;
			HandTagDataList[num] = null;
			foreach (UC_Tag tag in objNode.TagPanel.Children)
			{
				if (tag.type == PropertyWindowType.POSE)
				{
					PoseTagData ptd = (PoseTagData)AllData.GetData(tag.DataKey);
					// Deep copies keep later edits to the model from changing the saved pose; if
					// several tags share a type, the last one in the panel wins.
					PoseTagDataList[num] = DeepCopy.CloneDeep<PoseTagData>(ptd);
				}
				else if (tag.type == PropertyWindowType.HAND)
				{
					HandTagData htd = (HandTagData)AllData.GetData(tag.DataKey);
					HandTagDataList[num] = DeepCopy.CloneDeep<HandTagData>(htd);
				}
			}
			Interface.TitleText.SetBlinkText("save pose " + num, 3000);
		}

		//ポーズ適用
		public static void GetPose(int num)
		{
			if (PoseTagDataList[num] == null)
			{
				Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_notFound);
				return;
			}
			UC_ObjectListNode objNode = null;
			foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
			{
				if (node.type == PropertyWindowType.MODEL && node.IsSelected)
				{
					objNode = node;
					break;
				}
			}
			// Same selection rule as SetPose, checked only after the slot is known to hold a pose.
			if (objNode == null || TCObject.SelectedObjCount != 1 || objNode.TagCount[2] != 1)
			{
				Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_poseCaptureError);
				return;
			}

			SortActionClass sac = new SortActionClass();
			// The tag order is recorded before any tag is inserted, so undo can restore it.
			sac.SetBeforeList();

			Action ad = null;
			Action rad = null;

			for (int i = 0; i < objNode.TagPanel.Children.Count; i++)
			{
				UC_Tag tag = objNode.TagPanel.Children[i] as UC_Tag;
				if (tag != null)
				{
					UC_Tag newTag = null;
					if (tag.type == PropertyWindowType.POSE)
					{
						// Each apply clones the slot again, so one saved pose can be applied many
						// times without tags sharing data.
						newTag = new UC_Tag(DeepCopy.CloneDeep<PoseTagData>(PoseTagDataList[num]));
					}
					else if (tag.type == PropertyWindowType.HAND && HandTagDataList[num] != null)
					{
						newTag = new UC_Tag(DeepCopy.CloneDeep<HandTagData>(HandTagDataList[num]));
					}
					if (newTag != null)
					{
						// The first delegate undoes the swap: it disconnects the new tag and
						// repairs the old one. The second delegate redoes it the other way round.
						ad += newTag.RemoveConect;
						rad += newTag.Repair;
						ad += tag.Repair;
						rad += tag.RemoveConect;
						// The new tag is inserted at the old tag's index and the old tag is then
						// disconnected, so the tag order is kept.
						TCObject.AddTag(objNode, newTag, i, false);
						tag.RemoveConect();
					}
				}
			}
			objNode.ChangeTagEvent();
			ad += objNode.ChangeTagEvent;
			rad += objNode.ChangeTagEvent;

			sac.setAfterList();
			ad += sac.SortBefore;
			rad += sac.SortAfter;

			// The delegates are added between StartUndo and EndUndo, so the whole swap undoes as
			// one step.
			UndoAdmin.StartUndo(UndoNodeType.Normal);
			UndoAdmin.AddActionData(ad, rad);
			PropertyWindowAdmin.ChangePropertyWindow();
			UndoAdmin.EndUndo();
			Interface.TitleText.SetBlinkText("apply pose" + num, 3000);
		}
	}

	//PoseTag設定変更を検知し、ReverseTransformを再計算する
	class PoseTagChangeCheck
	{

		public static void Check(UC_ObjectListNode o)
		{
			if (o.type != PropertyWindowType.MODEL) return;
			foreach (UC_Tag t in o.TagPanel.Children)
			{
				if (t.type == PropertyWindowType.POSE)
				{
					PoseTagData ptd = (PoseTagData)(AllData.GetData(t.DataKey));
					float[] beforeLength = new float[Contents.baseBoneData.BoneCount];
					float[] afterLength = new float[Contents.baseBoneData.BoneCount];
					for (int i = 1; i < Contents.baseBoneData.BoneCount; i++)
					{
						// Each entry is the distance from bone i to its parent in
						// SkeletonHierarchy. Bone 0 is skipped and its length stays 0.
						beforeLength[i] = (ptd.reverseTransform[Contents.baseBoneData.SkeletonHierarchy[i]].Translation - ptd.reverseTransform[i].Translation).Length();
					}
					PropertyWindow_Pose.RecalculationReverse(o, ptd);
					for (int i = 1; i < Contents.baseBoneData.BoneCount; i++)
					{
						afterLength[i] = (ptd.reverseTransform[Contents.baseBoneData.SkeletonHierarchy[i]].Translation - ptd.reverseTransform[i].Translation).Length();
					}
					for (int i = 1; i < Contents.baseBoneData.BoneCount; i++)
					{
						// Any bone whose length moves by more than 0.01 starts one rescale, and
						// the break stops any second rescale.
						if (Math.Abs(beforeLength[i] - afterLength[i]) > 0.01f)
						{
							//脊椎からつま先までの長さを取得する
							float beforeSum = beforeLength[2] + beforeLength[3] + beforeLength[4] + beforeLength[5] + beforeLength[6];
							float afterSum = afterLength[2] + afterLength[3] + afterLength[4] + afterLength[5] + afterLength[6];
							//サイズ比を求める
							float ratio = afterSum / beforeSum;
							//Positionから算出
							Vector3 wp = (ptd.ControlList[1].position - ptd.ControlList[0].position) * ratio;
							Vector3 asp = (ptd.ControlList[2].position - ptd.ControlList[0].position) * ratio;
							AllData.SetData(ptd.ControlList[0], "position", ptd.reverseTransform[0].Translation, ptd._protect);
							AllData.SetData(ptd.ControlList[1], "position", ptd.reverseTransform[0].Translation + wp, ptd._protect);
							AllData.SetData(ptd.ControlList[2], "position", ptd.reverseTransform[0].Translation + asp, ptd._protect);
							// Controls 3 to 6 are not scaled; they are set straight to the
							// translations of bones 12, 17, 21 and 25.
							AllData.SetData(ptd.ControlList[3], "position", ptd.reverseTransform[12].Translation, ptd._protect);
							AllData.SetData(ptd.ControlList[4], "position", ptd.reverseTransform[17].Translation, ptd._protect);
							AllData.SetData(ptd.ControlList[5], "position", ptd.reverseTransform[21].Translation, ptd._protect);
							AllData.SetData(ptd.ControlList[6], "position", ptd.reverseTransform[25].Translation, ptd._protect);
							break;
						}
					}
				}
			}
		}
	}
}
