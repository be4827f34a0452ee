/*
 * Collects which kinds of camera change have happened and turns them into a single localized
 * label. Callers mark each change with ApplyType, which only sets the matching public flag.
 * GetTitle then reads the flags in a fixed order and joins the matching resource strings into one
 * label. It also clears every flag through Reset, so each label covers only the changes marked
 * since the previous GetTitle call. The flags are public fields, so they can also be set directly
 * without ApplyType.
 */
using Interface;


namespace DesignDoll
{
    /// <summary>
    /// カメラヒストリーのタイトル文字
    /// </summary>
    public class CameraHistoryTitle
    {
        /// <summary>
        /// 回転
        /// </summary>
        public bool Rotation = false;
        /// <summary>
        /// ズーム
        /// </summary>
        public bool Zoom = false;
        /// <summary>
        /// 移動
        /// </summary>
        public bool Move = false;
        /// <summary>
        /// パースペクティブ
        /// </summary>
        public bool Perspective = false;
        /// <summary>
        /// ロール
        /// </summary>
        public bool Roll = false;
        /// <summary>
        /// その他
        /// </summary>
        public bool Etc = false;

        /// <summary>
        /// 文字列のタイトル
        /// </summary>
        public enum CameraHistoryType
        {
            /// <summary>
            /// Each member maps to the flag field of the same name in ApplyType; adding a member
            /// also needs a new flag, a switch case and a branch in GetTitle.
            /// </summary>
            Rotation,
            Zoom,
            Move,
            Perspective,
            Roll,
            Etc,
        }

        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            Rotation = false;
            Zoom = false;
            Move = false;
            Perspective = false;
            Roll = false;
            Etc = false;
        }

        /// <summary>
        /// リセットして文字列タイトルを返す
        /// </summary>
        public string GetTitle()
        {
            // Every matched word is followed by a space, so a non-empty result keeps a trailing
            // space. For example, with Rotation and Zoom set the result is the rotation string, a
            // space, the zoom string and a space.
            string title = "";
            if (Rotation)
            {
                title += Interface.Properties.Resources.string_cameraHistory_rot + " ";
            }
            if (Zoom)
            {
                title += Interface.Properties.Resources.string_cameraHistory_zoom + " ";
            }
            if (Move)
            {
                title += Interface.Properties.Resources.string_cameraHistory_move + " ";
            }
            if (Perspective)
            {
                title += Interface.Properties.Resources.string_cameraHistory_perspective + " ";
            }
            if (Roll)
            {
                title += Interface.Properties.Resources.string_cameraHistory_roll + " ";
            }
            if (Etc)
            {
                title += Interface.Properties.Resources.string_cameraHistory_etc + " ";
            }

            // When no flag is set, the bare "etc" string is used, without the trailing space.
            if (title == "")
            {
                title = Interface.Properties.Resources.string_cameraHistory_etc;
            }

            // Flags are cleared only after the text is built, so a second call with no ApplyType
            // in between returns the "etc" fallback.
            Reset();

            return title;
        }

        /// <summary>
        /// タイトルを適用
        /// </summary>
        public void ApplyType(CameraHistoryType type)
        {
            // Setting a flag that is already true changes nothing. A value outside the enum
            // matches no case and leaves every flag unchanged.
            switch (type)
            {
                case CameraHistoryType.Rotation:
                    Rotation = true;
                    break;
                case CameraHistoryType.Zoom:
                    Zoom = true;
                    break;
                case CameraHistoryType.Move:
                    Move = true;
                    break;
                case CameraHistoryType.Perspective:
                    Perspective = true;
                    break;
                case CameraHistoryType.Roll:
                    Roll = true;
                    break;
                case CameraHistoryType.Etc:
                    Etc = true;
                    break;
            }
        }
    }
}
