using System.ComponentModel;
using System.Windows;

namespace DesignDoll
{
    /// <summary>
    /// プロパティウインドウの基底（パネルのDataContextになる）
    /// </summary>
    public abstract class BasePropertyWindow : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private Visibility _visibility = Visibility.Hidden;

        /// <summary>
        /// パネルの表示状態（PropertyWindowAdmin.SelectPropertyWindowが切り替える）
        /// </summary>
        public Visibility visibility
        {
            get { return _visibility; }
            set
            {
                _visibility = value;
                firePropertyChanged("visibility");
            }
        }

        public void firePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 全てのバインディングを更新する
        /// </summary>
        public void AllPropertyChanged()
        {
            firePropertyChanged(string.Empty);
        }

        /// <summary>
        /// モデル描画の直後（3D空間への描画）
        /// </summary>
        public virtual void BeforeDraw(XNAObject.MainGraphicDeviceDrawType drawType)
        {
        }

        /// <summary>
        /// 全ての描画の後（ツールの描画）
        /// </summary>
        public virtual void AfterDraw()
        {
        }

        public abstract void SetAllProperty<T>(MakeUndoType type, UndoNodeType undoType, string firePropertyChangedName, string propertyname, T value, int index1 = -1, int index2 = -1);

        public abstract void SetCameraProperty<T>(MakeUndoType type, UndoNodeType undoType, string firePropertyChangedName, string propertyname, T value, CameraHistoryTitle.CameraHistoryType cameraHistoryType);

        public abstract void SetWorkingTagCameraProperty<T>(MakeUndoType type, UndoNodeType undoType, string firePropertyChangedName, string propertyname, T value, CameraHistoryTitle.CameraHistoryType cameraHistoryType);

        public abstract bool GetAllProperty<T>(ref T obj, string propertyname);

        public abstract bool GetAllProperty<T>(ref T obj, string propertyname, int index1, int index2 = -1);
    }
}
