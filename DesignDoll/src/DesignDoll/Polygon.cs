namespace DesignDoll
{
    /// <summary>
    /// 登録した多角形を面で描画するクラス(Lineの面版)
    /// このプログラムには多角形を登録する処理がないので、描画するものはない
    /// </summary>
    public static class Polygon
    {
        public static void Draw()
        {
        }
    }
}
