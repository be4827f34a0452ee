/*
 * Keeps a 1024×1024 sketch image as raw 4-byte-per-pixel data and supplies it to the renderer as a
 * GPU texture. The bytes live either in textureData or, after EncodeTexture, as PNG bytes in
 * encodeTextureData; DecodeTexture turns them back, and getTexture decodes on demand. RemakeFlg
 * links edits to drawing: Reset, DropTexure, SetTexture and DecodeTexture raise it, and the next
 * getTexture calls Flip and uploads the bytes again. The GPU texture and the flag are not
 * serialized, so after loading the texture is built anew on first use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

using Microsoft.Xna.Framework;

namespace DesignDoll
{
    [Serializable()]
    public class SketchTagData : Data
    {
        [NonSerialized]
        public bool RemakeFlg = false;

        private byte[] textureData{ get; set; }
        private byte[] encodeTextureData { get; set; }

        [NonSerialized]
        private FlipTexture2D _flipTexture;
        public override void CheckOldVersion(int version)
        {
        }

        public SketchTagData()
            : base(PropertyWindowType.SKETCH)
        {
            // 1024 × 1024 pixels × 4 bytes = 4,194,304 bytes. All start at zero, so every pixel
            // starts with alpha 0.
            textureData = new byte[1024 * 1024 * 4]; //RGBA
        }

        public Texture2D getTexture(bool originalFlg)
        {
            // While this object is the one being painted and a sketch tool mode other than 0 is
            // active, callers get the paint render target instead of the stored image. Passing
            // originalFlg as true skips this check.
            if ((originalFlg == false) && (PropertyWindow_Sketch.paintTagData == this) && (PropertyWindow_Sketch.SketchToolActionMode != 0))
            {
                return PropertyWindow_Sketch.paintTextureRenderTarget2D;
            }

            if (textureData == null)
            {
                DecodeTexture();
            }
            // The first call creates a two-buffer texture the size of textureData. Later calls
            // upload only when RemakeFlg is set, and they call Flip before that upload.
            if (_flipTexture == null) {
                //テクスチャーの生成またはロード
                _flipTexture = new FlipTexture2D(Interface.MainWindow.GraphicsDevice, 1024, 1024, false, SurfaceFormat.Color, 2);
                _flipTexture.Texture.SetData(textureData);
                RemakeFlg = false;
            }
            else if(RemakeFlg){
                //テクスチャーの再生成
                _flipTexture.Flip();
                _flipTexture.Texture.SetData(textureData);
                RemakeFlg = false;
            }
            return _flipTexture.Texture;
        }

        //テクスチャーをリセット
        public void Reset()
        {
            byte[] data = new byte[1024 * 1024 * 4]; //RGBA

            // The old and new arrays are both handed to UndoAdmin. RemakeFlg_ON is then passed for
            // both arguments of AddActionData, so either direction of the recorded change raises
            // the re-upload flag.
            UndoAdmin.SetBeforeAfterData(this, "textureData",textureData, data, -1, -1);
            textureData = data;
            UndoAdmin.AddActionData(RemakeFlg_ON, RemakeFlg_ON);
            RemakeFlg = true;
        }

        public void DropTexure(byte[] setData)
        {
            // Keeps setData itself rather than a copy. It should hold 1024×1024×4 bytes, since it
            // is later uploaded into the 1024×1024 texture.
            UndoAdmin.SetBeforeAfterData(this, "textureData", textureData, setData, -1, -1);
            textureData = setData;
            UndoAdmin.AddActionData(RemakeFlg_ON, RemakeFlg_ON);
            RemakeFlg = true;

        }

        /// <summary>
        /// data must be at least as long as textureData, and the image must be in decoded form, or
        /// the copy throws.
        /// </summary>
        public void CopyTexture(byte[] data)
        {
            textureData.CopyTo(data, 0);
        }

        public void RemakeFlg_ON()
        {
            RemakeFlg = true;
        }

        /// <summary>
        /// Replaces the bytes without recording anything in UndoAdmin. The object argument must be
        /// a byte[] or the cast throws.
        /// </summary>
        public void SetTexture(object setData)
        {
            textureData = (byte[])setData;
            RemakeFlg = true;
        }

        //単純にテクスチャーを保存するのに使う //byteをRGBA形式で保存する
        public void ExportTexture(string path)
        {

            try
            {
                // Works on a copy so the conversion cannot alter the stored bytes. Any failure,
                // including the file write, only shows an error message.
                byte[] data = new byte[1024 * 1024 * 4];
                textureData.CopyTo(data, 0);

                WriteableBitmap w = Interface.ImageFunction.XNAByte2WriteableBitmap(data, 1024, 1024);
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(w));
                using (System.IO.Stream stream = System.IO.File.Open(path, System.IO.FileMode.Create))
                {
                    png.Save(stream);
                }
            }
            catch
            {
                Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_exportImage), false);
            }
        }

        //テクスチャーがデフォルト絵かチェックする
        public bool CheckDefaultTexture()
        {
            // Steps through every fourth byte starting at index 3, which is each pixel's alpha. A
            // single non-zero alpha returns false, so colour bytes under zero alpha still count as
            // default.
            for (int i = 3; i < textureData.Length; i += 4) //アルファーだけチェックすればよい
            {
                if (textureData[i] != 0) {
                    return false;
                }
            }
            return true;
        }


        public void EncodeTexture()
        {
            // Returns at once when the data is already encoded. If the conversion fails, the raw
            // bytes are kept and only a message is shown.
            if (textureData == null) { return; }
            try
            {
                //byteを変換して保存する WriteableBitmap -> PngBitmapEncode -> MemoryStream

                WriteableBitmap w = new WriteableBitmap(1024, 1024, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                // Each row is 1024 × 4 = 4096 bytes, and the bytes are read as Bgra32.
                w.WritePixels(new System.Windows.Int32Rect(0, 0, 1024, 1024), textureData, 1024 * 4, 0);
                PngBitmapEncoder png = new PngBitmapEncoder();
                png.Frames.Add(BitmapFrame.Create(w));
                using (System.IO.MemoryStream mem = new System.IO.MemoryStream()) {
                    png.Save(mem);
                    encodeTextureData = mem.ToArray();
                }

                // Only one form is kept after encoding, so getTexture must decode before it can
                // use the data again.
                textureData = null;
            }
            catch
            {
                Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_encode), false);

            }
        }

        public void DecodeTexture()
        {
            // Without encoded data there is nothing to restore.
            if (encodeTextureData == null) { return; }
            try
            {
                //Codeを変換して保存する MemoryStream -> BitmapDecoder -> FormatConvertedBitmap - > byte[] 

                using (MemoryStream mem = new MemoryStream(encodeTextureData)) { 
                    BitmapDecoder d = BitmapDecoder.Create(mem, BitmapCreateOptions.IgnoreImageCache, BitmapCacheOption.Default);
                    // Converting to Bgra32 matches the layout EncodeTexture wrote, whatever pixel
                    // format the decoder returns.
                    FormatConvertedBitmap fc = new FormatConvertedBitmap(d.Frames[0], System.Windows.Media.PixelFormats.Bgra32, null, 0);
                    textureData = new byte[1024 * 1024 * 4];
                    fc.CopyPixels(textureData, 1024 * 4, 0);
                }
                // Raising the flag makes the next getTexture upload the decoded bytes. The PNG
                // copy is dropped so that only one form is kept.
                RemakeFlg = true;
                encodeTextureData = null;
            }
            catch
            {
                Interface.MyMessageBox.Show(Interface.MainWindow.window, string.Format(Interface.Properties.Resources.message_error, Interface.Properties.Resources.string_decode), false);
            }

        }

    }
}
