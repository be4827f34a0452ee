/*
 * Validates the single selected model, renders a 500×500 preview of it and lets the user enter a
 * title, name, categories and atmosphere before uploading. Show is the entry point and runs every
 * check in order, returning after the first failure message. It then sets the static view and
 * projection matrices, renders the upload texture and opens this window as a modal dialog. If the
 * dialog is confirmed, it serializes the model's tags into an in-memory twd stream and builds
 * multipart/form-data parts from the form fields, the PNG and that stream. UploadFiles posts those
 * parts and reports the server's reply.
 */
using DesignDoll;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Interface {
    /// <summary>
    /// UploadWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UploadWindow {
        
        /// <summary>
        /// Instance created by each Show call; the static helpers read its input controls after the
        /// dialog closes.
        /// </summary>
        private static UploadWindow w;
        /// <summary>
        /// Camera matrices for the upload render. Show assigns them before it draws the upload
        /// texture and they stay set after the dialog closes.
        /// </summary>
        public static Microsoft.Xna.Framework.Matrix view;
        public static Microsoft.Xna.Framework.Matrix projection;

        /// <summary>
        /// Wires the window chrome: dragging the bar moves the window, the close button acts like
        /// cancel, and OK and Cancel go through their validating handlers.
        /// </summary>
        public UploadWindow() {
            InitializeComponent();

            // Optional tablet-flick suppression, driven by a user setting.
            if(Properties.Settings.Default.TabletFlicksHide)SetPropClass.HideTabletEffect(this);

            this.WindowBar.MouseLeftButtonDown += delegate { DragMove(); };
            // Setting DialogResult closes the modal dialog and makes ShowDialog in Show return
            // false.
            this.WindowCloseButton.MouseLeftButtonUp += delegate { this.DialogResult = false; };
            this.cancelButton.Click += delegate { this.cancelButtonClick(); };
            this.okButton.Click += delegate { this.okButtonClick(); };
        }

        /// <summary>
        /// Each call replaces w with a fresh window, so no input carries over except the name,
        /// which is prefilled from settings.
        /// </summary>
        public static void Show(Window owner) {
            w = new UploadWindow();

            w.Owner = owner;
            // Centers a 900×600 window on the owner. With an owner at Left 100 and ActualWidth
            // 1300, Left becomes 100 + 650 - 450 = 300. When the owner is not Normal, its Left and
            // Top are not added.
            if(owner.WindowState == WindowState.Normal) {
                w.Left = owner.Left + owner.ActualWidth / 2 - 900 / 2;
                w.Top = owner.Top + owner.ActualHeight / 2 - 600 / 2;
            } else {
                w.Left = owner.ActualWidth / 2 - 900 / 2;
                w.Top = owner.ActualHeight / 2 - 600 / 2;
            }
            
            // Simple mode is switched off before any check runs, so it stays off even if the
            // upload is later refused.
            if(MainWindow.window.SimpleModeCheckBox.IsChecked == true)MainWindow.window.SimpleModeCheckBox.IsChecked = false;


            //チェック
            if(TCObject.SelectedObjCount > 1) {
                // Exactly one selected object is required; zero selections fall to the next branch
                // with the not-active message.
                MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError12);
                return;
            } else if(TCObject.SelectedObjCount <= 0) {
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_isNotActive, Properties.Resources.string_model));
                return;
            }

            // Takes the first selected node that passes every check below; the break stops the
            // scan there.
            UC_ObjectListNode targetUC = null;
            foreach(UC_ObjectListNode uc in TCObject.ObjListPanel.Children) {
                if(uc.IsSelected) {
                    if(uc.type != PropertyWindowType.MODEL) {
                        MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_isNotActive, Properties.Resources.string_model));
                        return;
                    } else if(!uc.ObjectDrawFlg) {
                        MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_error, Properties.Resources.string_hideObject));
                        return;
                    } else if(uc.AlphaDrawFlg) {
                        MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_error, Properties.Resources.string_translucentObject));
                        return;
                    }

                    // Per-type tag limits: IMPORT may appear up to 10 times and every other type
                    // at most once. Two POSE tags, for example, give uploadError2, while ten
                    // IMPORT tags pass.
                    for(int i = 0 ; i < Enum.GetValues(typeof(PropertyWindowType)).Length ; i++) {
                        if(i == (int)PropertyWindowType.IMPORT) {
                            if(uc.TagCount[i] <= 10)continue;
                            MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError1);
                            return;
                        } else if(uc.TagCount[i] > 1) {
                            MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError2);
                            return;
                        }
                    }


                    // Any tag whose disable overlay is visible blocks the upload.
                    foreach(UC_Tag uct in uc.TagPanel.Children) {
                        if(uct.DisableEffect.Visibility == System.Windows.Visibility.Visible) {
                            MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError3);
                            return;
                        }
                    }


                    // Two vertex limits on the smoothed vertex buffer: 1500 for tags whose own
                    // type is IMPORT and 6000 for tags whose base data type is IMPORT. A tag
                    // meeting both conditions must pass both. Tags without a smoothed buffer are
                    // skipped.
                    foreach(UC_Tag uct in uc.TagPanel.Children) {
                        Data tagData = AllData.GetData(uct.DataKey);
                        if(uct.type == PropertyWindowType.IMPORT) {
                            if(((ImportTagData)tagData).tempSmoothVB != null) {
                                if(((ImportTagData)tagData).tempSmoothVB.VertexCount > 1500) {
                                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError4);
                                    return;
                                }
                            }
                        }

                        if(tagData.BaseDataType == PropertyWindowType.IMPORT) {
                            if(((ImportTagData)tagData).tempSmoothVB != null) {
                                if(((ImportTagData)tagData).tempSmoothVB.VertexCount > 6000) {
                                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError5);
                                    return;
                                }
                            }
                        }
                    }


                    // A sketch tag still using its default texture blocks the upload.
                    foreach(UC_Tag uct in uc.TagPanel.Children) {
                        if(uct.type == PropertyWindowType.SKETCH) {
                            if(((SketchTagData)AllData.GetData(uct.DataKey)).CheckDefaultTexture()) {
                                MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError6);
                                return;
                            }
                        }
                    }

                    targetUC = uc;
                    break;
                }
            }


            //射影変換
            UploadWindow.projection = Microsoft.Xna.Framework.Matrix.CreatePerspectiveFieldOfView(
            Microsoft.Xna.Framework.MathHelper.ToRadians(50),
            1.0f,
            Properties.Settings.Default.View_near,
            MainWindow.ViewMaxfar
            );

            //ビュー変換
            Microsoft.Xna.Framework.Vector3 center = new Microsoft.Xna.Framework.Vector3(
                    0,
                    50,
                    0
                );

            // With exactly one POSE tag, the look-at point takes its X and Z from the pose's first
            // reverse transform, moved by the model's world matrix. Otherwise the default (0, 50,
            // 0) is kept.
            if(targetUC.TagCount[(int)PropertyWindowType.POSE] == 1) {
                foreach(UC_Tag ut in targetUC.TagPanel.Children) {
                    if(ut.type == PropertyWindowType.POSE) {
                        PoseTagData ptd = (PoseTagData)AllData.GetData(ut.DataKey);
                        center = Microsoft.Xna.Framework.Vector3.Transform(ptd.reverseTransform[0].Translation,targetUC.worldMatrix);
                        break;
                    }
                }
            }

            // Y is always replaced by the model's lowest point plus 40, so the default Y of 50
            // never survives.
            center.Y = targetUC.GetMinY() + 40;

            // Horizontal view direction: the unit backward vector rotated about Y by the main
            // camera's angleW, in degrees.
            Microsoft.Xna.Framework.Vector3 camPos3 = Microsoft.Xna.Framework.Vector3.Transform(
                    Microsoft.Xna.Framework.Vector3.Backward,
                    Microsoft.Xna.Framework.Matrix.CreateRotationY(
                            Microsoft.Xna.Framework.MathHelper.ToRadians(Camera.angleW)
                            )
                    );

            // The cross product with Up is a horizontal axis perpendicular to that direction.
            // Rotating 15 degrees about it tilts the direction out of the horizontal plane while
            // keeping unit length.
            Microsoft.Xna.Framework.Vector3 axis = Microsoft.Xna.Framework.Vector3.Cross(camPos3, Microsoft.Xna.Framework.Vector3.Up);
            camPos3 = Microsoft.Xna.Framework.Vector3.Transform(camPos3,
                                                            Microsoft.Xna.Framework.Matrix.CreateFromAxisAngle(
                                                                axis,
                                                                    Microsoft.Xna.Framework.MathHelper.ToRadians(15))
                                                            ); ;

            // The camera sits 100 units from the center along the tilted direction, and the
            // projection's aspect ratio of 1 matches the square 500×500 target.
            UploadWindow.view = Microsoft.Xna.Framework.Matrix.CreateLookAt(
                                    center + camPos3 * 100,
                                    center,
                                Microsoft.Xna.Framework.Vector3.Up
                                                            );



            //クールタイム
            if(!Licence.Check()) {
                // Without a licence, only one upload per day is allowed. The check compares only
                // DayOfYear of the last upload date and of now.
                DateTime date = Properties.Settings.Default.FinalUploadDate;
                if(date.DayOfYear == DateTime.Now.DayOfYear) {
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError7);
                    return;
                }
            }

            // Every user must wait at least 10 seconds after the last recorded upload.
            TimeSpan time = DateTime.Now - Properties.Settings.Default.FinalUploadDate;
            if(time.TotalSeconds < 10) {
                MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError8);
                return;
            }

            // The software ID must be 25 characters long and its creation flag set; the empty
            // branch means the ID passed.
            if(Properties.Settings.Default.SoftwareID != "" &&
               Properties.Settings.Default.SoftwareID.Length == 25 &&
               Properties.Settings.Default.SoftwareIDMakeFlg == true
               ) {
                ;
            } else {
                MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError9);
                return;
            }

            
            //画像ファイルの生成
            RenderTargetAdmin.MakeRenderTarget(500, 500, RenderTargetAdmin.RenderTargetType.UploadTexture);
            // Renders the scene into the 500×500 upload target, with the effect settings applied
            // both before and after the draw.
            EffectAdmin.Settings.Apply();
            EffectAdmin.Draw(RenderTargetAdmin.RenderTargetType.UploadTexture, XNAObject.MainGraphicDeviceDrawType.UPLOADTEXTURE);
            EffectAdmin.Settings.Apply();

            // Both streams are closed at the end of Show, whether or not the dialog was confirmed.
            MemoryStream pngStream = new MemoryStream();
            MemoryStream twdStream = new MemoryStream();

            Texture2D t2d = (Texture2D)RenderTargetAdmin.GetRenderTarget_Last(RenderTargetAdmin.RenderTargetType.UploadTexture);
            t2d.SaveAsPng(pngStream, 500, 500);
            // Rewinding is needed so the bitmap decoder reads the PNG from its first byte. The
            // later ToArray call copies the whole buffer regardless of Position.
            pngStream.Position = 0;

            ImageBrush ib = new ImageBrush();
            // Shows the rendered PNG as the dialog's preview background.
            ib.ImageSource = BitmapFrame.Create(pngStream);
            w.ImageCheckGrid.Background = ib;
            // The name field is prefilled with the last name used for an upload.
            w.NameInputBox.Text = Properties.Settings.Default.FinalUploadName;


            // Only a confirmed dialog, which okButtonClick allows only after validation, builds
            // and sends the data.
            if(w.ShowDialog() == true) {
                #region twdファイルの生成
                // The twd payload holds one object node named after the model, with its tag data
                // added in panel order.
                TwdNode twdNode = new TwdNode();
                TwdObjectNode objNode = new TwdObjectNode();

                objNode.ObjectName = targetUC.ObjectName;
                objNode.type = PropertyWindowType.MODEL;
                foreach(UC_Tag uct in targetUC.TagPanel.Children) {
                    Data tagData = AllData.GetData(uct.DataKey);
                    // Sketch textures are encoded before serialization so the serialized tag
                    // carries them.
                    if(tagData.BaseDataType == PropertyWindowType.SKETCH)
                        ((SketchTagData)tagData).EncodeTexture();
                    objNode.TagList.Add(tagData);
                }
                twdNode.ObjetList.Add(objNode);

                // The binary formatter uses the XNA surrogate selector for the graph, and writes
                // into twdStream at its current position.
                BinaryFormatter bf = new BinaryFormatter { SurrogateSelector = new XnaSurrogateSelector() };
                bf.Serialize(twdStream, twdNode);
                #endregion twdファイルの生成

                // Each entry is one complete multipart part, and all parts share the boundary num.
                List<byte[]> uploadPostData = new List<byte[]>();
                var randomValue = new Random();
                // The random int is cast to ulong in an unchecked context, so a negative draw such
                // as -1 becomes 18446744073709551615. The boundary is still a digit string either
                // way.
                ulong num = (ulong)randomValue.Next(int.MinValue, int.MaxValue);

                uploadPostData.Add(getUploadContainerByte(num,"softID",Properties.Settings.Default.SoftwareID));
                uploadPostData.Add(getUploadContainerByte(num, "title", w.TitleInputBox.Text));
                uploadPostData.Add(getUploadContainerByte(num, "name", w.NameInputBox.Text));
                uploadPostData.Add(getUploadContainerByte(num, "tagEditFlg", "0"));
                // The two binary parts use the file overload, which adds a filename and an
                // octet-stream content type.
                uploadPostData.Add(getUploadContainerByte(num, "pngImage", "img.png", pngStream));
                uploadPostData.Add(getUploadContainerByte(num, "twdFile", "model.twd", twdStream));
                // Each category is sent as a "1" or "0" text field.
                uploadPostData.Add(getUploadContainerByte(num, "CategoryAirCheck", w.CategoryAirCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategoryCarryCheck", w.CategoryCarryCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategoryEtcCheck", w.CategoryEtcCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategoryLieCheck", w.CategoryLieCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategoryLivingCheck", w.CategoryLivingCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategorySitCheck", w.CategorySitCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategorySportsCheck", w.CategorySportsCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategoryStandingCheck", w.CategoryStandingCheck.IsChecked.Value ? "1" : "0"));
                uploadPostData.Add(getUploadContainerByte(num, "CategoryWalkCheck", w.CategoryWalkCheck.IsChecked.Value ? "1" : "0"));

                // Atmosphere is a single value: 1 if the male box is checked, otherwise 2 if the
                // female box is, otherwise 0. Male wins when both are checked.
                if(w.AtmosphereMaleCheck.IsChecked.Value) {
                    uploadPostData.Add(getUploadContainerByte(num, "atmosphere", "1"));
                } else if(w.AtmosphereFemaleCheck.IsChecked.Value) {
                    uploadPostData.Add(getUploadContainerByte(num, "atmosphere", "2"));
                } else {
                    uploadPostData.Add(getUploadContainerByte(num, "atmosphere", "0"));
                }

                // UploadFiles sends the request and shows the result message itself.
                UploadFiles(num, uploadPostData);

                // The date and name are saved whatever the server answered, so both the daily and
                // the 10-second limits count this attempt.
                Properties.Settings.Default.FinalUploadDate = DateTime.Now;
                Properties.Settings.Default.FinalUploadName = w.NameInputBox.Text;
                Properties.Settings.Default.Save();
            }
            pngStream.Close();
            twdStream.Close();
        }

        /// <summary>
        /// Validates the form and closes the dialog with true only when every check passes. Each
        /// failed check shows a message and leaves the dialog open.
        /// </summary>
        private void okButtonClick() {
            //チェック
            if(this.TitleInputBox.Text == "") {
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_input, Properties.Resources.string_title));
                return;
            } else if(this.NameInputBox.Text == "") {
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_input, Properties.Resources.string_name));
                return;
            } else if(this.TitleInputBox.Text.Length > 20) {
                // Lengths are counted in UTF-16 characters, so the limit is 20 characters, not 20
                // bytes.
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_countError, Properties.Resources.string_title, 20));
                return;
            } else if(this.NameInputBox.Text.Length > 20) {
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_countError, Properties.Resources.string_name, 20));
                return;
            } else if(metaCheck(this.NameInputBox.Text)) {
                // metaCheck returns true when the text contains a disallowed character.
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_charaError, Properties.Resources.string_name));
                return;
            } else if(metaCheck(this.TitleInputBox.Text)) {
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_charaError, Properties.Resources.string_title));
                return;
            } else if(this.NameInputBox.Text.IndexOf("telvarix", StringComparison.OrdinalIgnoreCase) >= 0 || 
                      this.TitleInputBox.Text.IndexOf("telvarix", StringComparison.OrdinalIgnoreCase) >= 0 ) {

                // Text containing this fixed word in any letter case is rejected.
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_charaError, ""));
                // If Left Ctrl, Left Shift, Left Alt and Escape were all down in the previous
                // keyboard state, the message still shows but validation continues.
                if(KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.LeftControl) &&
                    KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.LeftShift) &&
                    KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.LeftAlt) &&
                    KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.Escape)) {
                    ;
                } else {
                    return;
                }

            }

            // At least one of the nine categories must be checked.
            if( !this.CategoryAirCheck.IsChecked.Value &&
                       !this.CategoryCarryCheck.IsChecked.Value &&
                       !this.CategoryEtcCheck.IsChecked.Value &&
                       !this.CategoryLieCheck.IsChecked.Value &&
                       !this.CategoryLivingCheck.IsChecked.Value &&
                       !this.CategorySitCheck.IsChecked.Value &&
                       !this.CategorySportsCheck.IsChecked.Value &&
                       !this.CategoryStandingCheck.IsChecked.Value &&
                       !this.CategoryWalkCheck.IsChecked.Value ) {
                MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError13);
                return;
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog with false. If Left Ctrl, Left Shift and Left Alt were all held, it
        /// first saves the current upload render target as a 500×500 PNG.
        /// </summary>
        private void cancelButtonClick() {

            //test  uploadimage
            if(KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.LeftControl) &&
                KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.LeftShift) &&
                KeyboardInfo.KeyboardBeforeState.IsKeyDown(Keys.LeftAlt)) {
                // FileMode.Create overwrites an existing temp.png on the desktop.
                using(var s = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\temp.png", FileMode.Create)) {
                    Texture2D t2d = (Texture2D)RenderTargetAdmin.GetRenderTarget_Last(RenderTargetAdmin.RenderTargetType.UploadTexture);
                    t2d.SaveAsPng(s, 500, 500);
                }
            }


            this.DialogResult = false;
        }

        /// <summary>
        /// Returns true for text that must be rejected: a double quote; a half-width or full-width
        /// space unless SpaceFlg is set; or any ASCII punctuation in the class below. For example,
        /// "my_doll" passes while "my-doll" fails, because '_' and '@' are not in the class.
        /// </summary>
        private static bool metaCheck(string text, bool SpaceFlg = false) {
            // The double quote is checked separately from the regex class.
            if(text.Contains('\"'))
                return true;
            if(!SpaceFlg) {
                if(text.Contains(' '))
                    return true;
                if(text.Contains('　'))
                    return true;
            }

            // The verbatim pattern escapes every character; the final \\\\ matches one backslash.
            string metachars = @"[\!\#\$\%\&\'\(\)\=\~\|\-\^\[\]\/\.\,\<\>\{\}\*\+\:\;\?\`\\\\]";  
            return Regex.IsMatch(text, metachars);
        }


        static private string UploadURL = "http://models.example/upload.php";

        /// <summary>
        /// Posts the prebuilt parts as one multipart/form-data request and shows a message for the
        /// reply. Any exception during sending or reading leaves res empty, which falls to the
        /// default case.
        /// </summary>
        static private void UploadFiles(ulong num,List<byte[]> files) {
            string res = "";
            Encoding enc = Encoding.UTF8;

            var webReq = WebRequest.Create(UploadURL);
            webReq.Method = "POST";
            // The boundary in the header is the bare number, and every part starts with "--" plus
            // that number.
            webReq.ContentType = "multipart/form-data; boundary=" + num;
            ((HttpWebRequest)webReq).UserAgent = "DesignDoll-NetworkSystemClient";

            // The closing delimiter is written after all parts and counted in ContentLength.
            var footer = enc.GetBytes("--"+num);
            long length = 0;
            foreach(var f in files)
                length += f.Length;
            // ContentLength must equal the exact byte count written below. For example, parts of
            // 120 and 3000 bytes with the footer "--42" (4 bytes) give 3124.
            webReq.ContentLength = length + footer.Length;
            
            try {
                using(var stream = webReq.GetRequestStream()) {
                    // データを送信
                    foreach(byte[] ary in files) {
                        var i = 0;
                        // Writes each part in chunks of at most 1000 bytes; a 2500-byte part goes
                        // out as 1000, 1000 and 500. Parts are never empty, because each begins
                        // with its boundary and headers.
                        do {
                            var j = Math.Min(1000, ary.Length - i);
                            stream.Write(ary, i, j);
                            i += j;
                        } while(i != ary.Length);
                    }

                    stream.Write(footer, 0, footer.Length);
                }

                // The whole response body is read as UTF-8 text and compared verbatim below.
                var webRes = webReq.GetResponse();
                var res_stream = webRes.GetResponseStream();
                StreamReader reader = new StreamReader(res_stream, enc);
                res = reader.ReadToEnd();
            } catch {
                // Failures are not rethrown; they show up as the Error Number 200 message.
                ;
            }

            // Replies begin with a newline. "\nerror : n" maps to Error Number 100 + n for n from
            // 0 to 4, and the literal "\nsccess" is the only reply that shows the success message.
            switch(res) {
                case "\nsccess":
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_success);
                    break;
                case "\nerror : 0":
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError10 + "\n Error Number 100");
                    break;
                case "\nerror : 1":
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError10 + "\n Error Number 101");
                    break;
                case "\nerror : 2":
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError10 + "\n Error Number 102");
                    break;
                case "\nerror : 3":
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError10 + "\n Error Number 103");
                    break;
                case "\nerror : 4":
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError10 + "\n Error Number 104");
                    break;
                // Any other reply, including the empty string left after an exception, reports
                // Error Number 200.
                default:
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_uploadError10 + "\n Error Number 200");
                    break;
            }
        }

        /// <summary>
        /// Builds one file part: boundary line, headers with the entry and file names, a blank
        /// line, the stream's bytes and a trailing CRLF. It reads through ToArray, so the stream's
        /// Position does not matter.
        /// </summary>
        static private byte[] getUploadContainerByte(ulong num,string entryName, string fileName, MemoryStream stream) {
            Encoding enc = Encoding.UTF8;
            var header = "Content-Disposition: form-data; name=\"" + entryName + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\nContent-Transfer-Encoding: binary\r\n\r\n";
            var headerbytes = enc.GetBytes("--" + num + "\r\n" + header);

            var demlimit = stream.ToArray();
            var democontent = enc.GetBytes("\r\n");

            // The three pieces are copied back to back into one array sized to their total length.
            var newarray = new byte[headerbytes.Length + demlimit.Length + democontent.Length];
            Buffer.BlockCopy(headerbytes, 0, newarray, 0, headerbytes.Length);
            Buffer.BlockCopy(demlimit, 0, newarray, headerbytes.Length, demlimit.Length);
            Buffer.BlockCopy(democontent, 0, newarray, headerbytes.Length + demlimit.Length, democontent.Length);

            return newarray;
        }

        /// <summary>
        /// Builds one text part. For num 42, entry "title" and value "abc" the result is
        /// "--42\r\nContent-Disposition: form-data; name=\"title\"\r\n\r\nabc\r\n", encoded as
        /// UTF-8.
        /// </summary>
        static private byte[] getUploadContainerByte(ulong num, string entryName, string param) {
            Encoding enc = Encoding.UTF8;

            var header = "Content-Disposition: form-data; name=\"" + entryName + "\"\r\n\r\n";
            return enc.GetBytes("--" + num + "\r\n" + header + param + "\r\n");
        }

        /// <summary>
        /// Opens the address from resources through the shell. If the process cannot be started, a
        /// message about the browser is shown instead.
        /// </summary>
        private void JumpUploadingTermsOfUse(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            try {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(Properties.Resources.string_DA_URL) { UseShellExecute = true });
            } catch {
                MyMessageBox.Show(MainWindow.window, string.Format(Properties.Resources.message_error, Properties.Resources.string_brouser));
            }
        }

    }
}
