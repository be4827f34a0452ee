namespace DesignDoll
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;

    /// <summary>
    /// オブジェクトリストの並び（オブジェクトの順と各オブジェクトのタグの順）を記録し、アンドゥ・リドゥで戻す
    /// </summary>
    public class SortActionClass
    {
        private List<KeyValuePair<UC_ObjectListNode, UC_Tag[]>> beforeList;
        private List<KeyValuePair<UC_ObjectListNode, UC_Tag[]>> afterList;

        //操作前の並びを記録
        public void SetBeforeList()
        {
            beforeList = MakeList();
        }

        //操作後の並びを記録
        public void setAfterList()
        {
            afterList = MakeList();
        }

        //操作前の並びに戻す
        public void SortBefore()
        {
            Sort(beforeList);
        }

        //操作後の並びに戻す
        public void SortAfter()
        {
            Sort(afterList);
        }

        private static List<KeyValuePair<UC_ObjectListNode, UC_Tag[]>> MakeList()
        {
            var list = new List<KeyValuePair<UC_ObjectListNode, UC_Tag[]>>();
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                list.Add(new KeyValuePair<UC_ObjectListNode, UC_Tag[]>(node, node.TagPanel.Children.Cast<UC_Tag>().ToArray()));
            }
            return list;
        }

        //記録したオブジェクトとタグだけを記録した順に並べ直す
        private static void Sort(List<KeyValuePair<UC_ObjectListNode, UC_Tag[]>> list)
        {
            TCObject.ObjListPanel.Children.Clear();
            foreach (var pair in list)
            {
                pair.Key.TagPanel.Children.Clear();
            }
            foreach (var pair in list)
            {
                foreach (UC_Tag tag in pair.Value)
                {
                    Panel panel = tag.Parent as Panel;//他のオブジェクトに移っているタグ
                    if (panel != null) panel.Children.Remove(tag);
                    pair.Key.TagPanel.Children.Add(tag);
                }
                TCObject.ObjListPanel.Children.Add(pair.Key);
            }
        }
    }
}
