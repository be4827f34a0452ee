/*
 * Manages the editor's object list: a StackPanel whose children are object nodes (models, boxes
 * and others), each holding a row of tags in its own TagPanel. Static members add nodes and tags,
 * make node names unique, handle node and tag selection with ctrl and shift clicks, delete
 * selections, and run drag-and-drop moves and ctrl-copies. Init must run first, because every
 * method reads ObjListPanel and casts its children to UC_ObjectListNode. Each user-visible change
 * is wrapped in an UndoAdmin StartUndo/EndUndo group with paired undo and redo actions. Drag state
 * passes from Drag to DragOver to Drop through shared static fields.
 */
namespace DesignDoll
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;

    using Microsoft.Xna.Framework;

    using Interface;
    using Interface.Properties;

    using Point = System.Windows.Point;

    /// <summary>
    /// All members are static, so this class acts as one shared controller for the list panel given
    /// to Init.
    /// </summary>
    public class TCObject
    {
        /// <summary>
        /// The constructor does nothing, and no member needs an instance.
        /// </summary>
        public TCObject()
        {
        }

        /// <summary>
        /// Set by Init. Every method casts this panel's children to UC_ObjectListNode, and each
        /// node's TagPanel children to UC_Tag, so only those types may be placed in it.
        /// </summary>
        public static StackPanel ObjListPanel;

        /// <summary>
        /// Update resets and recomputes these four counts together. Between calls they can be
        /// stale, and ObjectListAddBoxDropDownOpened and AllClearSelectObject read them as they
        /// stand.
        /// </summary>
        public static int SelectedObjCount = 0;//操作中のオブジェクト数
        public static int SelectedTagCount = 0;//操作中のタグ数
        public static int ModelCount = 0;//モデルオブジェクトの数
        public static int AlphaCount = 0;//アルファ描画のオブジェクト数
        /// <summary>
        /// Drop positions that DragOver computes from the cursor. CopyInsertIndex counts every node
        /// or tag before the cursor. MoveInsertIndex counts only the unselected ones, because a
        /// move removes the dragged items before it reinserts them.
        /// </summary>
        public static int MoveInsertIndex = 0;//ドロップ場所インデックス
        public static int CopyInsertIndex = 0;
        /// <summary>
        /// Set by DragOver when a single dragged tag hovers over another tag of the same type. A
        /// drop then replaces that tag instead of only inserting next to it.
        /// </summary>
        public static UC_Tag overWriteTag = null;

        //ドラック時の処理--------------------------------------
        public static List<UC_ObjectListNode> _dragObjList;
        /// <summary>
        /// Drag fills only one of the two lists per drag, and Drop takes the object or the tag path
        /// depending on which list is not null.
        /// </summary>
        public static List<UC_Tag> _dragTagList;
        /// <summary>
        /// The node under the cursor during a tag drag, chosen by DragOver. Tag drops do nothing
        /// while it is null.
        /// </summary>
        public static UC_ObjectListNode InsertObject = null;

        /// <summary>
        /// Must be called before any other member. It stores the list panel and routes the add
        /// box's selection and drop-down events to the handlers below.
        /// </summary>
        public static void Init(StackPanel panel)
        {
            ObjListPanel = panel;
            MainWindow.window.ObjectListAddBox.SelectionChanged += (s, e) => ObjectListAddBoxSelectionChanged();
            MainWindow.window.ObjectListAddBox.DropDownOpened += (s, e) => ObjectListAddBoxDropDownOpened();

            //リソースデータの月日の範囲チェック
            object mainFunc = typeof(MainWindow).GetField("MainFunc").GetValue(null);
            ((dynamic)mainFunc)[11] = new Func<bool>(() =>
            {
                // The lambda is stored in slot 11 of MainWindow.MainFunc, which is found by
                // reflection. It reads ResourceData on each call, so it checks the current value
                // rather than one captured at Init. It returns true only when element 8 lies in
                // 1..12 and element 9 lies in 1..31. Field names and indexes are resolved through
                // reflection and dynamic, so a mismatch shows up only at run time.
                object tmp = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return (1 <= ((dynamic)tmp)[8])
                    && (((dynamic)tmp)[8] <= 12)
                    && (1 <= ((dynamic)tmp)[9])
                    && (((dynamic)tmp)[9] <= 31);
            });
        }

        /// <summary>
        /// Recounts models, selected nodes, alpha-drawn nodes and selected tags in one pass. Tags
        /// are counted in every node, selected or not, so a selected tag under an unselected node
        /// still raises SelectedTagCount.
        /// </summary>
        public static void Update()
        {
            SelectedObjCount = 0;
            SelectedTagCount = 0;
            ModelCount = 0;
            AlphaCount = 0;
            foreach (UC_ObjectListNode node in ObjListPanel.Children)
            {
                if (node.type == PropertyWindowType.MODEL) ModelCount++;
                if (node.IsSelected) SelectedObjCount++;
                if (node.AlphaDrawFlg) AlphaCount++;
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (tag.IsSelected) SelectedTagCount++;
                }
            }
        }

        //-----------------------------------イベント

        //オブジェクト追加窓の項目が変更された時
        public static void ObjectListAddBoxSelectionChanged()
        {
            // Index 0 or 1 asks for a name and adds a node. Indexes 3 to 10 add a tag of the
            // matching type to every selected node. Any other index, including the -1 that each
            // case writes back, matches no case and does nothing. Writing -1 lets the same item be
            // picked again; it fires this handler once more, with no effect.
            switch (MainWindow.window.ObjectListAddBox.SelectedIndex)
            {
                case 0://モデルオブジェクトの追加
                    {
                        string name = MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_input, Interface.Properties.Resources.string_modelName), Interface.Properties.Resources.string_model, true);
                        // An empty answer adds nothing. This also keeps MakeName away from an
                        // empty string, whose last-character read would throw.
                        if (name != "")
                        {
                            // New model: name made unique, drawn, not alpha-drawn, null parts
                            // flags, default tags added, and one undo step recorded.
                            AddModelObject(name, "", true, false, null, true, true);
                        }
                        MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                        break;
                    }
                case 1://ボックスオブジェクトの追加
                    {
                        string name = MyMessageBox.Show(MainWindow.window, string.Format(Interface.Properties.Resources.message_input, Interface.Properties.Resources.string_boxName), Interface.Properties.Resources.string_box, true);
                        if (name != "")
                        {
                            // Same as the model case, but the node gets the box tag set chosen in
                            // AddBoxObject.
                            AddBoxObject(name, "", true, false, null, true, true);
                        }
                        MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                        break;
                    }
                case 3://ポーズタグの追加
                    AddTagSelect(PropertyWindowType.POSE);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
                case 4://位置タグの追加
                    AddTagSelect(PropertyWindowType.POSITION);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
                case 5://スケールタグの追加
                    AddTagSelect(PropertyWindowType.SCALE);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
                case 6://変形タグの追加
                    AddTagSelect(PropertyWindowType.MORPHING);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
                case 7://手アニメタグの追加
                    AddTagSelect(PropertyWindowType.HAND);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
                case 8://足アニメタグの追加
                    AddTagSelect(PropertyWindowType.FOOT);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
                case 9://読込タグの追加
                    AddTagSelect(PropertyWindowType.IMPORT);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
                case 10://スケッチタグの追加
                    AddTagSelect(PropertyWindowType.SKETCH);
                    MainWindow.window.ObjectListAddBox.SelectedIndex = -1;
                    break;
            }
        }

        //オブジェクト追加窓が展開された時
        public static void ObjectListAddBoxDropDownOpened()
        {
            // Items from index 3 on are the tag entries. They are dimmed and disabled while no
            // node is selected, since AddTagSelect only adds to selected nodes. SelectedObjCount
            // is the value from the last Update. Items that are not Borders are left unchanged.
            for (int i = 0; i < MainWindow.window.ObjectListAddBox.Items.Count; i++)
            {
                if (i >= 3)
                {
                    Border item = MainWindow.window.ObjectListAddBox.Items[i] as Border;
                    if (item != null)
                    {
                        if (SelectedObjCount == 0)
                        {
                            item.Opacity = 0.3f;
                            item.IsEnabled = false;
                        }
                        else
                        {
                            item.Opacity = 1;
                            item.IsEnabled = true;
                        }
                    }
                }
            }
        }

        //-----------------------------------ノードの追加

        //ノード（モデルオブジェクト）の追加
        public static void AddModelObject(string inputName, string EyeBackColor, bool DrawFlg, bool AlphaDrawFlg, bool[] VisiblePartsFlg, bool newObjectFlg, bool makeUndo, int insert = -1)
        {
            // Drops any trailing bracketed number and adds a new one if needed, so node names stay
            // distinct. For example, adding "Doll" when "Doll" exists gives "Doll(2)".
            string name = TCObject.MakeName(inputName, null);

            UC_ObjectListNode node = new UC_ObjectListNode(name, EyeBackColor, DrawFlg, AlphaDrawFlg, VisiblePartsFlg, PropertyWindowType.MODEL);
            // An insert of -1 appends. Any other value must be a valid position among the panel's
            // children, from 0 to Count.
            if (insert == -1)
            {
                ObjListPanel.Children.Add(node);
            }
            else
            {
                ObjListPanel.Children.Insert(insert, node);
            }

            if (newObjectFlg)
            {
                // The default tags go to the last child, which is the new node when it was
                // appended with insert -1. In this file, the only call that passes an insert index
                // also passes newObjectFlg false.
                int newObjListPanelChildIndex = TCObject.ObjListPanel.Children.Count - 1;//追加したオブジェクトノードリストの中身のインデックス

                // Tags are added with InitializeTagPoseFlg left true, so AddTag resets the pose,
                // scale, morphing, hand and foot tags below to their initial values.
                TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.POSE));

                //一つ前のモデルの頭の位置にする
                var PosVec = Vector3.Zero;
                // Scans every node before the new one and takes the translation of the last
                // visible model, offset by 10 on Z. It stops early at the first selected visible
                // model. Example: visible unselected models at Z 0 and Z 5 give Z 15; if the Z 0
                // model is selected, the loop stops there and gives Z 10. With no visible model,
                // the tag keeps Vector3.Zero.
                for (int i = 0; i < TCObject.ObjListPanel.Children.Count - 1; i++)
                {
                    UC_ObjectListNode node2 = TCObject.ObjListPanel.Children[i] as UC_ObjectListNode;
                    if (node2.type == PropertyWindowType.MODEL && node2.ObjectDrawFlg)
                    {
                        PosVec = node2.worldMatrix.Translation + new Vector3(0, 0, (0.1f * 100));
                        if (node2.IsSelected) break;//選択状態のモデルオブジェクトが優先
                    }
                }
                // The position values are written into the tag's data before it is added. AddTag
                // does not reset position tags, so these values stay.
                var tagPos = new UC_Tag(PropertyWindowType.POSITION);
                var data = AllData.GetData(tagPos.DataKey) as PositionTagData;
                AllData.SetData_NoProtect(data, "Pos_X", PosVec.X, CameraHistoryTitle.CameraHistoryType.Etc);
                AllData.SetData_NoProtect(data, "Pos_Y", PosVec.Y, CameraHistoryTitle.CameraHistoryType.Etc);
                AllData.SetData_NoProtect(data, "Pos_Z", PosVec.Z, CameraHistoryTitle.CameraHistoryType.Etc);
                TCObject.AddTag(newObjListPanelChildIndex, tagPos);

                TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.SCALE));
                TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.MORPHING));
                TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.HAND));
                TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.FOOT));
                // Import and sketch tags are added only when the matching user settings are on.
                if (Settings.Default.ModelAddImportTagCheck) TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.IMPORT));
                if (Settings.Default.ModelAddSketchTagCheck) TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.SKETCH));
            }

            // Records one undo step that removes the node again through RemoveConect and restores
            // it through Repair. The default tags were added before this step, so they are removed
            // and restored with the node. When makeUndo is false, the caller records the change
            // itself.
            if (makeUndo)
            {
                Action AC = node.RemoveConect;
                Action RE = node.Repair;
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                UndoAdmin.AddActionData(AC, RE);
                UndoAdmin.EndUndo();
            }
        }

        //ノード（ボックスオブジェクト）の追加
        public static void AddBoxObject(string inputName, string EyeBackColor, bool DrawFlg, bool AlphaDrawFlg, bool[] VisiblePartsFlg, bool newObjectFlg, bool makeUndo, int insert = -1)
        {
            // Uses the same naming and insertion rules as AddModelObject.
            string name = TCObject.MakeName(inputName, null);

            UC_ObjectListNode node = new UC_ObjectListNode(name, EyeBackColor, DrawFlg, AlphaDrawFlg, VisiblePartsFlg, PropertyWindowType.BOXMODEL);
            if (insert == -1)
            {
                ObjListPanel.Children.Add(node);
            }
            else
            {
                ObjListPanel.Children.Insert(insert, node);
            }

            if (newObjectFlg)
            {
                int newObjListPanelChildIndex = TCObject.ObjListPanel.Children.Count - 1;//追加したオブジェクトノードリストの中身のインデックス

                // A box node always gets a box tag. Position and import tags depend on user
                // settings. AddTag resets none of these types.
                TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.BOX));
                if (Settings.Default.BoxAddPositionTagCheck) TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.POSITION));
                if (Settings.Default.BoxAddImportTagCheck) TCObject.AddTag(newObjListPanelChildIndex, new UC_Tag(PropertyWindowType.IMPORT));
            }

            if (makeUndo)
            {
                Action AC = node.RemoveConect;
                Action RE = node.Repair;
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                UndoAdmin.AddActionData(AC, RE);
                UndoAdmin.EndUndo();
            }
        }

        //ノードにタグを追加（ポーズ、位置、スケール、変形、手アニメ、足アニメ、読込、スケッチ）
        public static void AddTagSelect(PropertyWindowType type)
        {
            Action AC = null;
            Action RE = null;
            bool flg = false;
            // Walks the nodes backwards. Each selected node gets its own new tag of the given
            // type, appended to its tag row and initialized by AddTag. The remove and restore
            // actions of all new tags are chained into multicast delegates, so one undo step
            // covers them all.
            for (int i = TCObject.ObjListPanel.Children.Count - 1; i >= 0; i--)
            {
                UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[i];
                if (node.IsSelected)
                {
                    flg = true;
                    UC_Tag tag = TCObject.AddTag(i, new UC_Tag(type));
                    AC += tag.RemoveConect;
                    RE += tag.Repair;
                }
            }
            // With no selected node, nothing was added and no empty undo step is recorded.
            if (!flg)
                return;

            UndoAdmin.StartUndo(UndoNodeType.Normal);
            UndoAdmin.AddActionData(AC, RE);
            UndoAdmin.EndUndo();
        }

        //-----------------------------------ノードの名前を決める
        public static string MakeName(string inputName, UC_ObjectListNode me)
        {
            // Precondition: inputName must not be empty, because its last character is read
            // directly.
            string resultName = inputName;

            //指定の名前が既に使われていたら後ろに連番を付ける
            //xxxx(0)とか(1)まで付いてた場合は()の中身を破棄する
            int lastBracketIndex = resultName.Length - 1;
            // A trailing "(n)" with an integer n is dropped first, so copying "Doll(2)" starts
            // again from "Doll". Brackets holding anything Int32.TryParse rejects, such as
            // "Doll(a)" or "Doll()", stay part of the name.
            if (resultName[lastBracketIndex] == ')')
            {
                int trueBracketIndex = resultName.LastIndexOf('(');
                if (trueBracketIndex != -1)
                {
                    string number = resultName.Substring(trueBracketIndex + 1, lastBracketIndex - trueBracketIndex - 1);
                    int num;
                    if (Int32.TryParse(number, out num))
                    {
                        inputName = resultName.Substring(0, trueBracketIndex);
                        resultName = inputName;
                    }
                }
            }

            //使われてないならresultNameの既定値を送り返す
            int count = 2;
            // Each clash with another node restarts the scan from index 0 (i = -1) with the next
            // candidate, inputName(count). The node passed as me is skipped, so renaming a node to
            // its own name is not a clash. Example: with "Doll" and "Doll(2)" present, "Doll"
            // becomes "Doll(2)"; the rescan hits the second node, and the result is "Doll(3)".
            // Numbering starts at 2.
            for (int i = 0; i < TCObject.ObjListPanel.Children.Count; i++)
            {
                UC_ObjectListNode node2 = (UC_ObjectListNode)TCObject.ObjListPanel.Children[i];
                if (node2 != me && node2.ObjectName == resultName)
                {
                    i = -1;
                    resultName = inputName + "(" + count + ")";
                    count++;
                }
            }

            return resultName;
        }

        //-----------------------------------ノード内にタグを追加

        //指定ノードにタグを追加
        //InitializeTagPoseFlgはポーズ、スケール、変形タグを追加する時、その値にリセットする処理を実行するかどうか
        public static UC_Tag AddTag(int index, UC_Tag tag, bool InitializeTagPoseFlg = true)
        {
            // Appends to the node at the given panel index. A child that is not a
            // UC_ObjectListNode becomes null, and the overload below then returns null without
            // adding.
            UC_ObjectListNode node = ObjListPanel.Children[index] as UC_ObjectListNode;
            return AddTag(node, tag, -1, InitializeTagPoseFlg);
        }

        public static UC_Tag AddTag(UC_ObjectListNode node, UC_Tag tag, int insertIndex, bool InitializeTagPoseFlg)
        {
            // Returns null for a null node; otherwise returns the same tag that was passed in.
            if (node == null)
                return null;

            // An insertIndex of -1 appends the tag to the end of the row; any other value inserts
            // it at that position.
            if (insertIndex == -1)
            {
                node.TagPanel.Children.Add(tag);
            }
            else
            {
                node.TagPanel.Children.Insert(insertIndex, tag);
            }

            if (InitializeTagPoseFlg)
            {
                // The reset is chosen by the type stored in the tag's data. Only scale, morphing,
                // pose, hand and foot tags are reset; other types keep the data they came with.
                // The pose branch is the only one that also receives the node.
                switch (AllData.GetData(tag.DataKey).BaseDataType)
                {
                    case PropertyWindowType.SCALE:
                        PropertyWindow_Scale.InitializeTag(tag, 0, false);
                        break;
                    case PropertyWindowType.MORPHING:
                        PropertyWindow_Morphing.InitializeTag(tag, -1);
                        break;
                    case PropertyWindowType.POSE:
                        PropertyWindow_Pose.InitializeTagPose(node, tag);
                        break;
                    case PropertyWindowType.HAND:
                        PropertyWindow_Hand.InitializeTagPose(tag, 0);
                        break;
                    case PropertyWindowType.FOOT:
                        PropertyWindow_Foot.InitializeTagPose(tag, 0);
                        break;
                }
            }
            return tag;
        }

        //-----------------------------------選択ノードを削除（対象のオブジェクト・タグを削除）
        public static void RemoveSelect()
        {
            // AC collects the removals and RE the restores for one undo step.
            Action AC = null;
            Action RE = null;

            //タグの削除
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                // Only selected nodes are considered. If any of a node's tags are selected, only
                // those tags are removed; if none are, the whole node is removed. Selected tags
                // under an unselected node are left alone.
                if (node.IsSelected)
                {
                    bool tagKill = false;
                    foreach (UC_Tag tag in node.TagPanel.Children)
                    {
                        if (tag.IsSelected)
                        {
                            AC += tag.RemoveConect;
                            RE += tag.Repair;
                            tagKill = true;
                        }
                    }

                    //該当ノードの該当タグがなかったら：オブジェクト削除
                    if (!tagKill)
                    {
                        AC += node.RemoveConect;
                        RE += node.Repair;
                    }
                }
            }
            // The removals run only after the loop, so Children does not change while it is being
            // enumerated. SortActionClass records the order before and after. Undo restores the
            // removed items and then sorts back to the earlier order; redo removes them again and
            // applies the later order. Nothing is recorded when no removal was collected.
            if (AC != null)
            {
                SortActionClass SAC = new SortActionClass();
                SAC.SetBeforeList();
                AC();
                SAC.setAfterList();
                RE += SAC.SortBefore;
                AC += SAC.SortAfter;
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                UndoAdmin.AddActionData(RE, AC);
                UndoAdmin.EndUndo();
                PropertyWindowAdmin.ChangePropertyWindow();
            }
        }
        //--------------------------------------------------

        //オブジェクトやタグがクリックされた時
        public static void Click(UC_ObjectListNode obj)
        {
            // Hit-tests each tag at the current mouse position. The first tag under the cursor is
            // handled as a tag click; only when no tag is hit is the node itself treated as
            // clicked.
            foreach (UC_Tag tag in obj.TagPanel.Children)
            {
                Point p = Mouse.GetPosition(tag);
                bool flg = VisualTreeHelper.HitTest(tag, p) != null;
                if (flg)
                {
                    ClickTag(tag);
                    return;
                }
            }
            ClickObjectNode(obj);
        }

        //クリック：オブジェクトノード
        private static void ClickObjectNode(UIElement obj)
        {
            // Every selection change made through ChangeIsSelected below is collected into this
            // one undo step.
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            // Ctrl toggles the clicked node and leaves the other nodes as they are.
            if (KeyboardInfo.ctrl)
            {
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    if (node == obj)
                    {
                        ChangeIsSelected(node, !node.IsSelected);
                        break;
                    }
                }
            }
            else if (KeyboardInfo.shift)
            {
                // The loop stops once it has seen both the clicked node and some selected node.
                // The anchor is therefore the last selected node above the clicked one or, if
                // there is none, the first selected node below it. Example: nodes 2 and 3
                // selected, click on 5, range 3..5. Only node 6 selected, click on 1, range 1..6.
                int MaxIndex = -1;//現在指定されてるノードのインデックス
                int newIndex = -1;//新規指定ノードのインデックス
                for (int i = 0; i < TCObject.ObjListPanel.Children.Count; i++)
                {
                    if (obj == TCObject.ObjListPanel.Children[i])
                    {
                        newIndex = i;
                    }
                    if (((UC_ObjectListNode)TCObject.ObjListPanel.Children[i]).IsSelected)
                    {
                        MaxIndex = i;
                    }
                    if (newIndex != -1 && MaxIndex != -1) break;
                }
                // Shift with nothing selected changes nothing: the empty undo group is closed and
                // Update is skipped.
                if (MaxIndex == -1)
                {
                    UndoAdmin.EndUndo();
                    return;
                }

                int minIndex = Math.Min(MaxIndex, newIndex);
                int maxIndex = Math.Max(MaxIndex, newIndex);

                // Every node inside the range is selected and every node outside it is deselected.
                for (int i = 0; i < TCObject.ObjListPanel.Children.Count; i++)
                {
                    UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[i];
                    if (minIndex <= i && i <= maxIndex) ChangeIsSelected(node, true);
                    else ChangeIsSelected(node, false);
                }
            }
            else
            {
                // A plain click selects only the clicked node.
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    if (node == obj)
                    {
                        ChangeIsSelected(node, true);
                    }
                    else
                    {
                        ChangeIsSelected(node, false);
                    }
                }
            }

            //option 子オブジェクトノードのタグのブルレンダリングのリセット
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                // After any node click, every tag in every node is deselected, so a node click
                // always leaves no tag selected.
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    ChangeIsSelected(node, tag, false);
                }
            }
            PropertyWindowAdmin.ChangePropertyWindow();
            UndoAdmin.EndUndo();

            // Refreshes the counters after the change, so that, for example, the add box's
            // drop-down sees the new selection count.
            Update();
        }

        //全選択解除
        public static void AllClearSelectObject(bool click3DViewFlg, bool makeUndoFlg = true)
        {
            //------キー入力による解除
            if (click3DViewFlg)
            {
                // When the clear comes from a click in the 3D view, it is skipped if the user
                // setting is off, or if there is at most one model by the last Update count.
                if (!Settings.Default.click3DView_RemoveSelectFlg) return;
                if (TCObject.ModelCount <= 1) return;//モデルが一つならそもそも作業できないので
            }

            // Passing makeUndoFlg false lets a caller record these changes inside its own open
            // undo step.
            if (makeUndoFlg) UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                ChangeIsSelected(node, false);
            }
            //option 子オブジェクトノードのタグのブルレンダリングのリセット
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    ChangeIsSelected(node, tag, false);
                }
            }
            PropertyWindowAdmin.ChangePropertyWindow();
            if (makeUndoFlg) UndoAdmin.EndUndo();
        }

        public static void ClickTag(UIElement tag)
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            // Each node is handled in turn with the same clicked tag. Nodes that do not hold it
            // change only on a plain click, which deselects all their tags.
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (KeyboardInfo.ctrl)
                {
                    foreach (UC_Tag btn in node.TagPanel.Children)
                    {
                        if (btn == tag)
                        {
                            ChangeIsSelected(node, btn, !btn.IsSelected);
                        }
                    }
                }
                else if (KeyboardInfo.shift)
                {
                    // Same anchor search as in ClickObjectNode, limited to this node's tag row, so
                    // a shift range never spans two nodes. Tags in other nodes keep their state.
                    int MaxIndex = -1;//現在指定されてるタグのインデックス
                    int newIndex = -1;//新規指定タグのインデックス
                    for (int i = 0; i < node.TagPanel.Children.Count; i++)
                    {
                        if (tag == node.TagPanel.Children[i])
                        {
                            newIndex = i;
                        }
                        if (((UC_Tag)node.TagPanel.Children[i]).IsSelected)
                        {
                            MaxIndex = i;
                        }
                        if (newIndex != -1 && MaxIndex != -1) break;
                    }

                    //新しく指定したものだけValeの指定をtrueにしてCurrentにタグのいみを入れる
                    //新しい要素が指定されていない場合
                    if (newIndex != -1 && MaxIndex == -1)
                    {
                        // If this row has no selected tag yet, shift selects only the clicked tag.
                        UC_Tag Temp = (UC_Tag)node.TagPanel.Children[newIndex];
                        ChangeIsSelected(node, Temp, true);
                    }
                    //以上に新しい要素を指定する場合
                    else if (newIndex != -1 && MaxIndex != -1)
                    {
                        // Otherwise the row is set to exactly the range between the anchor and the
                        // clicked tag. For example, anchor 1 and a click on 4 select tags 1 to 4
                        // and deselect the rest.
                        int minIndex = Math.Min(MaxIndex, newIndex);
                        int maxIndex = Math.Max(MaxIndex, newIndex);

                        for (int i = 0; i < node.TagPanel.Children.Count; i++)
                        {
                            UC_Tag Temp = (UC_Tag)node.TagPanel.Children[i];
                            if (minIndex <= i && i <= maxIndex) ChangeIsSelected(node, Temp, true);
                            else ChangeIsSelected(node, Temp, false);
                        }
                    }
                }
                else
                {
                    foreach (UC_Tag btn in node.TagPanel.Children)
                    {
                        if (btn == tag)
                        {
                            ChangeIsSelected(node, btn, true);
                        }
                        else
                        {
                            ChangeIsSelected(node, btn, false);
                        }
                    }
                }
            }

            //子ノードの状態から自分の選択状態を変える
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                // Node selection is then derived from tags: a node ends up selected exactly when
                // at least one of its tags is selected.
                bool flg = false;
                foreach (UC_Tag btn in node.TagPanel.Children)
                {
                    if (btn.IsSelected)
                    {
                        flg = true;
                        break;
                    }
                }
                TCObject.ChangeIsSelected(node, flg);
            }

            PropertyWindowAdmin.ChangePropertyWindow();
            UndoAdmin.EndUndo();

            Update();
        }

        //指定したタグ以外で最初のノードを選択し直し、タグも選択する
        public static void SelectFirstTag(PropertyWindowType type, bool makeUndoFlg = true)
        {
            // Set once any tag of the requested type has been selected.
            bool ClearFlg = false;//全選択解除してもいいか

            if (makeUndoFlg) UndoAdmin.StartUndo(UndoNodeType.Normal);

            //モデルの選択も解除する場合、全選解除して指定タグのどれかを選択して終わる
            foreach (UC_ObjectListNode obj in TCObject.ObjListPanel.Children)
            {
                // Looks at selected model nodes that hold at least one tag of the type; TagCount
                // is indexed by the type's value. In each such node, the first tag of that type is
                // selected, and every other tag, including later ones of the same type, is
                // deselected. Tags in all other nodes are deselected.
                if (obj.type == PropertyWindowType.MODEL && obj.IsSelected && obj.TagCount[(int)type] > 0)
                {
                    bool flg = true;
                    foreach (UC_Tag tag in obj.TagPanel.Children)
                    {
                        if (tag.type == type)
                        {
                            TCObject.ChangeIsSelected(obj, tag, flg);
                            flg = false;
                            ClearFlg = true;
                        }
                        else
                        {
                            TCObject.ChangeIsSelected(obj, tag, false);
                        }
                    }
                }
                else
                {
                    foreach (UC_Tag tag in obj.TagPanel.Children)
                    {
                        TCObject.ChangeIsSelected(obj, tag, false);
                    }
                }
            }

            //対象タグが見つからなかった場合、最初の対象タグ（一つ）を選択する
            if (!ClearFlg)
            {
                // Fallback when no selected model held such a tag: select the first tag of the
                // type in list order, in any kind of node, then stop.
                foreach (UC_ObjectListNode obj in TCObject.ObjListPanel.Children)
                {
                    if (obj.TagCount[(int)type] == 0) continue;
                    foreach (UC_Tag tag in obj.TagPanel.Children)
                    {
                        if (tag.type == type)
                        {
                            ClearFlg = true;
                            TCObject.ChangeIsSelected(obj, tag, true);
                            break;
                        }
                    }
                    if (ClearFlg) break;
                }
            }
            //ここまでで選択するものがなかった場合は選択が全解除されたまま終わる

            //option
            foreach (UC_ObjectListNode obj in TCObject.ObjListPanel.Children)
            {
                // As in ClickTag, each node's selection follows whether it has a selected tag.
                // Only the nodes owning the chosen tags stay selected, or none if no tag of the
                // type exists anywhere.
                bool flg = false;
                foreach (UC_Tag tag in obj.TagPanel.Children)
                {
                    if (tag.IsSelected)
                    {
                        flg = true;
                        break;
                    }
                }
                TCObject.ChangeIsSelected(obj, flg);
            }

            PropertyWindowAdmin.ChangePropertyWindow(); ;//タグウインドウの切り替え
            if (makeUndoFlg) UndoAdmin.EndUndo();
        }

        public static void SelectFirstModel()
        {
            // Acts like a click on the first model node. It therefore goes through
            // ClickObjectNode's ctrl and shift handling, depending on the keyboard state when it
            // is called.
            foreach (UC_ObjectListNode obj in TCObject.ObjListPanel.Children)
            {
                if (obj.type == PropertyWindowType.MODEL)
                {
                    TCObject.ClickObjectNode(obj);
                    return;
                }
            }
        }

        //-----------------------------------選択のON/OFF

        //ノードの選択状態の変更
        public static void ChangeIsSelected(UC_ObjectListNode node, bool flg)
        {
            // Records only a real change, as an IsSelected before/after pair in the current undo
            // step. Repeated calls with the same value add nothing.
            if (node.IsSelected != flg)
            {
                UndoAdmin.SetBeforeAfterData(node, "IsSelected", node.IsSelected, flg);
                node.IsSelected = flg;
            }
        }

        //タグの選択状態の変更
        public static void ChangeIsSelected(UC_ObjectListNode o, UC_Tag tag, bool flg)
        {
            // Tags follow the same change-only rule. A box tag on a drawn node also triggers the
            // node's box remake flag now, and again on both undo and redo. Any tag selection
            // change closes an open hand or foot library window, recording the flag turned on as
            // undo and off as redo.
            if (tag.IsSelected != flg)
            {
                UndoAdmin.SetBeforeAfterData(tag, "IsSelected", tag.IsSelected, flg);
                tag.IsSelected = flg;
                if (tag.type == PropertyWindowType.BOX && o.ObjectDrawFlg)
                {
                    o.OnBoxRemakeFlg();
                    UndoAdmin.AddActionData(o.OnBoxRemakeFlg, o.OnBoxRemakeFlg);
                }
                if (PropertyWindow_Hand.LibraryWindowOpenFlg)
                {
                    UndoAdmin.AddActionData(PropertyWindow_Hand.LibraryWindowOpenFlg_ON, PropertyWindow_Hand.LibraryWindowOpenFlg_OFF);
                    PropertyWindow_Hand.LibraryWindowOpenFlg = false;
                }
                if (PropertyWindow_Foot.LibraryWindowOpenFlg)
                {
                    UndoAdmin.AddActionData(PropertyWindow_Foot.LibraryWindowOpenFlg_ON, PropertyWindow_Foot.LibraryWindowOpenFlg_OFF);
                    PropertyWindow_Foot.LibraryWindowOpenFlg = false;
                }
            }
        }

        //-----------------------------------ドラッグ
        //ドラック開始処理（SettingManagerから呼ばれる）
        public static void Drag()
        {
            // Both lists are cleared first, so a drag that ends early leaves no stale list for
            // DragOver and Drop.
            _dragTagList = null;
            _dragObjList = null;

            //まだドラック中だったら処理を終了する
            if (Mouse.Captured != null)
            {
                // While the mouse is captured, the drag belongs to the eye button handling and no
                // list drag starts.
                UC_ObjectListNode.CheckEyeButtonDrag();
                return;
            }

            //タグのドラック
            if (MainWindow._ClickTag != null)
            {
                // Dragging an unselected tag first makes it the selection through a normal
                // ClickTag, with its own undo step, so the dragged set matches what is shown
                // selected.
                if (!MainWindow._ClickTag.IsSelected)
                {
                    TCObject.ClickTag(MainWindow._ClickTag);//指定を変更する
                }
                // Collects selected tags from every node, not only from the clicked tag's node.
                _dragTagList = new List<UC_Tag>();
                foreach (UC_ObjectListNode n in TCObject.ObjListPanel.Children)
                {
                    foreach (UC_Tag t in n.TagPanel.Children)
                    {
                        if (t.IsSelected)
                        {
                            _dragTagList.Add(t);
                        }
                    }
                }

                if (_dragTagList.Count == 0) return;//タグが一つもない場合

                //同じタグ構造のなかで、左から並んでるものをドラックした時に順番が反転していたので
                //ここで左からタグが並んでるように整理する
                _dragTagList = _dragTagList.OrderBy(val => val.TagType).ToList();
                // The sort by TagType fixes the order in which tags are dropped; OrderBy keeps the
                // original order among equal types. DoDragDrop blocks until the drag ends, and
                // DragOver and Drop run during that call, so the list is still set for them. If
                // nothing was dropped, the list is cleared.
                DragDropEffects dde = DragDrop.DoDragDrop(MainWindow._ClickTag, MainWindow._ClickTag, DragDropEffects.Move);
                if (dde == DragDropEffects.None)
                {
                    _dragTagList = null;
                }
            }
            //オブジェクトノードのドラック
            else if (MainWindow._ClickObj != null)
            {
                // Dragging an unselected node first makes it the selection through
                // ClickObjectNode, which also records an undo step.
                if (!MainWindow._ClickObj.IsSelected)
                {
                    ClickObjectNode(MainWindow._ClickObj);//指定を変更する
                }
                _dragObjList = new List<UC_ObjectListNode>();
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    if (node.IsSelected)
                    {
                        _dragObjList.Add(node);
                    }
                }

                if (_dragObjList.Count == 0) return;

                //同じタグ構造のなかで、左から並んでるものをドラックした時に順番が反転していたので
                //ここで左からタグが並んでるように整理する
                _dragObjList = _dragObjList.OrderBy(val => val.ObjectName).ToList();

                //ドラッグ終了時のカーソルがオブジェクトリストの上になかったら
                //OnDropイベントが読み込まれないので、一時的にオブジェクトリストを無視することにした
                //オブジェクトが多いとアレだが、このままでいいかな
                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    // Hit testing is turned off on every node during the drag so that drop events
                    // reach the surrounding grid. It is turned back on after DoDragDrop returns.
                    node.IsHitTestVisible = false;
                }

                // The earlier sort by ObjectName fixes the order the nodes take after a move or
                // copy.
                DragDropEffects dde = DragDrop.DoDragDrop(TCObject.ObjListPanel, TCObject.ObjListPanel, DragDropEffects.Move);
                if (dde == DragDropEffects.None)
                {
                    _dragObjList = null;
                }

                foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
                {
                    node.IsHitTestVisible = true;
                }
            }
            // Cleared once a drag has run through, so the next press starts fresh.
            MainWindow._ClickObj = null;
            MainWindow._ClickTag = null;
        }

        //ドラックオーバー処理
        public static void DragOver(object sender, DragEventArgs e)
        {
            // The indices and target node are reset on every DragOver event and then recomputed
            // from the cursor.
            TCObject.MoveInsertIndex = 0;
            TCObject.CopyInsertIndex = 0;
            InsertObject = null;

            if (ObjListPanel.Children.Count == 0) return;
            // Half the first node's height is the midpoint threshold for every node, so nodes are
            // expected to share one height.
            double half = ((UC_ObjectListNode)TCObject.ObjListPanel.Children[0]).Height * 0.5;

            if (_dragObjList != null)
            {
                //ドラックオブジェクトの挿入位置を決める
                //オブジェクトのインデックスの範囲は0～TCObject.ObjListPanel.Children.Countになる
                for (int i = 0; i < TCObject.ObjListPanel.Children.Count; i++)
                {
                    // Counts the nodes whose midpoint lies above the cursor. Example: nodes A
                    // (selected), B, C, with the cursor between B's and C's midpoints, give
                    // CopyInsertIndex 2 and MoveInsertIndex 1. A copy goes in at 2, before C. A
                    // move first removes A, leaving B and C, then inserts at 1, again before C.
                    UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[i];

                    Point p = CursorInfo.GetPosition(node);
                    if (p.Y > half)
                    {
                        TCObject.CopyInsertIndex++;
                        if (!node.IsSelected)
                            TCObject.MoveInsertIndex++;
                    }
                }
                for (int i = 0; i < TCObject.ObjListPanel.Children.Count; i++)
                {
                    UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[i];

                    // A node shows a bottom line when the cursor lies between its midpoint and one
                    // and a half heights below its top, which is the next node's midpoint. This
                    // marks the gap where the drop will land.
                    Point p = CursorInfo.GetPosition(node);
                    if (half < p.Y && p.Y < half + half + half)
                    {
                        node.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                    }
                    else
                    {
                        node.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                    }
                }
                {
                    // The first node gets a top line when the cursor is above its midpoint (drop
                    // at index 0). The last node gets a bottom line whenever the cursor is below
                    // its midpoint (drop at the end).
                    UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[0];

                    var p = CursorInfo.GetPosition(node);
                    if (p.Y < half)
                    {
                        node.DragOverEffectBorder.BorderThickness = new Thickness(0, 1, 0, 0);
                    }
                }
                {
                    UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[TCObject.ObjListPanel.Children.Count - 1];

                    var p = CursorInfo.GetPosition(node);
                    if (p.Y > half)
                    {
                        node.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                    }
                }
            }
            //タグのどらっぐ
            else if (_dragTagList != null)
            {
                InsertObject = null;
                overWriteTag = null;

                for (int i = 0; i < TCObject.ObjListPanel.Children.Count; i++)
                {
                    // The target is the first node whose vertical span contains the cursor. Over
                    // no node, the method returns with the indices at 0 and no target, and a tag
                    // drop then does nothing.
                    UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[i];

                    Point p = CursorInfo.GetPosition(node);
                    if (0 < p.Y && p.Y < node.Height)
                    {
                        InsertObject = node;
                        break;
                    }
                }
                if (InsertObject == null) return;

                for (int i = 0; i < InsertObject.TagPanel.Children.Count; i++)
                {
                    // Tags use the same midpoint rule horizontally. Each tag whose centre is left
                    // of the cursor adds 1 to CopyInsertIndex, and adds 1 to MoveInsertIndex only
                    // if it is not being moved.
                    UC_Tag tag = (UC_Tag)InsertObject.TagPanel.Children[i];
                    var p = CursorInfo.GetPosition(tag);
                    if (p.X > tag.Width * 0.5)
                    {
                        TCObject.CopyInsertIndex++;
                        if (!tag.IsSelected)
                            TCObject.MoveInsertIndex++;
                    }

                    //オーバーライトタグの検索
                    if (_dragTagList != null)
                    {
                        // Overwrite is offered only when exactly one tag is dragged and the
                        // cursor, as reported by the drag event, is over a different tag of the
                        // same type. If several tags qualify, the last one in the row wins.
                        if (_dragTagList.Count == 1)
                        {
                            if (tag.type == _dragTagList[0].type && tag != _dragTagList[0])
                            {
                                Point p2 = e.GetPosition(tag);
                                if (VisualTreeHelper.HitTest(tag, p2) != null)
                                {
                                    overWriteTag = tag;
                                }
                            }
                        }
                    }

                }

                // An overwrite target gets a full frame and every other tag in the row gets none.
                // Otherwise the insertion gap is marked with the same half-width rule used for the
                // node list.
                if (overWriteTag != null)
                {
                    for (int i = 0; i < InsertObject.TagPanel.Children.Count; i++)
                    {
                        UC_Tag tag = (UC_Tag)InsertObject.TagPanel.Children[i];
                        if (tag == overWriteTag)
                            tag.DragOverEffectBorder.BorderThickness = new Thickness(1, 1, 1, 1);
                        else
                            tag.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                    }
                }
                else
                {
                    for (int i = 0; i < InsertObject.TagPanel.Children.Count; i++)
                    {
                        UC_Tag tag = (UC_Tag)InsertObject.TagPanel.Children[i];

                        var p = CursorInfo.GetPosition(tag);
                        // A tag shows a right line when the cursor lies between its centre and the
                        // next tag's centre, assuming equal widths.
                        if (tag.Width * 0.5 < p.X && p.X < tag.Width * 1.5)
                        {
                            tag.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 1, 0);
                        }
                        else
                        {
                            tag.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                        }
                    }
                    // Left of the first tag's centre marks its left side; right of the last tag's
                    // centre marks its right side. A row with no tags gets no mark.
                    if (InsertObject.TagPanel.Children.Count > 0)
                    {
                        {
                            UC_Tag tag = (UC_Tag)InsertObject.TagPanel.Children[0];

                            var p = CursorInfo.GetPosition(tag);
                            if (p.X < tag.Width * 0.5)
                            {
                                tag.DragOverEffectBorder.BorderThickness = new Thickness(1, 0, 0, 0);
                            }
                        }
                        {
                            UC_Tag tag = (UC_Tag)InsertObject.TagPanel.Children[InsertObject.TagPanel.Children.Count - 1];

                            var p = CursorInfo.GetPosition(tag);
                            if (p.X > tag.Width * 0.5)
                            {
                                tag.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 1, 0);
                            }
                        }
                    }
                }
            }
        }

        //ドロップ処理
        //SettingManagerなどから呼ばれ、ドロップ座標から判断し、Listで処理振り分け
        public static void Drop(object sender, bool ctrl)
        {
            // Only drops on the grid named ObjectListDropGrid act: ctrl copies, otherwise the
            // dragged items move. The drop markers are cleared in every case.
            Grid grid = sender as Grid;//対象Gridはオブジェクトノードリストのみ
            if (grid != null)
            {
                if (grid.Name == "ObjectListDropGrid")
                {
                    if (_dragObjList != null)
                    {
                        if (ctrl)//Ctrlキー複製
                            DropAction_CopyObj(_dragObjList);
                        else
                            DropAction_MoveObj();
                    }
                    else if (TCObject._dragTagList != null)
                    {
                        if (ctrl)//Ctrlキー複製
                            DropAction_CopyTag(_dragTagList);
                        else
                            DropAction_MoveTag();
                    }
                }
            }
            ClearInsertEffect();
        }

        private static void DropAction_CopyObj(List<UC_ObjectListNode> list)
        {
            Action AC = null;
            Action RE = null;

            // Walks the dragged nodes backwards and inserts each copy at the same CopyInsertIndex.
            // Each copy lands in front of the previous one, so the copies keep the list's order.
            // Copies get no default tags and no undo step of their own, and MakeName numbers their
            // names; copying "Doll" gives "Doll(2)". Camera nodes and their tags are skipped.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].type == PropertyWindowType.CAMERA) continue;
                else if (list[i].type == PropertyWindowType.MODEL)
                    AddModelObject(list[i].ObjectName, list[i].EyeBackColor, list[i].ObjectDrawFlg, list[i].AlphaDrawFlg, list[i].VisiblePartsFlg, false, false, TCObject.CopyInsertIndex);
                else if (list[i].type == PropertyWindowType.BOXMODEL)
                    AddBoxObject(list[i].ObjectName, list[i].EyeBackColor, list[i].ObjectDrawFlg, list[i].AlphaDrawFlg, list[i].VisiblePartsFlg, false, false, TCObject.CopyInsertIndex);

                // Each tag's data is deep-cloned and added to the copy, which now sits at
                // CopyInsertIndex. InitializeTagPoseFlg is false, so poses and other values are
                // kept rather than reset.
                foreach (UC_Tag tag in list[i].TagPanel.Children)
                {
                    Data data = DeepCopy.CloneDeep(AllData.GetData(tag.DataKey));
                    UC_Tag newTag = new UC_Tag(DeepCopy.CloneDeep(data));
                    TCObject.AddTag(TCObject.CopyInsertIndex, newTag, false);
                }

                ((UC_ObjectListNode)TCObject.ObjListPanel.Children[TCObject.CopyInsertIndex]).IsSelected = true;
                // The copy is selected directly, without an undo record. Its remove and restore
                // actions are chained, so one undo step removes all the copies.
                AC += ((UC_ObjectListNode)TCObject.ObjListPanel.Children[TCObject.CopyInsertIndex]).RemoveConect;
                RE += ((UC_ObjectListNode)TCObject.ObjListPanel.Children[TCObject.CopyInsertIndex]).Repair;
            }
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            UndoAdmin.AddActionData(AC, RE);
            UndoAdmin.EndUndo();
        }
        private static void DropAction_MoveObj()
        {
            // The order is captured before and after the move so that undo and redo can each
            // restore their order.
            SortActionClass SAC = new SortActionClass();
            SAC.SetBeforeList();
            foreach (UC_ObjectListNode node in TCObject._dragObjList)
            {
                TCObject.ObjListPanel.Children.Remove(node);
            }
            // All dragged nodes are removed first, then reinserted backwards at MoveInsertIndex,
            // which DragOver computed without the moved nodes. Inserting backwards at one index
            // leaves them in list order.
            for (int i = _dragObjList.Count - 1; i >= 0; i--)
            {
                TCObject.ObjListPanel.Children.Insert(TCObject.MoveInsertIndex, _dragObjList[i]);
            }
            PropertyWindowAdmin.ChangePropertyWindow();

            TCObject._dragObjList = null;
            SAC.setAfterList();
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            UndoAdmin.AddActionData(SAC.SortBefore, SAC.SortAfter);
            UndoAdmin.EndUndo();
        }
        private static void DropAction_CopyTag(List<UC_Tag> list)
        {
            // Without a target node, as when the cursor was over no node, nothing is copied.
            if (InsertObject == null) return;

            Action AC = null;
            Action RE = null;
            // Same backwards insertion as the node copy. The new tags arrive selected, and so does
            // the target node.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                Data data = DeepCopy.CloneDeep(AllData.GetData(list[i].DataKey));
                UC_Tag newTag = new UC_Tag(DeepCopy.CloneDeep(data));
                newTag.IsSelected = true;
                InsertObject.TagPanel.Children.Insert(TCObject.CopyInsertIndex, newTag);
                AC += newTag.RemoveConect;
                RE += newTag.Repair;
            }
            InsertObject.IsSelected = true;
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            UndoAdmin.AddActionData(AC, RE);
            // With an overwrite target, the replaced tag is removed after the copy is inserted;
            // undo restores it and redo removes it again. Both directions also clear the drop
            // markers and call the node's ChangeTagEvent.
            if (overWriteTag != null)
            {
                UndoAdmin.AddActionData(overWriteTag.Repair, overWriteTag.RemoveConect);
                UndoAdmin.AddActionData(ClearInsertEffect, ClearInsertEffect);
                UndoAdmin.AddActionData(InsertObject.ChangeTagEvent, InsertObject.ChangeTagEvent);
                overWriteTag.RemoveConect();
                InsertObject.ChangeTagEvent();
            }
            UndoAdmin.EndUndo();
            list = null;
        }
        private static void DropAction_MoveTag()
        {
            SortActionClass SAC = new SortActionClass();
            if (InsertObject == null)
                return;
            // Tags are removed from every node, since the dragged tags can come from several
            // nodes. They are then reinserted backwards at MoveInsertIndex in the target node.
            SAC.SetBeforeList();
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in _dragTagList)
                {
                    node.TagPanel.Children.Remove(tag);
                }
            }
            for (int i = _dragTagList.Count - 1; i >= 0; i--)
            {
                InsertObject.TagPanel.Children.Insert(TCObject.MoveInsertIndex, _dragTagList[i]);
            }
            SAC.setAfterList();
            // The selection change is part of the same undo step. Only the target node is left
            // selected, and the moved tags keep their selected state.
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                ChangeIsSelected(node, false);
            }
            ChangeIsSelected(InsertObject, true);
            // With an overwrite, undo restores the replaced tag and the old order, and redo
            // reapplies the new order and removes the replaced tag again. The after-order was
            // captured while the replaced tag was still in the row.
            if (TCObject.overWriteTag != null)
            {
                UndoAdmin.AddActionData(overWriteTag.Repair, SAC.SortAfter);
                UndoAdmin.AddActionData(SAC.SortBefore, overWriteTag.RemoveConect);
                UndoAdmin.AddActionData(InsertObject.ChangeTagEvent, InsertObject.ChangeTagEvent);
                UndoAdmin.AddActionData(ClearInsertEffect, ClearInsertEffect);
                InsertObject.ChangeTagEvent();
                overWriteTag.RemoveConect();
            }
            else
            {
                UndoAdmin.AddActionData(SAC.SortBefore, SAC.SortAfter);
            }
            UndoAdmin.EndUndo();
            _dragTagList = null;
        }
        /// <summary>
        /// Removes every drop marker from all nodes and tags. The tag drop paths also register it
        /// as an undo and redo action.
        /// </summary>
        public static void ClearInsertEffect()
        {
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    tag.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                }
                node.DragOverEffectBorder.BorderThickness = new Thickness(0, 0, 0, 0);
            }
        }
    }
}
