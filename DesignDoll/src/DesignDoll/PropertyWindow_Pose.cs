using System;
using System.Collections.Generic;
using Interface.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PipelineLibrary;

namespace DesignDoll
{
    /// <summary>
    /// ポーズタグプロパティウインドウ（ポーズツール）
    /// </summary>
    public class PropertyWindow_Pose : TagPropertyWindow
    {
        /// <summary>クリックで始まった操作</summary>
        public enum PoseToolActionType
        {
            NONE,
            /// <summary>範囲選択</summary>
            SelectBox,
            /// <summary>他のオブジェクトに切り替えた</summary>
            ClickOtherObject,
            /// <summary>コントローラーを画面上で移動</summary>
            ScreenMove,
            /// <summary>コントローラーをミニビュー上で移動</summary>
            MiniViewMove,
            /// <summary>モデルの部位をドラッグして回転</summary>
            Rotation,
            /// <summary>FKの回転マニピュレータ</summary>
            FKMnipulator,
            /// <summary>肘・膝の向き</summary>
            SubController_AngleIK,
            /// <summary>背骨の曲げ</summary>
            SubController_SpineBend,
            /// <summary>お辞儀</summary>
            SubController_Bow,
        }

        public static PoseToolActionType PoseToolActionMode = PoseToolActionType.NONE;
        /// <summary>クリックした時のマウス位置</summary>
        public static Vector2 TempMousePos;
        /// <summary>サブコントローラーを回した前回のマウスの向き</summary>
        public static Vector2 TempSubControllerVec;
        /// <summary>選択中のモデルの選択中のポーズタグで選ばれているコントローラー</summary>
        public static List<ControlListIndexPair> TempSelectedList = new List<ControlListIndexPair>();
        /// <summary>操作中のサブコントローラー</summary>
        public static ControlListIndexPair SubControllerHitTarget;
        /// <summary>選択コントローラーの中心（ワールド）</summary>
        public static Vector3 ControlTotalCenter;

        //手のダブルクリック判定
        private static DateTime handClickTime = DateTime.MinValue;
        private static ModelParts.ClickParts handClickParts = ModelParts.ClickParts.None;

        public PropertyWindow_Pose()
            : base(PropertyWindowType.POSE)
        {
        }

        public static void Init()
        {
            PoseToolActionMode = PoseToolActionType.NONE;
            TempSelectedList.Clear();
            SubControllerHitTarget = null;
        }

        /// <summary>
        /// 毎フレーム 選択コントローラーの一覧と中心
        /// </summary>
        public void Update()
        {
            UpdateSelectedList();
        }

        private static void UpdateSelectedList()
        {
            TempSelectedList.Clear();
            Vector3 total = Vector3.Zero;
            foreach (KeyValuePair<UC_ObjectListNode, PoseTagData> p in SelectedPoses(true))
            {
                for (int i = 0; i < p.Value.ControlList.Count; i++)
                {
                    ControlObject c = p.Value.ControlList[i];
                    c.TempDrawScale = Settings.Default.PoseControllerRange;
                    if (!c.IsSelected) continue;
                    TempSelectedList.Add(new ControlListIndexPair(p.Key, p.Value, i));
                    Vector3 pos = c.controlType == ControlObject.ControlType.FK ? p.Value.reverseTransform[c.RootBone].Translation : c.position;
                    total += Vector3.Transform(pos, p.Key.worldMatrix);
                }
            }
            if (TempSelectedList.Count > 0)
            {
                ControlTotalCenter = total / TempSelectedList.Count;
            }
        }

