/*
 * Static state shared across MainWindow: the game/UI thread lock, device parameters, the
 * dispatcher timer and a table of periodic functions, plus the enums used by drawing and file
 * handling. MyDeserializationBinder maps type names found in serialized data to loadable types. It
 * tries three lookups in turn and returns the first match. The first uses the recorded assembly,
 * the second the executing assembly, and the third a type name whose assembly and version parts
 * are rewritten.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Media3D;
using DesignDoll;
using Interface.Properties;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;

namespace Interface
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {

		/// <summary>
		/// ゲームスレッドとUIスレッドのロック用
		/// </summary>
		private static ReaderWriterLock rwLock = new ReaderWriterLock();

		/// <summary>
		/// 画面IO
		/// </summary>
		public static PresentationParameters SetDeviceParameters = null;

		/// <summary>
		/// 画面
		/// </summary>
		private static GraphicsDevice device = null;

		public static float ViewMaxfar = 1500f;

        /// <summary>
        /// Application.DoEventsの代替タイマちゃん
        /// </summary>
        public static System.Windows.Threading.DispatcherTimer timer = null;



		//一定時間ごとに実行する処理テーブル
		//0    PerFrameProcess
		//1	   エフェクト実体ファイル一覧の更新
		//2    エフェクトボタンのブリンク
		//3    ウィンドウタイトルの変更
		//4    自動保存処理
		//5    入力デバイスの更新処理
		//6    カメラ追従オブジェクトの位置更新　非表示(描画対象外)の判定
		//10   モデルロード
		//11   エディットテキスト
		//12   パーツの表示非表示の切り替え
		//13   クラッシュ処理
		//14   UNDO
		/// <summary>
		/// Action配列
		/// </summary>
		public static Func<bool>[] MainFunc = new Func<bool>[20];



		/// <summary>
		/// Device初期化完了を判定するフラグ
		/// TrueならDeviceの初期化に成功している
		/// FalseならUIスレッドが強応答無しフリーズに陥っている
		/// </summary>
		public static bool ResetDeviceSuccessFlg = true;

		public enum DrawModeType
        {
			Normal,
			MainViewScreenShot,
			CustomCameraScreenShot,
			TwdThumbnail,
			HandIcon,
			FootIcon,
			LayerWindow,
			None//1回描画して描画停止する用
		};


        /// <summary>
        /// シリアライズ
        /// </summary>
        public class MyDeserializationBinder : SerializationBinder
        {
            /// <summary>
            /// Returns null when none of the three lookups finds a type.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type typeToDeserialize = null;

                //変更前のアセンブリから型を検索する
                typeToDeserialize = Type.GetType(String.Format("{0}, {1}", typeName, assemblyName));
                // Succeeds only when the recorded assembly name can still be resolved as written.
                if (typeToDeserialize != null)
                {
                    //見つかったときは、その型を返す
                    return typeToDeserialize;
                }

                //変更後のアセンブリから型を検索する

                System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                // Formatting asm inserts its full display name (name, version, culture, key
                // token), so the type is looked up in the running assembly instead.
                typeToDeserialize = Type.GetType(string.Format("{0}, {1}", typeName, asm));
                if (typeToDeserialize != null)
                {
                    //見つかったときは、その型を返す
                    return typeToDeserialize;
                }

                //変更後アセンブリからも見つからないときは、
                //バージョンなどの情報を削除した型名を取得する
                string[] temp = typeName.Split(',');
                temp[1] = asm.GetName().Name;
                temp[2] = "Version=" + asm.GetName().Version.ToString();

                // Only the inner parts change, and the rebuilt name is still resolved against the
                // originally recorded outer assembly.
                string newTypeName = string.Join(",", temp);
                //アセンブリ名を明記しないといけないみたい
                typeToDeserialize = Type.GetType(string.Format("{0}, {1}", newTypeName, assemblyName));


                // Null here means none of the three lookups matched.
                return typeToDeserialize;
            }
        }


		/// <summary>
		/// ファイルポインタ
		/// </summary>
		public enum GetAppDataFilePathType
        {
			effect,
			layout,
			keyconfig,
			start,
			handLibrary,
			footLibrary,
            bugReport
		};
		/// <summary>
		/// ファイル書き込みに利用する列挙型
		/// </summary>
		public enum WriteStreamInfo
        {
			Success,
			Error,
            UnauthorizedAccessException
		};
    }
}
