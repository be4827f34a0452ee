using System;
using System.Collections.Generic;
using DesignDoll;

namespace Interface
{
    /// <summary>
    /// オブジェクトリストの切り取り・コピー・貼り付け
    /// タグが選択されていればタグを、なければオブジェクトを扱う（コピーした時点のデータを覚える）
    /// </summary>
    public static class CopyAndPaste
    {
        //コピーしたオブジェクト1つ分
        private class CopyObject
        {
            public PropertyWindowType type;
            public string name;
            public string eyeBackColor;
            public bool drawFlg;
            public bool alphaDrawFlg;
            public bool[] visiblePartsFlg;
            public List<Data> tagData = new List<Data>();
        }

        private static List<CopyObject> copyObjectList;
        private static List<Data> copyTagList;

        /// <summary>
        /// 選択中のタグ（なければオブジェクト）をコピーする。cutなら削除もする
        /// </summary>
        public static void Copy(bool cut = false)
        {
            List<Data> tags = new List<Data>();
            List<CopyObject> objects = new List<CopyObject>();
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (!node.IsSelected) continue;
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (tag.IsSelected) tags.Add(DeepCopy.CloneDeep(AllData.GetData(tag.DataKey)));
                }
                if (node.type == PropertyWindowType.CAMERA) continue;

                CopyObject o = new CopyObject();
                o.type = node.type;
                o.name = node.ObjectName;
                o.eyeBackColor = node.EyeBackColor;
                o.drawFlg = node.ObjectDrawFlg;
                o.alphaDrawFlg = node.AlphaDrawFlg;
                o.visiblePartsFlg = (bool[])node.VisiblePartsFlg.Clone();
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    o.tagData.Add(DeepCopy.CloneDeep(AllData.GetData(tag.DataKey)));
                }
                objects.Add(o);
            }

            if (tags.Count > 0)
            {
                copyTagList = tags;
                copyObjectList = null;
            }
            else if (objects.Count > 0)
            {
                copyObjectList = objects;
                copyTagList = null;
            }
            else
            {
                return;
            }

            if (cut) TCObject.RemoveSelect();
        }

        /// <summary>
        /// コピーしたオブジェクトをリストの最後に、タグを選択中のオブジェクトに追加し、それを選択する
        /// </summary>
        public static void Paste()
        {
            Action AC = null;
            Action RE = null;
            List<UC_ObjectListNode> targets = new List<UC_ObjectListNode>();
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (node.IsSelected) targets.Add(node);
            }

            if (copyObjectList != null)
            {
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                TCObject.AllClearSelectObject(false, false);
                foreach (CopyObject o in copyObjectList)
                {
                    if (o.type == PropertyWindowType.BOXMODEL)
                        TCObject.AddBoxObject(o.name, o.eyeBackColor, o.drawFlg, o.alphaDrawFlg, o.visiblePartsFlg, false, false);
                    else
                        TCObject.AddModelObject(o.name, o.eyeBackColor, o.drawFlg, o.alphaDrawFlg, o.visiblePartsFlg, false, false);

                    int index = TCObject.ObjListPanel.Children.Count - 1;
                    foreach (Data data in o.tagData)
                    {
                        TCObject.AddTag(index, new UC_Tag(DeepCopy.CloneDeep(data)), false);
                    }
                    UC_ObjectListNode node = (UC_ObjectListNode)TCObject.ObjListPanel.Children[index];
                    TCObject.ChangeIsSelected(node, true);
                    AC += node.RemoveConect;
                    RE += node.Repair;
                }
            }
            else if (copyTagList != null && targets.Count > 0)
            {
                UndoAdmin.StartUndo(UndoNodeType.Normal);
                TCObject.AllClearSelectObject(false, false);
                foreach (UC_ObjectListNode node in targets)
                {
                    foreach (Data data in copyTagList)
                    {
                        UC_Tag tag = TCObject.AddTag(node, new UC_Tag(DeepCopy.CloneDeep(data)), -1, false);
                        TCObject.ChangeIsSelected(node, tag, true);
                        AC += tag.RemoveConect;
                        RE += tag.Repair;
                    }
                    TCObject.ChangeIsSelected(node, true);
                }
            }
            else
            {
                return;
            }

            UndoAdmin.AddActionData(AC, RE);
            UndoAdmin.EndUndo();
            PropertyWindowAdmin.ChangePropertyWindow();
        }
    }
}