        //選択中のモデルの選択中のポーズタグ
        private static List<KeyValuePair<UC_ObjectListNode, PoseTagData>> SelectedPoses(bool visibleOnly)
        {
            var list = new List<KeyValuePair<UC_ObjectListNode, PoseTagData>>();
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (node.type != PropertyWindowType.MODEL || !node.IsSelected) continue;
                if (visibleOnly && !node.ObjectDrawFlg) continue;
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (tag.type == PropertyWindowType.POSE && tag.IsSelected)
                    {
                        list.Add(new KeyValuePair<UC_ObjectListNode, PoseTagData>(node, (PoseTagData)AllData.GetData(tag.DataKey)));
                    }
                }
            }
            return list;
        }

        private static void SetSelected(ControlObject c, bool flg)
        {
            if (c.IsSelected != flg)
            {
                AllData.SetData(c, "IsSelected", flg, false);
            }
        }

        //-----------------------------------マウス

        /// <summary>
        /// クリックした物で操作を決める
        /// </summary>
        public static void PoseHitTest()
        {
            PoseToolActionMode = PoseToolActionType.NONE;
            SubControllerHitTarget = null;
            TempMousePos = new Vector2(MouseInfo.BeforeState.X, MouseInfo.BeforeState.Y);

            //回転マニピュレータ
            if (FKManipulator.HitTest())
            {
                PoseToolActionMode = PoseToolActionType.FKMnipulator;
                SaveTempData();
                return;
            }

            //コントローラー（ミニビュー優先）とサブコントローラー
            ControlListIndexPair hit = null, sub = null;
            bool miniViewFlg = false;
            float nearest = float.MaxValue, subNearest = float.MaxValue;
            PoseToolActionType subType = PoseToolActionType.NONE;
            foreach (KeyValuePair<UC_ObjectListNode, PoseTagData> p in SelectedPoses(true))
            {
                for (int i = 0; i < p.Value.ControlList.Count; i++)
                {
                    ControlObject c = p.Value.ControlList[i];
                    if (!miniViewFlg && Manipulator.DrawMiniViewFlg && p.Key == Manipulator.previewObj && c.MiniViewHitTest(TempMousePos).HasValue)
                    {
                        hit = new ControlListIndexPair(p.Key, p.Value, i);
                        miniViewFlg = true;
                    }
                    float? len = c.HitTest(TempMousePos);
                    if (!miniViewFlg && len.HasValue && len.Value < nearest)
                    {
                        nearest = len.Value;
                        hit = new ControlListIndexPair(p.Key, p.Value, i);
                    }

                    if (!c.IsSelected) continue;
                    PoseToolActionType type = GetSubControllerType(i, c);
                    float? subLen = type == PoseToolActionType.NONE ? null : c.SubControllerHitTest(TempMousePos, type != PoseToolActionType.SubController_AngleIK);
                    if (subLen.HasValue && subLen.Value < subNearest)
                    {
                        subNearest = subLen.Value;
                        sub = new ControlListIndexPair(p.Key, p.Value, i);
                        subType = type;
                    }
                }
            }
            if (hit != null)
            {
                ClickSelect(hit);
                PoseToolActionMode = miniViewFlg ? PoseToolActionType.MiniViewMove : PoseToolActionType.ScreenMove;
                SaveTempData();
                Manipulator.ScreenMoveClick(hit.poseTagData.ControlList[hit.ControlIndex].TempWorldPosition, miniViewFlg);
                return;
            }
            if (sub != null)
            {
                SubControllerHitTarget = sub;
                PoseToolActionMode = subType;
                TempSubControllerVec = Vector2.Normalize(TempMousePos - sub.poseTagData.ControlList[sub.ControlIndex].TempScreenPos);
                SaveTempData();
                return;
            }

            //モデル（部位の回転・手のダブルクリック・他のモデル）
            Collision.HitTestAll(MouseInfo.ScreenRay);
            UC_ObjectListNode hitObj = Collision.HitObj;
            if (hitObj != null)
            {
                if ((Collision.HitParts == ModelParts.ClickParts.L_Hand || Collision.HitParts == ModelParts.ClickParts.R_Hand) && CheckHandDoubleClick())
                {
                    PropertyWindow_Hand.SelectHnadTag(Collision.HitParts == ModelParts.ClickParts.L_Hand);
                    PoseToolActionMode = PoseToolActionType.ClickOtherObject;
                }
                else if (hitObj.IsSelected && IsTagSelected(hitObj, PropertyWindowType.POSE))
                {
                    PoseToolActionMode = PoseToolActionType.Rotation;
                    SaveTempData();
                }
                else
                {
                    ChangeOtherObjectTag(PropertyWindowType.POSE, true, true);
                }
                return;
            }

            //何もなければ範囲選択
            PoseToolActionMode = PoseToolActionType.SelectBox;
        }

        //選択中のコントローラーの周りのサブコントローラー
        private static PoseToolActionType GetSubControllerType(int index, ControlObject c)
        {
            if (c.controlType == ControlObject.ControlType.ANGLE_IK) return PoseToolActionType.SubController_AngleIK;
            if (index == 0) return PoseToolActionType.SubController_Bow;
            if (index == 1) return PoseToolActionType.SubController_SpineBend;
            return PoseToolActionType.NONE;
        }

        //クリックしたコントローラーを選択（Ctrlで切り替え、Shiftで追加）
        private static void ClickSelect(ControlListIndexPair hit)
        {
            ControlObject target = hit.poseTagData.ControlList[hit.ControlIndex];
            if (target.IsSelected && !MouseInfo.mouse_ctrl) return;

            UndoAdmin.StartUndo(UndoNodeType.Normal);
            if (MouseInfo.mouse_ctrl)
            {
                SetSelected(target, !target.IsSelected);
            }
            else
            {
                if (!MouseInfo.mouse_shift)
                {
                    foreach (KeyValuePair<UC_ObjectListNode, PoseTagData> p in SelectedPoses(false))
                    {
                        foreach (ControlObject c in p.Value.ControlList)
                        {
                            SetSelected(c, false);
                        }
                    }
                }
                SetSelected(target, true);
            }
            UndoAdmin.EndUndo();
        }

        //ドラッグ開始時の値を保存
        private static void SaveTempData()
        {
            foreach (KeyValuePair<UC_ObjectListNode, PoseTagData> p in SelectedPoses(true))
            {
                PoseTagData ptd = p.Value;
                ptd.tempOldSpineTwistAngle = ptd.SpineTwistAngle;
                ptd.tempOldRootRotation = ptd.userTransform[1].Rotation;
                foreach (ControlObject c in ptd.ControlList)
                {
                    c.TempOldPos = c.position;
                    AngleIKObject ao = c as AngleIKObject;
                    if (ao != null)
                    {
                        ao.tempOldTwistAxisAngle = ao.TwistAxisAngle;
                        ao.tempOldTwistSecondJointAngle = ao.TwistSecondJointAngle;
                        ao.TempClickAngleTarget = ao.tempTarget1;
                    }
                }
            }
            UpdateSelectedList();
        }

        private static bool IsTagSelected(UC_ObjectListNode node, PropertyWindowType type)
        {
            foreach (UC_Tag tag in node.TagPanel.Children)
            {
                if (tag.type == type && tag.IsSelected) return true;
            }
            return false;
        }

        /// <summary>
        /// 範囲選択の確定（ボタンを離した時）
        /// </summary>
        public static void ActionSelectBox()
        {
            Rectangle rect = GetSelectRect();
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (KeyValuePair<UC_ObjectListNode, PoseTagData> p in SelectedPoses(true))
            {
                foreach (ControlObject c in p.Value.ControlList)
                {
                    bool inside = c.controlType != ControlObject.ControlType.FK && rect.Contains((int)c.TempScreenPos.X, (int)c.TempScreenPos.Y);
                    if (MouseInfo.mouse_ctrl)
                    {
                        if (inside) SetSelected(c, !c.IsSelected);
                    }
                    else if (MouseInfo.mouse_shift)
                    {
                        if (inside) SetSelected(c, true);
                    }
                    else
                    {
                        SetSelected(c, inside);
                    }
                }
            }
            UndoAdmin.EndUndo();
            UpdateSelectedList();
        }

        private static Rectangle GetSelectRect()
        {
            int x = (int)Math.Min(TempMousePos.X, MouseInfo.BeforeState.X);
            int y = (int)Math.Min(TempMousePos.Y, MouseInfo.BeforeState.Y);
            return new Rectangle(x, y, (int)Math.Abs(TempMousePos.X - MouseInfo.BeforeState.X) + 1, (int)Math.Abs(TempMousePos.Y - MouseInfo.BeforeState.Y) + 1);
        }

        /// <summary>
        /// 人型パネルのボタンで指定したコントローラーだけを選択（EditDoll.ControllPosition）
        /// </summary>
        public static void ChangeControlSelected(params int[] indices)
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (KeyValuePair<UC_ObjectListNode, PoseTagData> p in SelectedPoses(false))
            {
                for (int i = 0; i < p.Value.ControlList.Count; i++)
                {
                    SetSelected(p.Value.ControlList[i], Array.IndexOf(indices, i) >= 0);
                }
            }
            UndoAdmin.EndUndo();
            UpdateSelectedList();
        }

        /// <summary>
        /// 3Dビューでクリックしたモデルが選択中でなければ、そのモデルのtypeのタグに選択を切り替える
        /// </summary>
        /// <returns>モデルをクリックしたか</returns>
        public static bool ChangeOtherObjectTag(PropertyWindowType type, bool changeActionModeFlg, bool makeUndoFlg)
        {
            Collision.HitTestAll(MouseInfo.ScreenRay);
            UC_ObjectListNode hitObj = Collision.HitObj;
            if (hitObj == null) return false;

            if (!(hitObj.IsSelected && IsTagSelected(hitObj, type)) && Settings.Default.clickModel_ChangeTagFlg)
            {
                if (makeUndoFlg) UndoAdmin.StartUndo(UndoNodeType.Normal);
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    TCObject.ChangeIsSelected(node, node == hitObj);
                    bool first = node == hitObj;
                    foreach (UC_Tag tag in node.TagPanel.Children)
                    {
                        TCObject.ChangeIsSelected(node, tag, first && tag.type == type);
                        if (tag.type == type) first = false;
                    }
                }
                PropertyWindowAdmin.ChangePropertyWindow();
                if (makeUndoFlg) UndoAdmin.EndUndo();
            }
            if (changeActionModeFlg)
            {
                PoseToolActionMode = PoseToolActionType.ClickOtherObject;
            }
            return true;
        }

        /// <summary>
        /// 同じ手を続けてクリックしたか（手タグへの切り替え）
        /// </summary>
        public static bool CheckHandDoubleClick()
        {
            DateTime now = DateTime.Now;
            bool flg = Collision.HitParts == handClickParts
                && (now - handClickTime).TotalMilliseconds < System.Windows.Forms.SystemInformation.DoubleClickTime;
            handClickTime = flg ? DateTime.MinValue : now;
            handClickParts = Collision.HitParts;
            return flg;
        }

        //-----------------------------------描画

        public override void AfterDraw()
        {
            if (PropertyWindowAdmin.SelectedToolType != TOOLTYPE.POSE) return;

            FKManipulator.Draw();
            Manipulator.Draw();

            SpriteBatch batch = XNAObject.MySpriteBatch;
            batch.Begin();
            foreach (KeyValuePair<UC_ObjectListNode, PoseTagData> p in SelectedPoses(true))
            {
                for (int i = 0; i < p.Value.ControlList.Count; i++)
                {
                    ControlObject c = p.Value.ControlList[i];
                    if (c.controlType == ControlObject.ControlType.FK) continue;
                    Texture2D tex = c.controlType == ControlObject.ControlType.ANGLE_IK ? Contents.circle20x20 : Contents.square20x20;
                    Color color = c.IsSelected ? Settings.Default.PoseControllerSelectColor : Settings.Default.PoseControllerColor;
                    DrawSprite(batch, tex, c.TempScreenPos, 20 * c.TempDrawScale, 20 * c.TempDrawScale, color);

                    if (Manipulator.DrawMiniViewFlg && p.Key == Manipulator.previewObj)
                    {
                        float size = 20 * Settings.Default.PoseControllerRange;
                        DrawSprite(batch, tex, c.TempMiniViewScreenPos, size, size, c.IsSelected ? color : Settings.Default.PoseControllerMiniViewColor);
                    }

                    //サブコントローラー（当たり判定はControlObject.SubControllerHitTest）
                    if (!c.IsSelected) continue;
                    float s = 10 * c.TempDrawScale;
                    switch (GetSubControllerType(i, c))
                    {
                        case PoseToolActionType.SubController_AngleIK:
                            DrawSprite(batch, Contents.subControllerCircle, c.TempScreenPos, s * 4, s * 4, color);
                            break;
                        case PoseToolActionType.SubController_Bow:
                        case PoseToolActionType.SubController_SpineBend:
                            DrawSprite(batch, Contents.subControllerSquare, c.TempScreenPos - new Vector2(0, s * 1.5f), s * 2, s, color);
                            DrawSprite(batch, Contents.subControllerSquare, c.TempScreenPos + new Vector2(0, s * 1.5f), s * 2, s, color);
                            break;
                    }
                }
            }

            //範囲選択の枠
            if (PoseToolActionMode == PoseToolActionType.SelectBox)
            {
                Rectangle r = GetSelectRect();
                Color line = Settings.Default.PoseControllerSelectColor;
                batch.Draw(Contents.white1x1, r, new Color(line.R, line.G, line.B, (byte)40));
                batch.Draw(Contents.white1x1, new Rectangle(r.X, r.Y, r.Width, 1), line);
                batch.Draw(Contents.white1x1, new Rectangle(r.X, r.Bottom - 1, r.Width, 1), line);
                batch.Draw(Contents.white1x1, new Rectangle(r.X, r.Y, 1, r.Height), line);
                batch.Draw(Contents.white1x1, new Rectangle(r.Right - 1, r.Y, 1, r.Height), line);
            }
            batch.End();
            Interface.MainWindow.setDefaultDepthStencilState();
        }

        private static void DrawSprite(SpriteBatch batch, Texture2D tex, Vector2 center, float width, float height, Color color)
        {
            batch.Draw(tex, new Rectangle((int)(center.X - width / 2), (int)(center.Y - height / 2), (int)width, (int)height), color);
        }

        //-----------------------------------ポーズの計算

        /// <summary>
        /// ユーザー回転を変え、その骨と子孫の逆変換を関節まわりに回す
        /// </summary>
        public static void SetUserTransformRot(PoseTagData tagData, int bone, Quaternion rot)
        {
            if (tagData._protect) return;
            BoneData boneData = Contents.baseBoneData;
            rot = Quaternion.Normalize(rot);

            QuatTransform old = tagData.reverseTransform[bone];
            Quaternion parentRot = bone == 0 ? Quaternion.Identity : tagData.reverseTransform[boneData.SkeletonHierarchy[bone]].Rotation;
            Quaternion delta = parentRot * boneData.BindPose[bone].Rotation * rot * Quaternion.Inverse(old.Rotation);

            AllData.SpeedSettingListReady(tagData, "_userTransform");
            AllData.SpeedSettingList(bone, new QuatTransform(rot, tagData.userTransform[bone].Translation));

            bool[] moved = new bool[boneData.BoneCount];
            AllData.SpeedSettingListReady(tagData, "_reverseTransform");
            for (int i = bone; i < boneData.BoneCount; i++)
            {
                moved[i] = i == bone || (i > 0 && moved[boneData.SkeletonHierarchy[i]]);
                if (!moved[i]) continue;
                QuatTransform r = tagData.reverseTransform[i];
                AllData.SpeedSettingList(i, new QuatTransform(Quaternion.Normalize(delta * r.Rotation),
                    old.Translation + Vector3.Transform(r.Translation - old.Translation, delta)));
            }
        }

        /// <summary>
        /// ユーザー回転とスケールから逆変換（オブジェクト空間のグローバル）を作り直し、背骨を体・首のコントローラーに向ける
        /// </summary>
        public static void RecalculationReverse(UC_ObjectListNode o, PoseTagData tagData)
        {
            BoneData boneData = Contents.baseBoneData;
            QuatTransform[] global = new QuatTransform[boneData.BoneCount];
            for (int i = 0; i < boneData.BoneCount; i++)
            {
                QuatTransform local = boneData.BindPose[i];
                local.Rotation = local.Rotation * tagData.userTransform[i].Rotation;
                if (i == 0)
                {
                    //根元は腰のコントローラーの位置
                    local.Translation = tagData.ControlList[0].position;
                    global[0] = local;
                    continue;
                }
                int parent = boneData.SkeletonHierarchy[i];
                if (local.Translation != Vector3.Zero)
                {
                    local.Translation = Vector3.Normalize(local.Translation) * (local.Translation.Length() * o.scaleData[parent].Z
                        + o.scaleStartOffsetData[parent].Z + o.scaleEndOffsetData[parent].Z);
                }
                global[i] = local * global[parent];
            }
            AllData.SpeedSettingListReady(tagData, "_reverseTransform", false);
            for (int i = 0; i < boneData.BoneCount; i++)
            {
                AllData.SpeedSettingList(i, global[i]);
            }

            ControlObject c1 = tagData.ControlList[1], c2 = tagData.ControlList[2];
            if (c1.DrawTargetBone > c2.DrawTargetBone)
            {
                ControlObject temp = c1;
                c1 = c2;
                c2 = temp;
            }
            AimChain(tagData, 2, c1.DrawTargetBone, c1.position);
            AimChain(tagData, c1.DrawTargetBone, c2.DrawTargetBone, c2.position);
        }

        //fromからendの親までの骨を少しずつ曲げて、endの関節をtargetの方へ向ける
        private static void AimChain(PoseTagData tagData, int from, int end, Vector3 target)
        {
            List<int> chain = new List<int>();
            for (int b = Contents.baseBoneData.SkeletonHierarchy[end]; b >= from; b = Contents.baseBoneData.SkeletonHierarchy[b])
            {
                chain.Insert(0, b);
            }
            if (chain.Count == 0 || chain[0] != from) return;

            Vector3 basePos = tagData.reverseTransform[from].Translation;
            Vector3 endVec = tagData.reverseTransform[end].Translation - basePos;
            if (Vector3.Dot(Vector3.Normalize(endVec), Vector3.Normalize(target - basePos)) > 0.99999f) return;

            for (int k = 0; k < chain.Count; k++)
            {
                Vector3 joint = tagData.reverseTransform[chain[k]].Translation;
                Quaternion aim = FromTo(tagData.reverseTransform[end].Translation - joint, target - joint);
                RotateGlobal(tagData, chain[k], Quaternion.Slerp(Quaternion.Identity, aim, 1f / (chain.Count - k)));
            }
            RotateGlobal(tagData, from, FromTo(tagData.reverseTransform[end].Translation - basePos, target - basePos));
        }

        //骨をオブジェクト空間でrotだけ回す
        private static void RotateGlobal(PoseTagData tagData, int bone, Quaternion rot)
        {
            Quaternion global = tagData.reverseTransform[bone].Rotation;
            Quaternion baseRot = global * Quaternion.Inverse(tagData.userTransform[bone].Rotation);
            SetUserTransformRot(tagData, bone, Quaternion.Inverse(baseRot) * rot * global);
        }

        //fromの向きをtoの向きに重ねる最短の回転
        private static Quaternion FromTo(Vector3 from, Vector3 to)
        {
            Vector3 axis = Vector3.Cross(from, to);
            float len = axis.Length();
            if (len < 1e-6f * from.Length() * to.Length() || len < 1e-12f) return Quaternion.Identity;
            return Quaternion.CreateFromAxisAngle(axis / len, (float)Math.Atan2(len, Vector3.Dot(from, to)));
        }

        //肘(膝)が今の骨の位置に来るようにTwistAxisAngleを合わせる
        private static void AlignTwist(UC_ObjectListNode o, PoseTagData tagData, AngleIKObject ao)
        {
            Vector3 middle = tagData.reverseTransform[Contents.baseBoneData.SkeletonHierarchy[ao.DrawTargetBone]].Translation;
            ao.Update(o, tagData);
            Vector3 normal = ao.TwistPlaneNormal;
            Vector3 want = middle - ao.tempTwistCenter;
            want -= normal * Vector3.Dot(normal, want);
            if (want.LengthSquared() < 1e-6f) return;
            Vector3 now = Vector3.Cross(ao.tempRotationAxis, normal);
            float angle = (float)Math.Atan2(Vector3.Dot(normal, Vector3.Cross(now, want)), Vector3.Dot(now, want));
            if (float.IsNaN(angle)) return;
            float twist = (ao.TwistAxisAngle + angle) % MathHelper.TwoPi;
            AllData.SetData(ao, "TwistAxisAngle", twist < 0 ? twist + MathHelper.TwoPi : twist, tagData._protect);
            ao.Update(o, tagData);
        }

        //-----------------------------------タグの操作

        /// <summary>
        /// ポーズタグを初期姿勢にする
        /// </summary>
        public static void InitializeTagPose(UC_ObjectListNode node, UC_Tag tag)
        {
            if (node.type != PropertyWindowType.MODEL) return;
            PoseTagData tagData = (PoseTagData)AllData.GetData(tag.DataKey);
            BoneData boneData = Contents.baseBoneData;

            AllData.SpeedSettingListReady(tagData, "_userTransform");
            for (int i = 0; i < boneData.BoneCount; i++)
            {
                AllData.SpeedSettingList(i, new QuatTransform(Quaternion.Identity, Vector3.Zero));
            }
            AllData.SetData(tagData, "SpineTwistAngle", 0f, tagData._protect);

            //コントローラーは担当の骨の位置へ
            QuatTransform[] bind = ObjectListNodeMath.ScaledBindPose(boneData, node.scaleData, node.scaleStartOffsetData, node.scaleEndOffsetData);
            foreach (ControlObject c in tagData.ControlList)
            {
                AllData.SetData(c, "position", bind[c.DrawTargetBone].Translation, tagData._protect);
                if (c is AngleIKObject)
                {
                    AllData.SetData(c, "TwistAxisAngle", 0f, tagData._protect);
                    AllData.SetData(c, "TwistSecondJointAngle", 0f, tagData._protect);
                }
            }
            RecalculationReverse(node, tagData);
            foreach (ControlObject c in tagData.ControlList)
            {
                if (c is AngleIKObject) AlignTwist(node, tagData, (AngleIKObject)c);
            }
        }

        /// <summary>
        /// 選択中のポーズタグのリセット
        /// </summary>
        public static void Reset()
        {
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (tag.IsSelected && AllData.GetData(tag.DataKey).BaseDataType == PropertyWindowType.POSE)
                    {
                        InitializeTagPose(node, tag);
                    }
                }
            }
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        /// <summary>
        /// スケールやタグが変わった時 骨の長さに合わせてポーズを作り直す
        /// </summary>
        public static void ChangeScaleAction(UC_ObjectListNode o)
        {
            PoseTagChangeCheck.Check(o);
        }

        /// <summary>
        /// 左右反転 0:入れ替え 1:左を右へ 2:右を左へ（対称のチェックボックスで部位を選ぶ）
        /// </summary>
        public static void MirrorAction(int flg)
        {
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (node.type != PropertyWindowType.MODEL || !node.IsSelected) continue;
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (tag.IsSelected && tag.type == PropertyWindowType.POSE)
                    {
                        MirrorPose(node, (PoseTagData)AllData.GetData(tag.DataKey), flg);
                    }
                }
            }
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        private static int GetMirrorPair(int bone, int flg)
        {
            return flg == 2 ? Mirror.GetRightPair(bone) : Mirror.GetLeftPair(bone);
        }

        private static Quaternion MirrorRot(Quaternion q)
        {
            return new Quaternion(q.X, -q.Y, -q.Z, q.W);
        }

        private static Vector3 MirrorVec(Vector3 v, int flg)
        {
            return new Vector3(flg == 0 ? -v.X : 0, v.Y, v.Z);
        }

        private static void MirrorPose(UC_ObjectListNode node, PoseTagData tagData, int flg)
        {
            BoneData boneData = Contents.baseBoneData;
            int count = boneData.BoneCount;

            //初期姿勢からの回転（オブジェクト空間）を左右で写す
            Quaternion[] bind = new Quaternion[count];
            Quaternion[] delta = new Quaternion[count];
            for (int i = 0; i < count; i++)
            {
                bind[i] = (i == 0 ? Quaternion.Identity : bind[boneData.SkeletonHierarchy[i]]) * boneData.BindPose[i].Rotation;
                delta[i] = tagData.reverseTransform[i].Rotation * Quaternion.Inverse(bind[i]);
            }
            Quaternion[] result = (Quaternion[])delta.Clone();
            for (int i = 0; i < count; i++)
            {
                int pair = GetMirrorPair(i, flg);
                if (pair == -1)
                {
                    result[i] = flg == 0 ? MirrorRot(delta[i]) : Quaternion.Slerp(delta[i], MirrorRot(delta[i]), 0.5f);
                }
                else if (pair >= 0)
                {
                    result[pair] = MirrorRot(delta[i]);
                    if (flg == 0) result[i] = MirrorRot(delta[pair]);
                }
            }
            for (int i = 0; i < count; i++)
            {
                Quaternion parent = i == 0 ? Quaternion.Identity : tagData.reverseTransform[boneData.SkeletonHierarchy[i]].Rotation;
                SetUserTransformRot(tagData, i, Quaternion.Inverse(parent * boneData.BindPose[i].Rotation) * result[i] * bind[i]);
            }

            //体のコントローラーとひねり
            if (GetMirrorPair(0, flg) != -3)
            {
                for (int i = 0; i < 3; i++)
                {
                    ControlObject c = tagData.ControlList[i];
                    AllData.SetData(c, "position", MirrorVec(c.position, flg), tagData._protect);
                }
                AllData.SetData(tagData, "SpineTwistAngle", flg == 0 ? -tagData.SpineTwistAngle : 0f, tagData._protect);
            }
            RecalculationReverse(node, tagData);

            //手足のIK 目標は骨の位置、前腕(すね)のひねりは左右で写す
            float[] second = new float[tagData.ControlList.Count];
            for (int i = 0; i < second.Length; i++)
            {
                AngleIKObject ao = tagData.ControlList[i] as AngleIKObject;
                if (ao != null) second[i] = ao.TwistSecondJointAngle;
            }
            for (int i = 0; i < second.Length; i++)
            {
                AngleIKObject ao = tagData.ControlList[i] as AngleIKObject;
                if (ao == null) continue;
                int pair = GetMirrorPair(ao.RootBone, flg);
                for (int j = 0; j < second.Length && pair >= 0; j++)
                {
                    AngleIKObject pairAo = tagData.ControlList[j] as AngleIKObject;
                    if (pairAo == null || pairAo.RootBone != pair) continue;
                    AllData.SetData(pairAo, "TwistSecondJointAngle", -second[i], tagData._protect);
                    if (flg == 0) AllData.SetData(ao, "TwistSecondJointAngle", -second[j], tagData._protect);
                }
            }
            foreach (ControlObject c in tagData.ControlList)
            {
                AngleIKObject ao = c as AngleIKObject;
                if (ao == null) continue;
                AllData.SetData(ao, "position", tagData.reverseTransform[ao.DrawTargetBone].Translation, tagData._protect);
                AlignTwist(node, tagData, ao);
            }
        }

        /// <summary>
        /// 接地 0:床に置く 1:一番下をオブジェクトの原点の高さに 2:1に加えて位置タグを逆に動かす
        /// </summary>
        public static void MoveGround(int moveControlFlg)
        {
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type != PropertyWindowType.MODEL || !o.IsSelected || o.TagCount[(int)PropertyWindowType.POSE] == 0) continue;

                float minY = o.GetMinY();
                if (moveControlFlg == 1 || moveControlFlg == 2)
                {
                    minY -= o.worldMatrix.Translation.Y;
                }
                Matrix invWorld = o.InvertWorldMatrix;
                invWorld.Translation = Vector3.Zero;
                MovePose(o, Vector3.Normalize(Vector3.Transform(Vector3.Down, invWorld)) * minY, moveControlFlg == 2);
            }
        }

        /// <summary>
        /// モデルの中心をオブジェクトの原点へ（moveYFlgで高さも、moveControlFlgで位置タグを逆に動かす）
        /// </summary>
        public static void MovePositionCenter(bool moveYFlg, bool moveControlFlg)
        {
            foreach (UC_ObjectListNode o in TCObject.ObjListPanel.Children)
            {
                if (o.type != PropertyWindowType.MODEL || !o.IsSelected || o.TagCount[(int)PropertyWindowType.POSE] == 0) continue;

                o.makeMeshBoundingObb();
                Vector3 center = (o.meshBounding.Min + o.meshBounding.Max) * 0.5f;
                Vector3 vec = o.worldMatrix.Translation - center;
                if (!moveYFlg)
                {
                    vec.Y = 0;
                }
                Matrix invWorld = o.InvertWorldMatrix;
                invWorld.Translation = Vector3.Zero;
                MovePose(o, Vector3.Transform(vec, invWorld), moveControlFlg);
            }
        }

        //ポーズ（全コントローラー）をローカルでmoveVecだけ動かす
        private static void MovePose(UC_ObjectListNode o, Vector3 moveVec, bool moveControlFlg)
        {
            foreach (UC_Tag t in o.TagPanel.Children)
            {
                if (t.type != PropertyWindowType.POSE) continue;
                PoseTagData tagData = (PoseTagData)AllData.GetData(t.DataKey);
                foreach (ControlObject c in tagData.ControlList)
                {
                    AllData.SetData(c, "position", c.position + moveVec, tagData._protect);
                }
                RecalculationReverse(o, tagData);
            }

            //ポーズを動かした分だけ位置タグを戻す
            if (moveControlFlg)
            {
                Matrix world = o.worldMatrix;
                world.Translation = Vector3.Zero;
                Vector3 negMove = Vector3.Transform(-moveVec, world);
                foreach (UC_Tag t in o.TagPanel.Children)
                {
                    if (t.type == PropertyWindowType.POSITION && t.IsSelected)
                    {
                        PositionTagData p = AllData.GetData(t.DataKey) as PositionTagData;
                        AllData.SetData(p, "Pos_X", p.Pos_X + negMove.X, p._protect);
                        AllData.SetData(p, "Pos_Y", p.Pos_Y + negMove.Y, p._protect);
                        AllData.SetData(p, "Pos_Z", p.Pos_Z + negMove.Z, p._protect);
                    }
                }
            }
        }
    }
}
