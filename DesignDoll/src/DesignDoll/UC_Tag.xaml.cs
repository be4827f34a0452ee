namespace DesignDoll
{
    using System;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// オブジェクトノードに並ぶタグ（AllDataのDataを一つ持つ）
    /// </summary>
    public partial class UC_Tag : UserControl
    {
        /// <summary>
        /// AllDataのキー
        /// </summary>
        public int DataKey { get; private set; }

        /// <summary>
        /// 実効の種類（有効ならDataの種類、無効ならNONE。PropertyWindowAdmin.Updateが毎フレーム更新）
        /// </summary>
        public PropertyWindowType type { get; set; }

        /// <summary>
        /// ドラッグするタグの並べ替えキー
        /// </summary>
        public PropertyWindowType TagType
        {
            get { return AllData.GetData(DataKey).BaseDataType; }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                SelectEffect.Background = value ? Brushes.DarkOrange : Brushes.DimGray;
            }
        }

        //RemoveConectで外れた時のパネルと位置（Repair用）
        private Panel connectPanel;
        private int connectIndex;

        //新しいDataを作って登録する
        public UC_Tag(PropertyWindowType type)
            : this(NewData(type))
        {
        }

        //ファイルから読んだDataを登録する（古い版なら更新）
        public UC_Tag(Data data, int version)
            : this(data)
        {
            data.CheckOldVersion(version);
        }

        //Dataを登録する
        public UC_Tag(Data data)
        {
            InitializeComponent();
            DataKey = AllData.Add(data);
            type = ObjectListNodeMath.EffectiveType(data);
            TypeText.Text = data.BaseDataType.ToString();
        }

        private static Data NewData(PropertyWindowType type)
        {
            switch (type)
            {
                case PropertyWindowType.POSE: return new PoseTagData();
                case PropertyWindowType.POSITION: return new PositionTagData();
                case PropertyWindowType.SCALE: return new ScaleTagData();
                case PropertyWindowType.MORPHING: return new MorphingTagData();
                case PropertyWindowType.HAND: return new HandTagData();
                case PropertyWindowType.FOOT: return new FootTagData();
                case PropertyWindowType.IMPORT: return new ImportTagData();
                case PropertyWindowType.SKETCH: return new SketchTagData();
                case PropertyWindowType.BOX: return new BoxTagData();
                default: return new CameraTagData();
            }
        }

        //タグパネルから外す（Dataは残る）
        public void RemoveConect()
        {
            Panel panel = Parent as Panel;
            if (panel == null) return;
            connectPanel = panel;
            connectIndex = panel.Children.IndexOf(this);
            panel.Children.Remove(this);
        }

        //外したタグパネルに戻す
        public void Repair()
        {
            if (Parent != null || connectPanel == null) return;
            connectPanel.Children.Insert(Math.Min(connectIndex, connectPanel.Children.Count), this);
        }
    }
}
