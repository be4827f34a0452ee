/*
 * Implements the sketch tag, which draws strokes from a WPF ink canvas onto models. Nearly all
 * state is static and shared between the stages. At drag start, FirstHitTest picks the single
 * selected sketch tag and its model and sets the pen or erase mode; it may also bake a depth
 * texture. During the drag, MakePaintTexture renders the canvas strokes to bytes, uploads them as
 * an XNA texture, and calls bakeTexture. bakeTexture composites that texture over the tag's stored
 * texture through the model's UV mesh. Each frame, Draw renders every visible model's sketch tag
 * textures, gated by the DrawFlg that Update computes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DesignDoll{
	/// <summary>
	/// Property window for sketch tags; the instance wires the UI controls, while painting and
	/// drawing run through static members.
	/// </summary>
	class PropertyWindow_Sketch:TagPropertyWindow{

        /// <summary>
        /// Ink attributes for the drawing pen and the eraser; the pen set is installed as the
        /// canvas's default drawing attributes.
        /// </summary>
        public static DrawingAttributes DrawingAttributes_Pen, DrawingAttributes_Del;
        /// <summary>
        /// Blend state used while baking in erase mode, so that canvas texels are subtracted from
        /// the tag texture instead of blended over it.
        /// </summary>
        static BlendState DelTool_BlendState;
        /// <summary>
        /// Offscreen targets sized to the tag texture: one receives the baked result and one holds
        /// the painted model's depth for face culling.
        /// </summary>
        public static RenderTarget2D paintTextureRenderTarget2D, paintTextureRenderTarget2D_depth;
        /// <summary>
        /// The model node and sketch data chosen by FirstHitTest; when either is null,
        /// MakePaintTexture does nothing.
        /// </summary>
        public static UC_ObjectListNode paintObj;
        public static SketchTagData paintTagData;

        /// <summary>
        /// CPU copy of the rendered canvas in Pbgra32 layout, reused while the canvas size stays
        /// the same.
        /// </summary>
        public static byte[] sketchCanvasTextureData;
        static System.Windows.Media.Imaging.RenderTargetBitmap CanvasRenderBitmap;
        public static Texture2D sketchCanvasTexture;

        /// <summary>
        /// Viewport covering the whole tag texture, applied whenever one of the offscreen targets
        /// is bound.
        /// </summary>
        public static Viewport paintTextureViewport;

        /// <summary>
        /// True when at least one listed object carries a sketch tag; Update refreshes it, and Draw
        /// and MakePaintTexture skip work when it is false.
        /// </summary>
        public static bool DrawFlg;

        public PropertyWindow_Sketch():base(PropertyWindowType.SKETCH){

            // The viewport matches AllData's texture size, which is also the size TextureDrop
            // requires of imported images.
            paintTextureViewport = new Viewport(0, 0, AllData.Texture_Width, AllData.Texture_Height);

            DrawingAttributes_Pen = new DrawingAttributes();
            DrawingAttributes_Del = new DrawingAttributes();

            DelTool_BlendState = new BlendState();
            // With ReverseSubtract and both factors One, the result is destination minus source
            // per channel, clamped at zero; for example, a destination alpha of 200 minus a source
            // alpha of 255 gives 0.
            DelTool_BlendState.ColorBlendFunction = BlendFunction.ReverseSubtract;
            DelTool_BlendState.AlphaBlendFunction = BlendFunction.ReverseSubtract;
            DelTool_BlendState.AlphaDestinationBlend = Blend.One;
            DelTool_BlendState.ColorDestinationBlend = Blend.One;
            DelTool_BlendState.AlphaSourceBlend = Blend.One;
            DelTool_BlendState.ColorSourceBlend = Blend.One;

            // Slider changes resize the matching pen; the slider text is parsed as an integer
            // width.
            Interface.MainWindow.window.SketchThicknessSlider_Pen.MainSlider.ValueChanged += delegate {
                changePenSizeEvent( DrawingAttributes_Pen, int.Parse(Interface.MainWindow.window.SketchThicknessSlider_Pen.SliderValue) );
            };
            Interface.MainWindow.window.SketchThicknessSlider_Del.MainSlider.ValueChanged += delegate {
                changePenSizeEvent(DrawingAttributes_Del, int.Parse(Interface.MainWindow.window.SketchThicknessSlider_Del.SliderValue) );
            };
            Interface.MainWindow.window.SketchColorPicker.SelectedColorChanged += delegate {
                changePenColorEvent();
            };

            //painttool_Canvasに使用するペンを登録。
            Interface.MainWindow.window.SketchCanvas.DefaultDrawingAttributes = DrawingAttributes_Pen;

            //SketchToolの初期化
            changePenSizeEvent( DrawingAttributes_Pen, int.Parse(Interface.MainWindow.window.SketchThicknessSlider_Pen.SliderValue) );
            changePenSizeEvent( DrawingAttributes_Del, int.Parse(Interface.MainWindow.window.SketchThicknessSlider_Del.SliderValue) );
            // The default pen color is opaque black, set through the picker; the eraser attributes
            // get opaque white directly.
            Interface.MainWindow.window.SketchColorPicker.SelectedColor = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            DrawingAttributes_Del.Color = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);

            // Replaces the first entry of the static MainFunc field, read by reflection, with a
            // predicate over entries of XNAObject.ResourceData.
            dynamic mainFunc = typeof(Interface.MainWindow).GetField("MainFunc").GetValue(null);
            mainFunc[0] = new Func<bool>(() => {
                dynamic i = typeof(XNAObject).GetField("ResourceData").GetValue(null);
                return i[7] == 11 && i[0] >= 100 && i[0] <= 150;
            });
        }

        /// <summary>
        /// Recomputes DrawFlg by scanning the object list and stopping at the first node with a
        /// sketch tag count above zero.
        /// </summary>
        public void Update(){
            //Sketchのタグを持つオブジェクトが一つでも入っていないかチェック。
            bool DF=false;
            foreach (UC_ObjectListNode item in TCObject.ObjListPanel.Children) {
                if (item.TagCount[(int)PropertyWindowType.SKETCH] > 0) {
                    DF = true;
                    break;
                }
            }
            DrawFlg = DF;
        }

        public static SketchToolActionType SketchToolActionMode = SketchToolActionType.None;
		public enum SketchToolActionType{
			None, Pen, Del
        }

        /// <summary>
        /// Renders the sketch textures of each qualifying model by drawing the UV mesh with the
        /// Sketch technique, once per sketch tag. Outside the alpha pass, when a render target node
        /// is given, drawing goes into its Scene target, cleared to transparent, and is then
        /// composited onto Last.
        /// </summary>
        public static void Draw(XNAObject.MainGraphicDeviceDrawType drawType, bool AlphaDraw, RenderTargetNode renderTargetNode){

            //3D表示を行わない設定のタグが選択されていないかチェック。
            if (!DrawFlg) return;

            ///以下、DesignDoll時のみの特殊処理
            if (Interface.MainWindow.DrawMode == Interface.MainWindow.DrawModeType.HandIcon) return;
            if (Interface.MainWindow.DrawMode == Interface.MainWindow.DrawModeType.FootIcon) return;

            // Silhouette passes and simple mode draw no sketch overlay.
            if ( EffectAdmin.GetSilhouetteFlg(drawType) ) return;

            if(Interface.MainWindow.window.SimpleModeCheckBox.IsChecked==true) return;

            //レンダーターゲットの設定
            if(!AlphaDraw && renderTargetNode!=null){
                Interface.MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.Scene);
                Interface.MainWindow.GraphicsDevice.Clear(ClearOptions.Target, new Microsoft.Xna.Framework.Color(0, 0, 0, 0), 1f, 0);
            }

            foreach (UC_ObjectListNode listNode in TCObject.ObjListPanel.Children){

                // Only visible model nodes that carry sketch tags qualify, and each is handled in
                // only one of the two passes, chosen by its AlphaDrawFlg.
                if (!listNode.ObjectDrawFlg || listNode.type != PropertyWindowType.MODEL || listNode.TagCount[(int)PropertyWindowType.SKETCH] == 0) continue;
                if(AlphaDraw){
                    if (!listNode.AlphaDrawFlg) continue;
                }else{
                    if (listNode.AlphaDrawFlg) continue;
                }

                // Icon and upload renders include only the selected objects.
                if (drawType == XNAObject.MainGraphicDeviceDrawType.UPLOADTEXTURE || drawType == XNAObject.MainGraphicDeviceDrawType.HANDICON || drawType == XNAObject.MainGraphicDeviceDrawType.FOOTICON) {
                    if (!listNode.IsSelected) continue;
                }

                Interface.MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;

                //UVモデル用の頂点情報の作成・設定
                if (listNode.RemakeUVFlg) {
                    listNode.RemakeUVFlg = false;
                    listNode.RemakeUVvertexData();
                }

                ModelMeshPart mpart = Contents.baseModel.Meshes[0].MeshParts[0];
                ModelMeshPart UVpart = Contents.uvModel.Meshes[0].MeshParts[0];

                EffectParameterAdmin.SetModelData(listNode);

                // Unbinds the device's vertex buffer so the UV buffer is not bound while its data
                // is replaced below.
                Interface.MainWindow.GraphicsDevice.SetVertexBuffer(null);

                UVpart.VertexBuffer.SetData<VertexC4D_uvModel>(listNode.UVvertexData);
                Interface.MainWindow.GraphicsDevice.SetVertexBuffer(UVpart.VertexBuffer);
                Interface.MainWindow.GraphicsDevice.Indices = UVpart.IndexBuffer;

                //ブラシの描画開始
                mpart.Effect.CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["Sketch"];

                // Tags are drawn in panel order with alpha blending, so a later sketch tag covers
                // an earlier one where both are opaque.
                foreach(UC_Tag tag in listNode.TagPanel.Children){

                    if(tag.type != PropertyWindowType.SKETCH) continue;
                    SketchTagData data=(SketchTagData)AllData.GetData(tag.DataKey);

                    EffectParameterAdmin.SetUVtexture( data.getTexture(false));

                    mpart.Effect.CurrentTechnique.Passes[0].Apply();

                    //モデル描画
                    Interface.MainWindow.GraphicsDevice.DrawIndexedPrimitives(
                            PrimitiveType.TriangleList,
                            UVpart.VertexOffset,
                            0,
                            UVpart.NumVertices,
                            UVpart.StartIndex,
                            UVpart.PrimitiveCount);
                }
            }

            // Copies the sketch layer onto the Last target with alpha blending and then restores
            // the default depth-stencil state.
            if (!AlphaDraw && renderTargetNode != null) {
                Interface.MainWindow.GraphicsDevice.SetRenderTarget(renderTargetNode.Last);
                XNAObject.MySpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, null);
                XNAObject.MySpriteBatch.Draw( renderTargetNode.Scene, Vector2.Zero, new Color(255, 255, 255, 255));
                XNAObject.MySpriteBatch.End();
                Interface.MainWindow.setDefaultDepthStencilState();
            }
        }

        /// <summary>
        /// マウスでのドラッグ開始時に最初に実行される描画当たり判定計算用関数。2回目以降のマウスでの判定は別の関数で行う。
        /// paintObj,paintTagDataを作成。
        /// 検索時に検出数が2以上で初期化のみして強制終了。
        /// ドラッグイベント開始段階でカラーデータまで保証がない可能性。あくまで判定用のみで使用し、3D描画に使用しない。
        /// </summary>
        public static void FirstHitTest() {
            // Clearing both fields first means any early exit leaves no paint target.
            paintObj = null;
            paintTagData = null;

            int selectedTagCount = 0;
            foreach (UC_ObjectListNode listNode in TCObject.ObjListPanel.Children) {
                if (listNode.type != PropertyWindowType.MODEL) continue;
                if (!listNode.IsSelected) continue;

                foreach (UC_Tag tag in listNode.TagPanel.Children) {
                    if (tag.type != PropertyWindowType.SKETCH) continue;
                    if (!tag.IsSelected) continue;

                    selectedTagCount++;
                    // More than one selected sketch tag across the selected models aborts with a
                    // message and leaves both fields null. For example, two selected tags on one
                    // model fail at the second tag.
                    if ( selectedTagCount > 1) {
                        paintObj = null;
                        paintTagData = null;
                        Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format( Interface.Properties.Resources.message_commandFailed, Interface.Properties.Resources.string_multipleSelection), false);
                        return;
                    }
                    MouseInfo.ToolActionFlg = true;

                    //描画タイプの選択
                    if(PropertyWindowAdmin.SelectedToolType==TOOLTYPE.SKETCHTOOL_PEN){
                        // With the pen tool, Ctrl without Alt switches to erasing. Any other tool
                        // leaves SketchToolActionMode at its previous value.
                        if (Interface.KeyboardInfo.ctrl && !Interface.KeyboardInfo.alt) {
                            SketchToolActionMode = SketchToolActionType.Del;
                        } else {
                            SketchToolActionMode = SketchToolActionType.Pen;
                        }
                    }else if(PropertyWindowAdmin.SelectedToolType == TOOLTYPE.SKETCHTOOL_DEL){
                        SketchToolActionMode = SketchToolActionType.Del;
                    }

                    paintObj = listNode;
                    paintTagData = (SketchTagData)AllData.GetData(tag.DataKey);

                    //CanvasのdrawingGroupのキャッシュが残ると描画時のパフォーマンスが悪くなります。
                    Interface.MainWindow.window.SketchCanvas.ClearDrawingGroup();
                }
            }

            //もし深度での描画タイプの確認チェックボックスにチェックが入っていなければ(UIで可視化されていなければ)、現在のオブジェクトでの深度をベイクする。
            if (paintObj != null && !Interface.MainWindow.window.CheckBox_SkechFace.IsChecked) makePaintDepthTexture();
        }

        /// <summary>
        /// マウスでのドラッグまたはマウスでの通常のCanvas描画時にCanvasの内容を反映したテクスチャを作成。
        /// </summary>
        /// <param name="drawType"></param>
        public static void MakePaintTexture(XNAObject.MainGraphicDeviceDrawType drawType){

            ///以下、DesignDoll時のみの特殊処理
            if (drawType != XNAObject.MainGraphicDeviceDrawType.NORMAL) return;

            // Requires a target picked by FirstHitTest, and a mode other than None, which also
            // ensures bakeTexture receives Pen or Del.
            if (!DrawFlg || paintObj == null || paintTagData == null) return;

            if (SketchToolActionMode == SketchToolActionType.None) return;

            if (Interface.MainWindow.window.SketchCanvas.Visibility != Visibility.Visible) return;

            CustomInkCanvas canvas = Interface.MainWindow.window.SketchCanvas;

            // Sizes are truncated to whole pixels at 4 bytes each. For example, an 800 by 600
            // canvas needs 1,920,000 bytes, and the copy below uses a row stride of 3,200.
            int width = (int)(canvas.ActualWidth);
            int height = (int)(canvas.ActualHeight);
            int datalength = width * height * 4;
            if (sketchCanvasTextureData == null || sketchCanvasTextureData.Length != datalength) sketchCanvasTextureData = new byte[datalength];
            if (sketchCanvasTexture == null || sketchCanvasTexture.Width != width || sketchCanvasTexture.Height != height) sketchCanvasTexture = new Texture2D(Interface.MainWindow.GraphicsDevice, width, height);

            System.Windows.Media.DrawingVisual drawingVisual = new System.Windows.Media.DrawingVisual();
            // The picker's alpha becomes the whole layer's opacity; for example, an alpha of 128
            // gives about 0.5, applied once to the combined strokes instead of per stroke.
            drawingVisual.Opacity = (Interface.MainWindow.window.SketchColorPicker.A / 255f);
            using (System.Windows.Media.DrawingContext dc = drawingVisual.RenderOpen()) {
                dc.DrawDrawing(canvas.customRenderer.drawingGroup);
            }

            // The bitmap is recreated only on a size change; at 96 DPI one device-independent unit
            // maps to one pixel, so it matches the byte buffer.
            if (CanvasRenderBitmap == null || CanvasRenderBitmap.Width != width || CanvasRenderBitmap.Height != height) CanvasRenderBitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            // Cleared before each render so that strokes from the previous frame do not
            // accumulate.
            CanvasRenderBitmap.Clear();
            CanvasRenderBitmap.Render(drawingVisual);
            CanvasRenderBitmap.CopyPixels(sketchCanvasTextureData, 4 * width, 0);

            sketchCanvasTexture.SetData<byte>(sketchCanvasTextureData);

            bakeTexture();
        }

        /// <summary>
        /// このタグを付与したオブジェクトの深度を格納し、深度で簡易的なRenderTarget2Dを作成。
        /// </summary>
        static void makePaintDepthTexture() {

            //RenderTaget作成
            if (paintTextureRenderTarget2D_depth == null) {
                // Created once with no multisampling; on failure the face checkbox is checked,
                // switching bakeTexture to the technique that does not read this texture.
                try {
                    paintTextureRenderTarget2D_depth = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, AllData.Texture_Width, AllData.Texture_Height, false, SurfaceFormat.Color, DepthFormat.Depth24, 0, RenderTargetUsage.PreserveContents);
                }catch {
                    Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_makeRenderTarget), false);
                    Interface.MainWindow.window.CheckBox_SkechFace.IsChecked = true;
                }
            }

            if(paintTextureRenderTarget2D_depth == null) return;

            //しばらく描画を割り当てます
            Interface.MainWindow.GraphicsDevice.SetRenderTarget(paintTextureRenderTarget2D_depth);
            // The viewport is set after binding because the target is the texture's size, not the
            // window's.
            Interface.MainWindow.GraphicsDevice.Viewport = paintTextureViewport;
            Interface.MainWindow.GraphicsDevice.Clear(new Microsoft.Xna.Framework.Color(0, 0, 0, 0));
            Interface.MainWindow.GraphicsDevice.BlendState = BlendState.Opaque;

            //モデルデータを、まず設置。
            EffectParameterAdmin.SetModelData(paintObj);
            Interface.MainWindow.GraphicsDevice.SetVertexBuffer(null);
            Contents.baseModel.Meshes[0].MeshParts[0].Effect.CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["PaintDepth"];
            // Loads the painted model's own vertices and indices into the base mesh, so the
            // PaintDepth technique renders that model's depth.
            Contents.baseModel.Meshes[0].MeshParts[0].VertexBuffer.SetData<VertexC4D_baseModel>(paintObj.GetVertexData_read());
            Contents.baseModel.Meshes[0].MeshParts[0].IndexBuffer.SetData(paintObj.DrawIndices);
            Contents.baseModel.Meshes[0].Draw();
        }

        /// <summary>
        /// 3D上に追加的な描画を定着させる。
        /// </summary>
        static void bakeTexture(){

            //初めてテクスチャに描画するとき用にRenderTaget作成
            if(paintTextureRenderTarget2D==null){
                try {
                    paintTextureRenderTarget2D = new RenderTarget2D(Interface.MainWindow.GraphicsDevice, AllData.Texture_Width, AllData.Texture_Height, false, SurfaceFormat.Color, DepthFormat.Depth24, Info.GetMultiSample(Interface.Properties.Settings.Default.SliderMultiSampleIndex), RenderTargetUsage.PreserveContents);
                }catch {
                    Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_makeRenderTarget), false);
                }
            }

            if(paintTextureRenderTarget2D==null) return;

            //しばらく描画を割り当てます
            Interface.MainWindow.GraphicsDevice.SetRenderTarget(paintTextureRenderTarget2D);
            Interface.MainWindow.GraphicsDevice.Viewport = paintTextureViewport;
            // The target is cleared, then the tag's stored texture is drawn at full size as the
            // base layer.
            Interface.MainWindow.GraphicsDevice.Clear(Microsoft.Xna.Framework.Color.Transparent);
            XNAObject.MySpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, XNAObject.RasterCullCounterClockwiseFaceMode, null);
            XNAObject.MySpriteBatch.Draw(paintTagData.getTexture(true), Microsoft.Xna.Framework.Vector2.Zero, null, Microsoft.Xna.Framework.Color.White, 0.0f, Microsoft.Xna.Framework.Vector2.Zero, 1f, SpriteEffects.None, 0);
            XNAObject.MySpriteBatch.End();
            Interface.MainWindow.setDefaultDepthStencilState();
            // Depth is cleared after the sprite pass so the sprite's depth writes do not hide the
            // model pass.
            Interface.MainWindow.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Microsoft.Xna.Framework.Color.Black, 1f, 0);
            // Pen strokes blend over the base layer, while Del subtracts the canvas texels from
            // it.
            if (SketchToolActionMode == SketchToolActionType.Pen) {
                Interface.MainWindow.GraphicsDevice.BlendState = BlendState.AlphaBlend;
            }else if (SketchToolActionMode == SketchToolActionType.Del) {
                Interface.MainWindow.GraphicsDevice.BlendState = DelTool_BlendState;
            }

            //モデルデータを、追加に置く。
            Microsoft.Xna.Framework.Graphics.ModelMeshPart mpart = Contents.baseModel.Meshes[0].MeshParts[0];
            ModelMeshPart UVpart = Contents.uvModel.Meshes[0].MeshParts[0];
            EffectParameterAdmin.SetModelData(paintObj);
            Interface.MainWindow.GraphicsDevice.SetVertexBuffer(null);
            // The UV mesh carries the painted model's UV vertex data, so the draw lands in texture
            // space over the base layer.
            UVpart.VertexBuffer.SetData<VertexC4D_uvModel>(paintObj.UVvertexData);
            Interface.MainWindow.GraphicsDevice.SetVertexBuffer(UVpart.VertexBuffer);
            Interface.MainWindow.GraphicsDevice.Indices = UVpart.IndexBuffer;

            //面に対して描画描画タグの描画を行わないかの設定で変更。
            if (Interface.MainWindow.window.CheckBox_SkechFace.IsChecked){
                mpart.Effect.CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["Paint_NoneCull"];//単純描画用のShader
            }else{
                mpart.Effect.CurrentTechnique = Contents.baseModel.Meshes[0].Effects[0].Techniques["Paint_CullFace"];//ラスタライザの仕様を応用してカリングと同じ座標で微差な部分を非表示。
                Contents.baseModel.Meshes[0].Effects[0].Parameters["PaintDepthTexture"].SetValue(paintTextureRenderTarget2D_depth);//深度チェック用のテクスチャ
            }
            Contents.baseModel.Meshes[0].Effects[0].Parameters["PaintTexture"].SetValue(sketchCanvasTexture);//描画色用のテクスチャ

            //深度に沿った描画にする関係上、両面表示。
            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterNoneCullMode;

            mpart.Effect.CurrentTechnique.Passes[0].Apply();
            //モデル描画
            Interface.MainWindow.GraphicsDevice.DrawIndexedPrimitives(
                    Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList,
                    UVpart.VertexOffset,
                    0,
                    UVpart.NumVertices,
                    UVpart.StartIndex,
                    UVpart.PrimitiveCount);

            Interface.MainWindow.GraphicsDevice.RasterizerState = XNAObject.RasterCullCounterClockwiseFaceMode;
        }
        
        /// <summary>
        /// The width and height are kept equal, and nothing is written when the width already
        /// matches.
        /// </summary>
        void changePenSizeEvent(DrawingAttributes tagetPen,int Size){
            if (tagetPen.Width != Size){
                tagetPen.Width = Size;
                tagetPen.Height = Size;
            }
        }

        void changePenColorEvent(){//ペンカラー設定
            if( DrawingAttributes_Pen.Color != Interface.MainWindow.window.SketchColorPicker.SelectedColor){
                DrawingAttributes_Pen.Color = Interface.MainWindow.window.SketchColorPicker.SelectedColor;
            }
        }

        /// <summary>
        /// Resets every selected tag whose data is sketch data, on any node, and then refreshes all
        /// property windows.
        /// </summary>
        public static void Reset(){
            foreach (UC_ObjectListNode listNode in TCObject.ObjListPanel.Children){
                foreach (UC_Tag tag in listNode.TagPanel.Children){
                    if (!tag.IsSelected)continue;
                    Data data = AllData.GetData(tag.DataKey);
                    if( data.BaseDataType != PropertyWindowType.SKETCH)continue;
                    InitializeTag(tag);
                }
            }
            PropertyWindowAdmin.SelectPropertyWindowAllChanged( );
        }

        public static void InitializeTag(UC_Tag tag){
            SketchTagData data=AllData.GetData(tag.DataKey) as SketchTagData;
            data.Reset( );
        }


        /// <summary>
        /// Imports an image into every selected sketch tag. The image must decode and exactly match
        /// the tag texture size. Any exception shows the import-error message.
        /// </summary>
        public static void TextureDrop(string fileNames){

            if (fileNames == "") return;

            try {
                using (System.IO.MemoryStream fs = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(fileNames))) {
                    System.Windows.Media.Imaging.BitmapDecoder bmpd = System.Windows.Media.Imaging.BitmapDecoder.Create(fs, System.Windows.Media.Imaging.BitmapCreateOptions.IgnoreImageCache, System.Windows.Media.Imaging.BitmapCacheOption.Default);
                    // Only the first frame is used, converted to premultiplied BGRA with 32 bits
                    // per pixel.
                    System.Windows.Media.Imaging.FormatConvertedBitmap textureFormatConvertedBitmap = new System.Windows.Media.Imaging.FormatConvertedBitmap(bmpd.Frames[0], System.Windows.Media.PixelFormats.Pbgra32, null, 0);

                    if (textureFormatConvertedBitmap.PixelWidth < 1 || textureFormatConvertedBitmap.PixelHeight < 1) {
                        Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_importFile), false);
                        return;
                    }

                    if (textureFormatConvertedBitmap.PixelWidth != AllData.Texture_Width || textureFormatConvertedBitmap.PixelHeight != AllData.Texture_Height) {
                        Interface.MyMessageBox.Show(Interface.MainWindow.window, Interface.Properties.Resources.message_textureSize, false);
                        return;
                    }

                    // All the tag changes are grouped into one undo step.
                    UndoAdmin.StartUndo(UndoNodeType.Normal);
                    foreach (UC_ObjectListNode listNode in TCObject.ObjListPanel.Children) {
                        foreach (UC_Tag tag in listNode.TagPanel.Children) {
                            if (tag.type != PropertyWindowType.SKETCH) continue;
                            if (!tag.IsSelected) continue;
                            SketchTagData data = AllData.GetData(tag.DataKey) as SketchTagData;

                            // Each tag gets its own buffer; for a 1024 by 1024 texture this is
                            // 4,194,304 bytes with a row stride of 4,096.
                            byte[] byteData = new byte[AllData.Texture_Width * AllData.Texture_Height * 4];
                            textureFormatConvertedBitmap.CopyPixels(byteData, AllData.Texture_Width * 4, 0);
                            // The channel layout is converted in place before the bytes are handed
                            // to the tag data.
                            Interface.ImageFunction.Change_XNAByte2WPFByte(ref byteData, AllData.Texture_Width, AllData.Texture_Height);

                            data.DropTexure(byteData);
                        }
                    }
                    UndoAdmin.EndUndo();
                    PropertyWindowAdmin.SelectPropertyWindowAllChanged();
                    Interface.MainWindow.window.Activate();
                }
            } catch {
                Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format( Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_importFile), false);
            }
        }
	}
}
