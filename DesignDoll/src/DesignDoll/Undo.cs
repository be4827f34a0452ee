/*
 * Records user edits as undo steps and replays them. Undo keeps a list of UndoNodes, newest first,
 * and UndoCount says how many of the newest have been undone. A step is recorded in this order:
 * StartUndo creates temp and enters Play; SetBefore/After calls store values only while in Play;
 * PauseUndo stops input. The polled UndoUpdate then waits for the left mouse button to be
 * released, captures the tool's after-state and calls EndUndo to push the node. UndoNode
 * deep-copies each value and writes it back through AllData, and UndoAction pairs delegates with
 * their arguments.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Data;
using System.Windows;
using Microsoft.Xna.Framework;

namespace DesignDoll
{
    public class Undo
    {
        /// <summary>
        /// Stop means idle, Play means recording, Pause means the step waits to be committed by
        /// UndoUpdate, and Action means an undo or redo is being applied, which blocks new
        /// recording.
        /// </summary>
        public Status status;
        /// <summary>
        /// Index 0 (First) is the newest step; the list holds no more than XNAObject.UndoMaxCount
        /// entries after each EndUndo.
        /// </summary>
        LinkedList<UndoNode> UndoList;
        /// <summary>
        /// Number of the newest steps currently undone. Undo moves it up and redo moves it down,
        /// between 0 and UndoList.Count.
        /// </summary>
        int UndoCount;
        /// <summary>
        /// The step being recorded. It is null after ClearUndo or ClearAllUndoData.
        /// </summary>
        UndoNode temp;
        public enum Status
        {
            Stop,
            Play,
            Pause,
            Action,
        }
        /// <summary>
        /// Reads the type of the step in temp, so temp must be set when this is read.
        /// </summary>
        public UndoNodeType RecType
        {
            get
            {
                return temp.type;
            }
        }
        public Undo()
        {
            UndoList = new LinkedList<UndoNode>();
        }
        /// <summary>
        /// Ignored while a step is being applied, so replayed writes do not open a new record. Any
        /// unfinished temp is replaced and its data lost.
        /// </summary>
        public void StartUndo(UndoNodeType type)
        {
            if(status == Status.Action)
            {
                return;
            }

            temp = new UndoNode(type);
            status = Status.Play;
        }

        public void PauseUndo()
        {
            status = Status.Pause;
        }
        /// <summary>
        /// When called from Pause, the current temp is kept and recording resumes. From any other
        /// state, temp is replaced by an empty Error-typed node.
        /// </summary>
        public void ReStartUndo()
        {
            if(status != Status.Pause)
            {
                temp = new UndoNode(UndoNodeType.Error);
            }
            status = Status.Play;
        }

        /// <summary>
        /// Commits a paused step only once the left mouse button is up, so a drag in progress is
        /// never cut short. Each tool case resumes Play, because SetAfterData records nothing
        /// otherwise. If MouseInfo.ToolActionFlg shows the tool acted, the case stores after-values
        /// of the selected tags and calls EndUndo; if not, it drops the step with ClearUndo.
        /// </summary>
        public void UndoUpdate()
        {
            if ((Control.MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                return;
            }

            if (status != Status.Pause)
            {
                return;
            }
            
            switch (RecType)
            {
            case UndoNodeType.PoseTool:
                {
                    // Status is Pause here, so ReStartUndo keeps temp and only switches back to
                    // Play.
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        // First pass: moves each selected ANGLE_IK control to a point derived from
                        // the model's scale start offset for its bone. The offset's Z is negated,
                        // rotated by the reverse transform's rotation, and subtracted from that
                        // transform's translation.
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.MODEL)
                            {
                                continue;
                            }
                            // このモデルのポーズを検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.POSE)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // ポーズをみつけたので情報を取得
                                PoseTagData ptd = (PoseTagData)AllData.GetData(uc.DataKey);
                                // コントロールを検索
                                foreach (ControlObject control in ptd.ControlList)
                                {
                                    if (control.controlType != ControlObject.ControlType.ANGLE_IK)
                                    {
                                        continue;
                                    }
                                    if (!control.IsSelected)
                                    {
                                        continue;
                                    }

                                    Vector3 v = modelNode.scaleStartOffsetData[control.DrawTargetBone];
                                    v.Z *= -1;
                                    v = Microsoft.Xna.Framework.Vector3.Transform(v , modelNode.AfterScaleOffsetReverseTransform[control.DrawTargetBone].Rotation);

                                    Vector3 pos = modelNode.AfterScaleOffsetReverseTransform[control.DrawTargetBone].Translation - v;                                    
                                    AllData.SetData(control, "position", pos, ptd._protect);
                                }
                            }
                        }

                        // Second pass: records the after-state of every selected pose. This
                        // includes the positions the first pass just set, so they must be computed
                        // before this loop runs.
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.MODEL)
                            {
                                continue;
                            }

                            // このモデルのポーズを検索
                            bool findFlg = false;
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.POSE)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // Marks that this model has a selected pose, which makes its foot
                                // tags eligible for the automatic foot update below.
                                findFlg = true;

                                // ポーズをみつけたので情報を取得
                                PoseTagData ptd = (PoseTagData)AllData.GetData(uc.DataKey);
                                for (int i = 0; i < ptd.userTransform.Count; i++)
                                {
                                    SetAfterData(ptd, "_userTransform", ptd.userTransform[i], i);
                                    SetAfterData(ptd, "_reverseTransform", ptd.reverseTransform[i], i);
                                }
                                SetAfterData(ptd, "SpineTwistAngle", ptd.SpineTwistAngle);

                                // コントロールを検索
                                foreach (ControlObject control in ptd.ControlList)
                                {
                                    SetAfterData(control, "position", control.position);
                                    if (control.controlType == ControlObject.ControlType.ANGLE_IK)
                                    {
                                        SetAfterData(control, "TwistAxisAngle", ((AngleIKObject)control).TwistAxisAngle);
                                        SetAfterData(control, "TwistSecondJointAngle", ((AngleIKObject)control).TwistSecondJointAngle);
                                    }
                                }
                            }

                            // Records every FOOT tag of the model, selected or not, but only when
                            // the model had a selected pose and the auto-foot box is checked.
                            if (findFlg && Interface.MainWindow.window.CheckBox_AutoFoot.IsChecked)
                            {
                                // ポーズに変化があるのでついでに足の補正も変更する.
                                foreach (UC_Tag uc in modelNode.TagPanel.Children)
                                {
                                    if (uc.type != PropertyWindowType.FOOT)
                                    {
                                        continue;
                                    }

                                    FootTagData autoFoot = (FootTagData)AllData.GetData(uc.DataKey);
                                    for (int i = 0; i < FootTagData.FOOT_BEND_COUNT; i++)
                                    {
                                        SetAfterData(autoFoot, "_bendRangeList", autoFoot.bendRangeList[i], i);
                                    }
                                }
                            }
                        }
                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.ScaleTool:
                {
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.MODEL)
                            {
                                continue;
                            }
                            // このモデルのスケール or ポーズを検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type == PropertyWindowType.SCALE)
                                {
                                    if (!uc.IsSelected)
                                    {
                                        continue;
                                    }

                                    // スケールをみつけたので情報を取得
                                    ScaleTagData std = (ScaleTagData)AllData.GetData(uc.DataKey);

                                    for (int i = 0; i < std.scaleData.Count; i++)
                                    {
                                        SetAfterData(std, "_scaleData", std.scaleData[i], i);
                                        SetAfterData(std, "_startOffsetData", std.startOffsetData[i], i);
                                        SetAfterData(std, "_endOffsetData", std.endOffsetData[i], i);
                                    }
                                }
                                else if (uc.type == PropertyWindowType.POSE)
                                {
                                    PoseTagData ptd = (PoseTagData)AllData.GetData(uc.DataKey);
                                    for (int i = 0; i < ptd.userTransform.Count; i++)
                                    {
                                        SetAfterData(ptd, "_userTransform", ptd.userTransform[i], i);
                                        SetAfterData(ptd, "_reverseTransform", ptd.reverseTransform[i], i);
                                    }
                                    SetAfterData(ptd, "SpineTwistAngle", ptd.SpineTwistAngle);

                                    // コントロールを検索
                                    foreach (ControlObject control in ptd.ControlList)
                                    {
                                        SetAfterData(control, "position", control.position);
                                        if (control.controlType == ControlObject.ControlType.ANGLE_IK)
                                        {
                                            SetAfterData(control, "TwistAxisAngle", ((AngleIKObject)control).TwistAxisAngle);
                                            SetAfterData(control, "TwistSecondJointAngle", ((AngleIKObject)control).TwistSecondJointAngle);
                                        }
                                    }
                                }
                            }
                        }

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.PositionTool:
                {
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            // Box models have position tags too, so both model kinds are scanned
                            // here.
                            if (modelNode.type != PropertyWindowType.MODEL && modelNode.type != PropertyWindowType.BOXMODEL)
                            {
                                continue;
                            }
                            // このモデルの位置を検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.POSITION)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // Posをみつけたので情報を取得
                                PositionTagData ptd = (PositionTagData)AllData.GetData(uc.DataKey);
                                SetAfterData(ptd, "Pos_X", ptd.Pos_X);
                                SetAfterData(ptd, "Pos_Y", ptd.Pos_Y);
                                SetAfterData(ptd, "Pos_Z", ptd.Pos_Z);
                                SetAfterData(ptd, "RotQua", ptd.RotQua);
                            }
                        }

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.MorphingTool:
                {
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.MODEL)
                            {
                                continue;
                            }
                            // このモデルのモーフィングを検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.MORPHING)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // モーフィングをみつけたので情報を取得
                                MorphingTagData mtd = (MorphingTagData)AllData.GetData(uc.DataKey);
                                // Records each (i, j) morph value with two indexes; the bounds
                                // come from the jagged ModelParts.targetModel array.
                                for (int i = 0; i < ModelParts.targetModel.Length; i++)
                                {
                                    for (int j = 0; j < ModelParts.targetModel[i].Length; j++)
                                    {
                                        SetAfterData(mtd, "_morphingData", mtd.GetMorphingData(i, j), i, j);
                                    }
                                }
                            }
                        }

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.HnadTool:
                {
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.MODEL)
                            {
                                continue;
                            }
                            // この手の補正を検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.HAND)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // 手の補正をみつけたので情報を取得
                                HandTagData std = (HandTagData)AllData.GetData(uc.DataKey);
                                for (int i = 0; i < HandTagData.HAND_BEND_COUNT; i++)
                                {
                                    SetAfterData(std, "_bendRangeList", std.bendRangeList[i], i);
                                }
                            }
                        }

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.FootTool:
                {
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.MODEL)
                            {
                                continue;
                            }
                            // この足の補正を検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.FOOT)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // 足の補正をみつけたので情報を取得
                                FootTagData std = (FootTagData)AllData.GetData(uc.DataKey);
                                for (int i = 0; i < FootTagData.FOOT_BEND_COUNT; i++)
                                {
                                    SetAfterData(std, "_bendRangeList", std.bendRangeList[i], i);
                                }
                            }
                        }

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.BoxTool:
                {
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.BOXMODEL)
                            {
                                continue;
                            }
                            // このモデルのボックスを検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.BOX)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // ボックスをみつけたので情報を取得
                                BoxTagData std = (BoxTagData)AllData.GetData(uc.DataKey);
                                // Box data is walked over a fixed 50 slots; each array read below
                                // must hold at least 50 entries.
                                for (int i = 0; i < 50; i++)
                                {
                                    SetAfterData(std, "_basePositionData", std.basePositionData[i], i);
                                    SetAfterData(std, "_lengthData", std.lengthData[i], i);
                                    SetAfterData(std, "_axisX", std.axisX[i], i);
                                    SetAfterData(std, "_axisY", std.axisY[i], i);
                                    SetAfterData(std, "_axisZ", std.axisZ[i], i);
                                    SetAfterData(std, "_useData", std.useData[i], i);
                                    SetAfterData(std, "_SelectFlg", std.GetSelectFlg_Undo(i), i);
                                }

                                // The same rebuild callback is given for both undo and redo, so
                                // the boxes are rebuilt after data is restored in either
                                // direction.
                                AddActionData(modelNode.OnBoxRemakeFlg, modelNode.OnBoxRemakeFlg);
                            }
                        }

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.ImportTool:
                {
                    ReStartUndo();

                    if (MouseInfo.ToolActionFlg)
                    {
                        foreach (UC_ObjectListNode modelNode in TCObject.ObjListPanel.Children)
                        {
                            if (modelNode.type != PropertyWindowType.MODEL && modelNode.type != PropertyWindowType.BOXMODEL)
                            {
                                continue;
                            }
                            // このモデルのインポートを検索
                            foreach (UC_Tag uc in modelNode.TagPanel.Children)
                            {
                                if (uc.type != PropertyWindowType.IMPORT)
                                {
                                    continue;
                                }

                                if (!uc.IsSelected)
                                {
                                    continue;
                                }

                                // インポートをみつけたので情報を取得
                                ImportTagData ptd = (ImportTagData)AllData.GetData(uc.DataKey);
                                SetAfterData(ptd, "localOffset", ptd.localOffset);
                            }
                        }

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            case UndoNodeType.SketchTool:
                {
                    ReStartUndo();

                    // Needs a live render target to read the painted result from; otherwise the
                    // stroke is dropped.
                    if (MouseInfo.ToolActionFlg && PropertyWindow_Sketch.paintTextureRenderTarget2D != null)
                    {
                        // Each buffer is 1024 * 1024 * 4 = 4,194,304 bytes; before holds the
                        // stored texture as it was prior to the stroke.
                        byte[] before = new byte[1024 * 1024 * 4];
                        byte[] after  = new byte[1024 * 1024 * 4];

                        PropertyWindow_Sketch.paintTagData.CopyTexture( before );

                        PropertyWindow_Sketch.paintTextureRenderTarget2D.GetData(after);

                        UndoAction ua = new UndoAction();
                        ua.SetBefore(PropertyWindow_Sketch.paintTagData.SetTexture, before);
                        ua.SetAfter(PropertyWindow_Sketch.paintTagData.SetTexture, after );
                        // The texture is undone through action delegates, not value records:
                        // ua.Before and ua.After each call SetTexture with their own buffer.
                        UndoAdmin.AddActionData(ua.Before, ua.After);

                        // set after data
                        PropertyWindow_Sketch.paintTagData.SetTexture(after);

                        PropertyWindow_Sketch.SketchToolActionMode = PropertyWindow_Sketch.SketchToolActionType.None;

                        EndUndo();
                    }
                    else
                    {
                        ClearUndo();
                    }
                }
                break;
            // Other types are committed as they are, without the after-state capture, because
            // ReStartUndo is not called.
            default:
                EndUndo();
                break;
            }
            
        }

        /// <summary>
        /// Values are stored only while in Play with a live temp. The stored type comes from the
        /// value's runtime type, so the value must be non-null. An index of -1 means that index is
        /// not used.
        /// </summary>
        public void SetBeforeAfterData(object setObject, string propertyName, object beforeValue, object afterValue, int index1 = -1, int index2 = -1)
        {
            if (status == Status.Play && temp != null)
            {
                temp.SetBeforeAfterData(setObject, propertyName, beforeValue, afterValue, beforeValue.GetType(), index1, index2);
            }
        }
        public void SetAfterData(object setObject, string propertyName, object afterValue, int index1 = -1, int index2 = -1)
        {
            if (status == Status.Play && temp != null)
            {
                temp.SetAfterData(setObject, propertyName, afterValue, afterValue.GetType(), index1, index2);
            }
        }
        public void SetBeforeData(object setObject, string propertyName, object beforeValue, int index1 = -1, int index2 = -1)
        {
            if (status == Status.Play && temp != null)
            {
                temp.SetBeforeData(setObject, propertyName, beforeValue, beforeValue.GetType(), index1, index2);
            }
        }

        public void AddActionData(Action before, Action after)
        {
            if (status == Status.Play && temp != null)
            {
                temp.AddActionData(before, after);
            }
        }

        /// <summary>
        /// Does nothing while a step is being applied. A node is pushed only if ChkData passes, and
        /// pushing it first removes the UndoCount undone nodes at the front. So after undoing 2 of
        /// 5 steps, a new edit leaves 3 old steps plus the new one, and redo is no longer possible.
        /// </summary>
        public void EndUndo()
        {
            if (status == Status.Action)
            {
                return;
            }

            status = Status.Stop;

            if (temp.ChkData())
            {
                for (int i = 0; i < UndoCount; i++)
                {
                    UndoList.RemoveFirst();
                }
                UndoCount = 0;

                UndoList.AddFirst(temp);
                Twd.AllDataChangeFlg = true;
            }

            // Drops at most one oldest step per call, clearing its data first. With a limit of 3
            // and 3 stored steps, pushing a fourth removes the oldest.
            if (UndoList.Count > XNAObject.UndoMaxCount)
            {
                UndoList.Last.Value.Clear();
                UndoList.RemoveLast();
            }
            // Refreshes the undo/redo button state after every commit attempt, even when no node
            // was pushed.
            updateAlphaData();
            Interface.LayerWindowAdmin.CheckLayerWindow();
        }

        public void DisposeUndo()
        {
            if (status == Status.Action)
            {
                return;
            }

            status = Status.Stop;
        }

        /// <summary>
        /// Only runs when idle and with no mouse button down. Status is set to Action so writes
        /// made during the replay are not recorded. With 5 steps and UndoCount 0, it applies the
        /// newest step's before-values and UndoCount becomes 1.
        /// </summary>
        public void GoUndo(Window owner)
        {
            if (status != Status.Stop)
            {
                return;
            }

            if (Control.MouseButtons != MouseButtons.None)
            {
                return;
            }     
            
            status = Status.Action;
            if (UndoList.Count-UndoCount > 0)
            {
                SetUndo(UndoCount, false);
                UndoCount++;
            }
            
            status = Status.Stop;

            updateAlphaData();
            Interface.LayerWindowAdmin.CheckLayerWindow();
        }

        /// <summary>
        /// Mirror of GoUndo: UndoCount is lowered first, then that step's after-values are applied.
        /// From UndoCount 2, it re-applies the step at index 1 and leaves UndoCount at 1.
        /// </summary>
        public void GoRedo(Window owner)
        {
            if (status != Status.Stop)
            {
                return;
            }

            if (Control.MouseButtons != MouseButtons.None)
            {
                return;
            }

            status = Status.Action;
            if (UndoCount > 0)
            {
                UndoCount--;
                SetUndo(UndoCount, true);
            }
            
            status = Status.Stop;

            updateAlphaData();
            Interface.LayerWindowAdmin.CheckLayerWindow();
        }

        /// <summary>
        /// Walks setCount links from the newest step, so setCount must be less than UndoList.Count.
        /// Afterwards every open property window is refreshed.
        /// </summary>
        public void SetUndo(int setCount, bool redoFlg)
        {
            LinkedListNode<UndoNode> obj = UndoList.First;
            for(int i=0;i<setCount;i++)
            {
                obj = obj.Next;
            }

            obj.Value.Undo(redoFlg);
           
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        /// <summary>
        /// Discards the step being recorded without storing it.
        /// </summary>
        public void ClearUndo()
        {
            temp = null;
            status = Status.Stop;
        }

        /// <summary>
        /// Clears each node's data before emptying the list, resets all counters and state, and
        /// also resets the camera history.
        /// </summary>
        public void ClearAllUndoData()
        {
            foreach(UndoNode un in UndoList)
            {
                un.Clear();
            }
            UndoList.Clear();
            UndoCount = 0;
            status = Status.Stop;
            temp = null;
            updateAlphaData();
            Interface.LayerWindowAdmin.CheckLayerWindow();

            //カメラ
            CameraHistory.Reset();
        }

        /// <summary>
        /// Static flags that say whether an undo or a redo is available; updateAlphaData recomputes
        /// them.
        /// </summary>
        public static bool undoAlpha { get; set; }
        public static bool redoAlpha { get; set; }

        static BindingExpression bExUndo, bExRedo;
        /// <summary>
        /// Must be called before any undo-list change, because updateAlphaData uses the stored
        /// binding expressions.
        /// </summary>
        public static void bindingInit()
        {
            bExUndo = Interface.MainWindow.window.UndoButton.GetBindingExpression(Window.IsEnabledProperty);
            bExRedo = Interface.MainWindow.window.RedoButton.GetBindingExpression(Window.IsEnabledProperty);
        }
        /// <summary>
        /// undoAlpha is true while some step is still not undone, and redoAlpha while any step is
        /// undone. Both button bindings are then pushed to their targets.
        /// </summary>
        void updateAlphaData()
        {
            undoAlpha = UndoList.Count - UndoCount > 0;
            redoAlpha = UndoCount > 0;

            bExUndo.UpdateTarget();
            bExRedo.UpdateTarget();
        }
    }

    class UndoNode
    {
        /// <summary>
        /// One recorded value: target object, property name, optional indexes and the value's type.
        /// </summary>
        private class OldDataSet
        {
            public object setObject;
            public string propertyName;
            public object oldValue;
            public int index1;
            public int index2;
            public Type type;

            public OldDataSet(object setObject, string propertyName, object oldValue, Type type, int index1, int index2)
            {
                this.setObject = setObject;
                this.propertyName = propertyName;
                // Deep-copied at record time, so later changes to the live object do not alter the
                // stored value.
                this.oldValue = DeepCopy.CloneDeep(oldValue);
                this.index1 = index1;
                this.index2 = index2;
                this.type = type;
            }

        }

        public UndoNodeType type;
        /// <summary>
        /// New records are added at the front, so replay runs in reverse order of recording. If A
        /// and then B are recorded, B is applied first and A last, so for the same property the
        /// earliest record ends up in force.
        /// </summary>
        LinkedList<OldDataSet> beforeDataList;
        LinkedList<OldDataSet> afterDataList;
        Action beforeAction;
        Action afterAction;
        public UndoNode(UndoNodeType undoType)
        {
            type = undoType;
            beforeDataList = new LinkedList<OldDataSet>();
            afterDataList = new LinkedList<OldDataSet>();
            beforeAction = null;
            afterAction = null;
        }

        public void SetBeforeAfterData(object setObject, string propertyName, object beforeValue, object afterValue, Type type, int index1, int index2)
        {
            beforeDataList.AddFirst(new OldDataSet(setObject, propertyName, beforeValue, type, index1, index2));
            afterDataList.AddFirst(new OldDataSet(setObject, propertyName, afterValue, type, index1, index2));
        }
        public void SetAfterData(object setObject, string propertyName, object afterValue, Type type, int index1, int index2)
        {
            afterDataList.AddFirst(new OldDataSet(setObject, propertyName, afterValue, type, index1, index2));
        }

        public void SetBeforeData(object setObject, string propertyName, object beforeValue, Type type, int index1, int index2)
        {
            beforeDataList.AddFirst(new OldDataSet(setObject, propertyName, beforeValue, type, index1, index2));
        }

        /// <summary>
        /// Joins the delegates into multicast chains. Later calls run after earlier ones, in the
        /// order they were added.
        /// </summary>
        public void AddActionData(Action beforeAct, Action afterAct)
        {
            if (beforeAction == null)
            {
                beforeAction = beforeAct;
            }
            else
            {
                beforeAction += beforeAct;
            }

            if (afterAction == null)
            {
                afterAction = afterAct;
            }
            else
            {
                afterAction += afterAct;
            }
        }

        /// <summary>
        /// A step counts only if it has both before and after values, or both before and after
        /// actions. A step with after-values only is not pushed by EndUndo.
        /// </summary>
        public bool ChkData()
        {
            return ((beforeDataList.Count > 0 && afterDataList.Count > 0) || (beforeAction != null && afterAction != null));
        }

        /// <summary>
        /// Applies the after list for redo or the before list for undo, then runs the matching
        /// action chain. Records without indexes go through AllData.SetData. Indexed records first
        /// prepare the target with SpeedSettingListReady and then write by one or two indexes.
        /// </summary>
        public void Undo(bool redoFlg)
        {
            if ((redoFlg && afterDataList.Count > 0) || (!redoFlg && beforeDataList.Count > 0))
            {
                LinkedListNode<OldDataSet> obj = redoFlg ? afterDataList.First : beforeDataList.First;
                while (obj != null)
                {
                    if (obj.Value.index1 == -1 && obj.Value.index2 == -1)
                    {
                        AllData.SetData(obj.Value.setObject, obj.Value.propertyName, obj.Value.oldValue, false);
                    }
                    else if (obj.Value.index2 == -1)
                    {
                        // スピード設定確認
                        AllData.SpeedSettingListReady(obj.Value.setObject, obj.Value.propertyName, false);
                        // Converts back to the recorded type; the dynamic value lets the
                        // SpeedSettingList overload be chosen by that runtime type.
                        dynamic nv = Convert.ChangeType(obj.Value.oldValue, obj.Value.type);
                        AllData.SpeedSettingList(obj.Value.index1, nv);
                    }
                    else
                    {
                        // スピード設定確認
                        AllData.SpeedSettingListReady(obj.Value.setObject, obj.Value.propertyName, false);
                        dynamic nv = Convert.ChangeType(obj.Value.oldValue, obj.Value.type);
                        AllData.SpeedSettingList(obj.Value.index1, obj.Value.index2, nv);
                    }

                    obj = obj.Next;
                }
            }

            if (redoFlg)
            {
                if (afterAction != null)
                {
                    afterAction();
                }
            }
            else
            {
                if (beforeAction != null)
                {
                    beforeAction();
                }
            }
        }

        /// <summary>
        /// Sets both lists to null, so Undo must not be called on this node again.
        /// </summary>
        public void Clear()
        {
            if (beforeDataList != null)
            {
                beforeDataList.Clear();
                beforeDataList = null;
            }

            if (afterDataList != null)
            {
                afterDataList.Clear();
                afterDataList = null;
            }

            beforeAction = null;
            afterAction = null;
        }

    }

    /// <summary>
    /// Holds a one- or two-argument delegate with its arguments for each direction, to be called
    /// later as a plain Action.
    /// </summary>
    class UndoAction
    {
        Action<object> before1 = null;
        Action<object, object> before2 = null;
        Action<object> after1 = null;
        Action<object, object> after2 = null;

        object beforeArg1 = null;
        object beforeArg2 = null;
        object afterArg1 = null;
        object afterArg2 = null;

        public void SetAfter(Action<object> after, object afterArg)
        {
            after1 = after;
            afterArg1 = afterArg;
        }
        /// <summary>
        /// Shares afterArg1 with the one-argument form.
        /// </summary>
        public void SetAfter(Action<object, object> after, object afterArg1, object afterArg2)
        {
            after2 = after;
            this.afterArg1 = afterArg1;
            this.afterArg2 = afterArg2;
        }
        public void SetBefore(Action<object> before, object beforeArg)
        {
            before1 = before;
            beforeArg1 = beforeArg;
        }
        public void SetBefore(Action<object, object> before, object beforeArg1, object beforeArg2)
        {
            before2 = before;
            this.beforeArg1 = beforeArg1;
            this.beforeArg2 = beforeArg2;
        }

        /// <summary>
        /// If both forms were set, only the one-argument delegate runs; if neither was set, nothing
        /// happens.
        /// </summary>
        public void After()
        {
            if (after1 != null)
            {
                after1(afterArg1);
            }
            else if (after2 != null)
            {
                after2(afterArg1, afterArg2);
            }
        }

        /// <summary>
        /// Same rule as After: the one-argument delegate takes precedence over the two-argument
        /// one.
        /// </summary>
        public void Before()
        {
            if (before1 != null)
            {
                before1(beforeArg1);
            }
            else if (before2 != null)
            {
                before2(beforeArg1, beforeArg2);
            }
        }
    }
}
