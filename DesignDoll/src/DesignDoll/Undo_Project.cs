namespace DesignDoll
{
    /// <summary>
    /// 元に戻す
    /// </summary>
    public enum MakeUndoType { NoUndo, Once }

    /// <summary>
    /// ツールの種類
    /// </summary>
    public enum TOOLTYPE
    {
        /// <summary>
        /// Members get implicit values from their position, so inserting one before the end shifts
        /// every later value.
        /// </summary>
        POSE,//ポーズ
        MORPHING_FACE,//顔ブレンド
        MORPHING_CHEST,//胸ブレンド
        MORPHING_STOMACH,//腹ブレンド
        MORPHING_ARM,//腕ブレンド
        MORPHING_LEG,//脚ブレンド
        SCALE,//スケール
        POSITION,//位置
        BOXTOOL_PEN,//ペン
        BOXTOOL_MOVE,//シフト
        BOXTOOL_DEL,//ディリート
        SCREENSHOT_MAINVIEW,//ビュースクリーンショット
        SCREENSHOT_CUSTOMCAMERAVIEW,//カスタムカメラスクリーンショット
        HAND,//手
        FOOT,//足
        PERSCENTER_CLICKONCE,
        IMPORT,//インポート
        SKETCHTOOL_PEN,//スケッチツールペン
        SKETCHTOOL_DEL,//スケッチツールディリート
        Non
    }

    /// <summary>
    /// プロパティウィンドウの状態
    /// </summary>
    public enum PropertyWindowType
    {
        /// <summary> スケール</summary>
        SCALE,
        /// <summary> 表情</summary>
        MORPHING,
        /// <summary> ポーズ</summary>
        POSE,
        /// <summary> 位置</summary>
        POSITION,
        /// <summary> エフェクト</summary>
        EFFECT,
        /// <summary> 影</summary>
        SHADOW,
        /// <summary> いたずら書き</summary>
        SKETCH,
        /// <summary> カメラ</summary>
        CAMERA,
        /// <summary> 手</summary>
        HAND,
        /// <summary> モデル</summary>
        MODEL,
        /// <summary> 非表示</summary>
        NONE,
        /// <summary> 透明オブジェクト</summary>
        BOXMODEL,
        /// <summary> ボックスのプロパティ</summary>
        BOX,
        /// <summary>
        /// IMPORT and FOOT come after BOX, so they don't change the values of the earlier members.
        /// </summary>
        IMPORT,
        FOOT
    }

    /// <summary>
    /// UNDO保管オブジェクト
    /// </summary>
    public enum UndoNodeType
    {
        /// <summary>
        /// 標準ノードタイプ
        /// </summary>
        Normal,
        /// <summary>
        /// Tool-specific node kinds follow Normal. Their order sets their implicit numeric values.
        /// </summary>
        PoseTool,
        ScaleTool,
        PositionTool,
        MorphingTool,
        HnadTool,
        FootTool,
        BoxTool,
        ///<summary>
        /// インポート　スロット間移動
        ///</summary>
        ImportTool,
        ///<summary>
        /// スケッチ　スロット間移動
        ///</summary>
        SketchTool,
        /// <summary>
        /// カスタムレイヤー カメラビュー間の移動
        /// </summary>
        CustomCameraOperation,
        /// <summary>
        /// Error stays last, so adding kinds before it shifts its value.
        /// </summary>
        Error,
    }

}
