namespace DesignDoll
{
    /// <summary>
    /// UC_ObjectListNode.TagCountの添字（タグの種類ごとのリスト）
    /// </summary>
    public enum TCType
    {
        ChangeHandList = (int)PropertyWindowType.HAND,//標準の手を置き換える手タグ
        MakeImportObjList = (int)PropertyWindowType.IMPORT,//読込タグ
        ChangeFootList = (int)PropertyWindowType.FOOT,//標準の足を置き換える足タグ
    }
}
