namespace DesignDoll
{
    /// <summary>
    /// 3Dビュー（作業用カメラ）のプロパティ
    /// </summary>
    public class PropertyWindow_WorkingCamera : TagPropertyWindow
    {
        public PropertyWindow_WorkingCamera() : base(PropertyWindowType.CAMERA)
        {
        }

        public string FOV
        {
            get { return Camera.WorkingTagCamera._fov.ToString(); }
            set { this.SetWorkingTagCameraProperty(MakeUndoType.NoUndo, UndoNodeType.Normal, "FOV", "_fov", float.Parse(value), CameraHistoryTitle.CameraHistoryType.Perspective); }
        }
    }
}
