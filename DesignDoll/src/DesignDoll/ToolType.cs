namespace DesignDoll
{
    /// <summary>
    /// ツールの別名
    /// </summary>
    public static class ToolType
    {
        /// <summary>ポーズ編集</summary>
        public const TOOLTYPE PoseEdit = TOOLTYPE.POSE;
    }
}
