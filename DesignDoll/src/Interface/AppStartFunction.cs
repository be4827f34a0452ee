/*
 * Two start-up steps, each run at most once because a static flag is set on its first call.
 * AfterPropertyUpdate recalculates the model size of every listed object and reports any null slot
 * in MainWindow.MainFunc. AfterCameraSetting applies the camera lens settings, then resets the
 * camera history.
 */
using DesignDoll;
using System.Windows;

namespace Interface
{
    class AppStartFunction
    {
        static bool AfterPropertyUpdateFlg = false;
        static bool AfterCameraSettingFlg = false;

        public static void AfterPropertyUpdate()
        {
            if(AfterPropertyUpdateFlg) { return; }
            AfterPropertyUpdateFlg = true;

            // モデルサイズのすべてを再計算する
            foreach (UC_ObjectListNode obj in TCObject.ObjListPanel.Children)
            {
                obj.modelSize.Recalculation(obj);
            }
        
            // 関数割り当てチェック
            for (int i = 0; i < MainWindow.MainFunc.Length; i++)
            {
                // Each null entry shows its own message box naming the slot index.
                if (MainWindow.MainFunc[i] == null)
                {
                    MyMessageBox.Show(MainWindow.window, string.Format("Check Message : Function{0}", i), false);
                }
            }
        }

        public static void AfterCameraSetting()
        {
            if (AfterCameraSettingFlg) { return; }
            AfterCameraSettingFlg = true;

            // カメラのレンズ設定を適切にする
            Camera.AppStartCameraLenApply();

            // カメラ履歴初期化
            CameraHistory.Reset();
        }
    }
}
