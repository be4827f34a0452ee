/*
 * Keeps one remembered folder per dialog kind in the application settings and falls back to the
 * Desktop when no usable folder exists. setPath accepts a file or folder path, reduces it with
 * checkFolderName to a folder that exists, stores it in the property for that kind and saves the
 * settings at once. getPath reads the same property back through a matching switch and checks
 * again that the folder still exists before returning it.
 */
using System.IO;

namespace Interface
{
    public class DirectoryPathStorage
    {
        /// <summary>
        /// Each value maps to one settings property in both getPath and setPath, so a new value
        /// needs a case in both switches.
        /// </summary>
        public enum type { twd, model_export, model_import, background_import, renderImage_import, renderImage_export };

        /// <summary>
        ///指定した種類のパスを取得する
        ///もし存在しなければデスクトップを返す
        /// </summary>
        /// <param name="t">種類</param>
        /// <returns>フォルダやファイルを含むパス</returns>
        public static string getPath(type t)
        {
            string s = "";
            switch (t)
            {
                case type.twd:
                    s = Properties.Settings.Default.PathStorage_twd;
                    break;
                case type.model_export:
                    s = Properties.Settings.Default.PathStorage_model_export;
                    break;
                case type.model_import:
                    s = Properties.Settings.Default.PathStorage_model_import;
                    break;
                case type.background_import:
                    s = Properties.Settings.Default.PathStorage_background_import;
                    break;
                case type.renderImage_import:
                    s = Properties.Settings.Default.PathStorage_renderImage_import;
                    break;
                case type.renderImage_export:
                    s = Properties.Settings.Default.PathStorage_renderImage_export;
                    break;
            }

            // Any failure while checking the stored path is swallowed and leads to the Desktop
            // fallback below.
            try
            {
                if (Directory.Exists(s))
                {
                    return s;
                }
            }
            catch
            {

            }

            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
        }

        /// <summary>
        /// 指定した種類のパスを指定したもので更新する
        /// </summary>
        /// <param name="t">種類</param>
        /// <param name="set">代入したいstringのパス</param>
        public static void setPath(type t, string set)
        {
            //フォルダが実在しなければ出来るだけ探す
            set = checkFolderName(set);

            // checkFolderName already substitutes the Desktop for a bad path, so this check
            // rejects only a result that still is not an existing folder.
            if (!Directory.Exists(set))
            {
                return;
            }

            switch (t)
            {
                case type.twd:
                    Properties.Settings.Default.PathStorage_twd = set;
                    break;

                case type.model_export:
                    Properties.Settings.Default.PathStorage_model_export = set;
                    break;

                case type.model_import:
                    Properties.Settings.Default.PathStorage_model_import = set;
                    break;

                case type.background_import:
                    Properties.Settings.Default.PathStorage_background_import = set;
                    break;

                case type.renderImage_import:
                    Properties.Settings.Default.PathStorage_renderImage_import = set;
                    break;

                case type.renderImage_export:
                    Properties.Settings.Default.PathStorage_renderImage_export = set;
                    break;
            }

            // Settings are written to disk immediately after each change.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        ///フォルダチェックする
        /// </summary>
        /// <param name="s">文字列</param>
        /// <returns>ディレクトリ名として実在する部分・存在しなければデスクトップ</returns>
        public static string checkFolderName(string s)
        {
            //フォルダが実在しなければ出来るだけ探す
            if (!Directory.Exists(s))
            {
                // Goes up only one level: "C:\a\b\pic.png" becomes "C:\a\b". If that folder is
                // also missing, there is no further climb and the Desktop is returned.
                s = Path.GetDirectoryName(s);
            }
            if (Directory.Exists(s))
            {
                return s;
            }
            else
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            }
        }
    }
}
