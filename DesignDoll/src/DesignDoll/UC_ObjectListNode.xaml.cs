namespace DesignDoll
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    using PipelineLibrary;

    using Interface;

    using Matrix = Microsoft.Xna.Framework.Matrix;
    using Point = System.Windows.Point;

    /// <summary>
    /// オブジェクトリストの一行（モデルかボックス）と、そのオブジェクトの毎フレームの状態
    /// </summary>
    public partial class UC_ObjectListNode : UserControl
    {
        public const int VISIBLE_PARTS_COUNT = 15;//ModelParts.DrawPartsの数（Noneを除く）

        //-----------------------------------表示と選択

        public PropertyWindowType type { get; private set; }

        private string _ObjectName;
        public string ObjectName
        {
            get { return _ObjectName; }
            set
            {
                _ObjectName = value;
                NameText.Text = value;
            }
        }

        public string EyeBackColor { get; set; }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                RowGrid.Background = value ? Brushes.SteelBlue : RowBrush;
            }
        }
        private static readonly Brush RowBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x30, 0x30, 0x30));

        private bool _ObjectDrawFlg;
        public bool ObjectDrawFlg
        {
            get { return _ObjectDrawFlg; }
            set
            {
                _ObjectDrawFlg = value;
                ShowEye();
            }
        }

        private bool _AlphaDrawFlg;
        public bool AlphaDrawFlg
        {
            get { return _AlphaDrawFlg; }
            set
            {
                _AlphaDrawFlg = value;
                ShowEye();
            }
        }

        //パーツ毎の表示（ModelParts.DrawParts順）
        public bool[] VisiblePartsFlg;
        public bool TempVisiblePartsAllTrueFlg { get; private set; }
        public ushort[] DrawIndices { get; private set; }//描画するbaseModelのインデックス（隠す三角形は縮退）

        //実効の種類ごとのタグ数（PropertyWindowTypeで引く）
        public int[] TagCount;

        //-----------------------------------配置

        private Matrix _worldMatrix;
        public Matrix worldMatrix
        {
            get { return _worldMatrix; }
            set
            {
                if (_worldMatrix == value) return;
                _worldMatrix = value;
                InvertWorldMatrix = Matrix.Invert(value);
                Matrix rotMat = value;
                rotMat.Translation = Vector3.Zero;
                worldRot = Quaternion.CreateFromRotationMatrix(rotMat);
                makeMeshBoundingFlg = false;
            }
        }
        public Matrix InvertWorldMatrix { get; private set; }
        public Quaternion worldRot { get; private set; }

        public float PositionToolManipulatorScale
        {
            get { return Interface.Properties.Settings.Default.PositionManipuratorRange / 100f; }
        }

        //-----------------------------------モデル：スケールとポーズ

        public Vector3[] scaleData;
        public Vector3[] scaleStartOffsetData;
        public Vector3[] scaleEndOffsetData;

        public QuatTransform[] AfterReverseTransform { get; private set; }
        public QuatTransform[] AfterScaleOffsetReverseTransform { get; private set; }
        public Matrix[] boneMat { get; private set; }

        public ModelPosition modelPosition;
        public ModelSize modelSize;
        public List<BoundingObb> afterBoundingObbList;

        public BoundingBox meshBounding;
        public bool makeMeshBoundingFlg;

        //背骨の長さの添え木（ポーズコントロール0と1の最短距離）
        public float MinSpineLen { get; private set; }

        private QuatTransform[] scaledBindPose;//スケールを反映したポーズなしの骨
        private Vector3[] beforeScaleData, beforeStartOffsetData, beforeEndOffsetData;
        private bool remakeSizeFlg = true;

        //-----------------------------------モデル：変形した頂点

        private VertexC4D_baseModel[] vertexData;
        public VertexC4D_baseModel[] tempVertexData;
        public float[][] beforeMorphingData;
        public int beforeIndex1 = -1;
        public int beforeIndex2 = -1;

        public VertexC4D_uvModel[] UVvertexData { get; private set; }
        public bool RemakeUVFlg;
        private static VertexC4D_uvModel[] uvModelVertex;//uvModelの元の頂点

        //-----------------------------------モデル：手と足

        public bool HideDefaultHandFlg, HideDefaultFootFlg;
        public float[] beforeHandData, beforeFootData;
        public float beforeAnkleScale;
        public QuatTransform[] leftHandRT, rightHandRT, leftFootRT, rightFootRT;
        public Matrix[] leftHandMat, rightHandMat, leftFootMat, rightFootMat;
        public Matrix leftHandWorld, rightHandWorld, leftFootWorld, rightFootWorld;

        //-----------------------------------ボックス

        public VertexPositionColor[] BoxVerticesData;
        public short[] BoxIndicesData;
        public List<VertexPositionColor> BoxVerticesDataEx;
        public List<short> BoxIndicesDataEx;
        public List<VertexPositionColor> BoxLineList = new List<VertexPositionColor>();
        public VertexBuffer BoxVertexBuffer, BoxVertexBufferEx, BoxLineVertexBuffer;
        public IndexBuffer BoxIndexBuffer, BoxIndexBufferEx;
        public int BoxbeforeCount;
        public bool BoxRemakeFlg;

        //-----------------------------------

        //RemoveConectで外れた時の位置（Repair用）
        private int connectIndex = -1;

        public UC_ObjectListNode(string name, string eyeBackColor, bool drawFlg, bool alphaDrawFlg, bool[] visiblePartsFlg, PropertyWindowType type)
        {
            InitializeComponent();
            //名前の列は見出しの分割位置に合わせる
            NameColumn.SetBinding(ColumnDefinition.WidthProperty, new Binding("Width") { Source = MainWindow.window.ObjectListSplitGrid_LeftLength });

            this.type = type;
            ObjectName = name;
            EyeBackColor = eyeBackColor;
            ObjectDrawFlg = drawFlg;
            AlphaDrawFlg = alphaDrawFlg;
            VisiblePartsFlg = new bool[VISIBLE_PARTS_COUNT];
            for (int i = 0; i < VISIBLE_PARTS_COUNT; i++)
            {
                VisiblePartsFlg[i] = visiblePartsFlg == null || i >= visiblePartsFlg.Length || visiblePartsFlg[i];
            }
            TempVisiblePartsAllTrueFlg = VisiblePartsFlg.All(flg => flg);
            TagCount = new int[Enum.GetValues(typeof(PropertyWindowType)).Length];
            worldMatrix = Matrix.Identity;
            modelPosition = new ModelPosition();
            modelSize = new ModelSize();

            if (type == PropertyWindowType.MODEL)
            {
                int boneCount = Contents.baseBoneData.BoneCount;
                scaleData = Enumerable.Repeat(Vector3.One, boneCount).ToArray();
                scaleStartOffsetData = new Vector3[boneCount];
                scaleEndOffsetData = new Vector3[boneCount];
                afterBoundingObbList = new List<BoundingObb>();
                for (int i = 0; i < boneCount; i++)
                {
                    afterBoundingObbList.Add(new BoundingObb(Vector3.Zero));
                }

                vertexData = (VertexC4D_baseModel[])ModelParts.vertexList["base"].Clone();
                beforeMorphingData = ModelParts.targetModel.Select(part => new float[part.Length]).ToArray();
                RemakeUVFlg = true;

                beforeHandData = new float[HandTagData.HAND_BEND_COUNT];
                beforeFootData = new float[FootTagData.FOOT_BEND_COUNT];
                RemakeDrawIndices();
            }

            KeyConfig.SetRightClickMenuCommand(this);
        }

        //-----------------------------------毎フレームの更新

        //タグ数の集計（PropertyWindowAdmin.Updateの最初に呼ばれる）
        public void Update()
        {
            ObjectListNodeMath.CountTags(TagCount, TagPanel.Children.Cast<UC_Tag>().Select(tag => AllData.GetData(tag.DataKey)));
        }

        //ポーズタグ・スケールから骨の変換とスキニング行列を作る
        public void PoseUpdate()
        {
            if (type != PropertyWindowType.MODEL) return;

            BoneData bone = Contents.baseBoneData;
            bool scaleChanged = scaleData != beforeScaleData || scaleStartOffsetData != beforeStartOffsetData || scaleEndOffsetData != beforeEndOffsetData;
            if (scaleChanged)
            {
                beforeScaleData = scaleData;
                beforeStartOffsetData = scaleStartOffsetData;
                beforeEndOffsetData = scaleEndOffsetData;
                scaledBindPose = ObjectListNodeMath.ScaledBindPose(bone, scaleData, scaleStartOffsetData, scaleEndOffsetData);
                MinSpineLen = (scaledBindPose[4].Translation - scaledBindPose[0].Translation).Length();
                for (int i = 1; i < bone.BoneCount; i++)
                {
                    //Scaleツールが骨を描く太さ0.25、長さは親のスケール
                    afterBoundingObbList[i].SetAABB(new Vector3(0.25f, 0.25f, bone.BindPose[i].Translation.Length() * scaleData[bone.SkeletonHierarchy[i]].Z * 0.5f));
                }
            }

            var poses = new List<IList<QuatTransform>>();
            foreach (UC_Tag tag in TagPanel.Children)
            {
                PoseTagData pose = AllData.GetData(tag.DataKey) as PoseTagData;
                if (pose != null && pose._enable)
                {
                    poses.Add(pose.reverseTransform);
                }
            }
            AfterReverseTransform = poses.Count == 0 ? (QuatTransform[])scaledBindPose.Clone() : ObjectListNodeMath.BlendPoses(poses, bone);

            if (AfterScaleOffsetReverseTransform == null)
            {
                AfterScaleOffsetReverseTransform = new QuatTransform[bone.BoneCount];
                boneMat = new Matrix[bone.BoneCount];
            }
            PropertyWindowAdmin.SetScaleOffset(this, AfterReverseTransform, AfterScaleOffsetReverseTransform);
            ObjectListNodeMath.SkinMatrices(Contents.InverseBindPoseMatrix, scaleData, AfterScaleOffsetReverseTransform, boneMat);
            modelPosition.Update(this);
            makeMeshBoundingFlg = false;

            if (scaleChanged || remakeSizeFlg)
            {
                remakeSizeFlg = false;
                modelSize.Recalculation(this);
            }
        }

        //タグの入れ替えを知らせる
        public void ChangeTagEvent()
        {
            PropertyWindowAdmin.ChangeTagEvent(this);
        }

        //-----------------------------------モデル：頂点

        public VertexC4D_baseModel[] GetVertexData_read()
        {
            return vertexData;
        }

        //書き換える時（UV頂点・バウンディング・身長を作り直す）
        public VertexC4D_baseModel[] GetVertexData_write()
        {
            RemakeUVFlg = true;
            makeMeshBoundingFlg = false;
            remakeSizeFlg = true;
            return vertexData;
        }

        //uvModelの頂点にこのモデルの変形後の頂点を写す
        public void RemakeUVvertexData()
        {
            if (uvModelVertex == null)
            {
                ModelMeshPart part = Contents.uvModel.Meshes[0].MeshParts[0];
                uvModelVertex = new VertexC4D_uvModel[part.NumVertices];
                part.VertexBuffer.GetData(uvModelVertex);
            }
            if (UVvertexData == null)
            {
                UVvertexData = (VertexC4D_uvModel[])uvModelVertex.Clone();
            }
            for (int i = 0; i < UVvertexData.Length; i++)
            {
                VertexC4D_baseModel v = vertexData[ModelParts.data.ChangeUVTable[i]];
                UVvertexData[i].Position = v.Position;
                UVvertexData[i].Normal = v.Normal;
                UVvertexData[i].BlendIndices_0 = v.BlendIndices_0;
                UVvertexData[i].BlendIndices_1 = v.BlendIndices_1;
                UVvertexData[i].BlendIndices_2 = v.BlendIndices_2;
                UVvertexData[i].BlendIndices_3 = v.BlendIndices_3;
                UVvertexData[i].BlendWeight = v.BlendWeight;
            }
        }

        //ワールドでのメッシュのボックス
        public void makeMeshBoundingObb()
        {
            meshBounding = ObjectListNodeMath.SkinnedBounds(vertexData, boneMat, worldMatrix);
        }

        public float GetMinY()
        {
            makeMeshBoundingObb();
            return meshBounding.Min.Y;
        }

        //-----------------------------------パーツの表示

        public void ChangeVisiblePartsFlg(object index, object value)
        {
            VisiblePartsFlg[(int)index] = (bool)value;
        }

        public void VisiblePartsFlgApply()
        {
            TempVisiblePartsAllTrueFlg = VisiblePartsFlg.All(flg => flg);
            RemakeDrawIndices();
            EffectAdmin.OneDrawFlg = true;
        }

        //パーツの表示・手と足を隠すフラグが変わった時（Collision.HitTestHelperと同じ三角形を隠す）
        public void RemakeDrawIndices()
        {
            DrawIndices = ObjectListNodeMath.VisibleIndices(Collision.baseModelIndices, HideDefaultHandFlg, HideDefaultFootFlg, VisiblePartsFlg,
                ModelParts.HandFlgList, ModelParts.FootFlgList, ModelParts.DrawPartsList);
        }

        //-----------------------------------ボックス

        public void OnBoxRemakeFlg()
        {
            BoxRemakeFlg = true;
        }

        //-----------------------------------リストから外す・戻す

        public void RemoveConect()
        {
            if (Parent == null) return;
            connectIndex = TCObject.ObjListPanel.Children.IndexOf(this);
            TCObject.ObjListPanel.Children.Remove(this);
        }

        public void Repair()
        {
            if (Parent != null || connectIndex == -1) return;
            TCObject.ObjListPanel.Children.Insert(Math.Min(connectIndex, TCObject.ObjListPanel.Children.Count), this);
        }

        //-----------------------------------表示状態（目のボタン）

        private void ShowEye()
        {
            EyeText.Text = !ObjectDrawFlg ? "-" : AlphaDrawFlg ? "◐" : "●";
        }

        //アンドゥを記録して表示状態を変える
        private void ChangeVisible(bool drawFlg, bool alphaFlg)
        {
            if (ObjectDrawFlg != drawFlg)
            {
                UndoAdmin.SetBeforeAfterData(this, "ObjectDrawFlg", ObjectDrawFlg, drawFlg);
                ObjectDrawFlg = drawFlg;
            }
            if (AlphaDrawFlg != alphaFlg)
            {
                UndoAdmin.SetBeforeAfterData(this, "AlphaDrawFlg", AlphaDrawFlg, alphaFlg);
                AlphaDrawFlg = alphaFlg;
            }
        }

        //目のボタンのドラッグを始めたオブジェクト
        private static UC_ObjectListNode eyeDragNode;

        private void EyeButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            eyeDragNode = this;
            ChangeVisible(!ObjectDrawFlg, AlphaDrawFlg);
            EyeButton.CaptureMouse();
            e.Handled = true;
        }

        private void EyeButton_MouseMove(object sender, MouseEventArgs e)
        {
            if (EyeButton.IsMouseCaptured) CheckEyeButtonDrag();
        }

        private void EyeButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            EyeButton.ReleaseMouseCapture();
            e.Handled = true;
        }

        private void EyeButton_LostMouseCapture(object sender, MouseEventArgs e)
        {
            if (eyeDragNode != this) return;
            eyeDragNode = null;
            UndoAdmin.EndUndo();
        }

        //目のボタンのドラッグ中：カーソルの下の行に最初の行の表示状態を写す
        public static void CheckEyeButtonDrag()
        {
            if (eyeDragNode == null) return;
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                Point p = Mouse.GetPosition(node);
                if (0 <= p.Y && p.Y < node.ActualHeight)
                {
                    node.ChangeVisible(eyeDragNode.ObjectDrawFlg, eyeDragNode.AlphaDrawFlg);
                }
            }
        }

        //-----------------------------------右クリックメニュー

        private void VisibleParts_Click(object sender, RoutedEventArgs e)
        {
            VisiblePartsWindow.Show(MainWindow.window, this);
        }

        private void MixScaleAndMorphing_Click(object sender, RoutedEventArgs e)
        {
            MixScaleAndMorphing.Apply(this);
        }

        //-----------------------------------選択中のタグ・オブジェクトへのコマンド

        //ロックの切り替え（ロックされたタグにも効く）
        public static void ChangeLock()
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (Data data in SelectedTagData())
            {
                AllData.SetData(data, "_protect", !data._protect, false);
            }
            UndoAdmin.EndUndo();
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        //有効・無効の切り替え
        public static void ChangeProtectOrEnable()
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (Data data in SelectedTagData())
            {
                AllData.SetData(data, "_enable", !data._enable, data._protect);
            }
            PropertyWindowAdmin.ChangePropertyWindow();
            UndoAdmin.EndUndo();
        }

        //選択タグだけを有効にし、同じオブジェクトの同じ種類のタグを無効にする
        public static void Solo()
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (!tag.IsSelected) continue;
                    PropertyWindowType soloType = AllData.GetData(tag.DataKey).BaseDataType;
                    foreach (UC_Tag other in node.TagPanel.Children)
                    {
                        Data data = AllData.GetData(other.DataKey);
                        if (data.BaseDataType == soloType && data._enable != (other == tag))
                        {
                            AllData.SetData(data, "_enable", other == tag, data._protect);
                        }
                    }
                }
            }
            PropertyWindowAdmin.ChangePropertyWindow();
            UndoAdmin.EndUndo();
        }

        //選択オブジェクトの表示 0:表示 1:半透明 2:非表示
        public static void ChangeObjectVisible(int mode)
        {
            UndoAdmin.StartUndo(UndoNodeType.Normal);
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                if (node.IsSelected)
                {
                    node.ChangeVisible(mode != 2, mode == 2 ? node.AlphaDrawFlg : mode == 1);
                }
            }
            UndoAdmin.EndUndo();
            PropertyWindowAdmin.SelectPropertyWindowAllChanged();
        }

        private static List<Data> SelectedTagData()
        {
            var list = new List<Data>();
            foreach (UC_ObjectListNode node in TCObject.ObjListPanel.Children)
            {
                foreach (UC_Tag tag in node.TagPanel.Children)
                {
                    if (tag.IsSelected) list.Add(AllData.GetData(tag.DataKey));
                }
            }
            return list;
        }
    }
}
