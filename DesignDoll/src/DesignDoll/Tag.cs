namespace DesignDoll
{
    /// <summary>
    /// タグから見たカメラの状態
    /// </summary>
    public static class Tag
    {
        /// <summary>
        /// 作業カメラの投影の種類（CameraTagData._perspectiveTypeと比べる）
        /// </summary>
        public static class TagSeeAtPerspectiveType
        {
            public const CameraTagData.PerspectiveType Perspective = CameraTagData.PerspectiveType.Normal;//透視投影
        }
    }
}
