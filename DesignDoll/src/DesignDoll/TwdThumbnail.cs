/*
 * Reads and writes a file layout made of a 16-byte header of four ints, a raw thumbnail block, and
 * a TwdNode graph written by BinaryFormatter with XnaSurrogateSelector. The header holds the
 * thumbnail length followed by the constants 1002, 616 and 20120808. UsingWriteStream produces
 * that layout, and UsingReadStream skips header and thumbnail to deserialize the object.
 * MakeLoadingData returns only the thumbnail bytes for preview. RemakeFolderData finds files whose
 * header lacks the constants and rewrites them, either straight from their stored thumbnail or by
 * loading them into the editor and saving again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Interface;

namespace DesignDoll
{
    class TwdThumbnail
    {
        /// <summary>
        /// Shared across calls: a thumbnail passed to UsingWriteStream stays here and is reused by
        /// later calls that pass none.
        /// </summary>
        public static byte[] thumbnailData=null;

        //--パス指定によるストリーム書き込みと読み込みと破損修復---------------------------------------
        //用途：TWDファイルから設定ファイルだけやサムネイルだけを修正したい時用の機能
        //用途：ファイルを開く時に書き込み禁止で開いて、読み込みを行ったままにして使用したい時用

        //アンドゥ、リドゥの記録を一切取らない。
        public static void UsingWriteStream(TwdNode node, String path, byte[] setthumbnail = null)
        {
            // The thumbnail is taken out of the node before it is serialized, so it is written
            // only once, in the raw block ahead of the node.
            if (setthumbnail != null)//サムネイルを与えた時
            {
                //セットされたサムネイル
                thumbnailData = setthumbnail;
                node.thumbnail = null;
            }

            //デフォルトのデータ
            if (thumbnailData == null || thumbnailData.Length != 512 * 128 * 4)
            {
                // A missing or wrongly sized thumbnail is replaced by 512 × 128 × 4 = 262144 bytes
                // in which each group of four is 0, 0, 0, 0xFF.
                thumbnailData = new byte[512 * 128 * 4];
                for (int i = 0; i < thumbnailData.Length; i++)
                {
                    if ((i + 1) % 4 == 0)
                    {
                        thumbnailData[i] = 0xff;
                    }
                    else
                    {
                        thumbnailData[i] = 0;
                    }
                }
            }

            try
            {
                // FileMode.Create truncates an existing file, so a failure after this point can
                // leave it incomplete.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    BinaryWriter writer = new BinaryWriter(fs);

                    fs.Seek(0, SeekOrigin.Begin);

                    // The first int is a placeholder for the thumbnail length and is patched once
                    // the block has been written.
                    writer.Write(0);
                    writer.Write(1002);
                    writer.Write(616);
                    writer.Write(20120808);
                    writer.Write(thumbnailData);

                    long thumbnailEndPos = fs.Position;

                    fs.Seek(0, SeekOrigin.Begin);

                    // Stores the thumbnail block's length without the header: with the default
                    // data thumbnailEndPos is 16 + 262144 = 262160, so 262144 is written.
                    writer.Write((int)(thumbnailEndPos - 16));

                    fs.Seek(thumbnailEndPos, SeekOrigin.Begin);

                    BinaryFormatter formatter = new BinaryFormatter { SurrogateSelector = new XnaSurrogateSelector() };
                    // The node follows straight after the thumbnail, which is where
                    // UsingReadStream seeks with 16 + offset.
                    formatter.Serialize(fs, node);
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Errors are shown in a message box and not rethrown, so callers cannot tell that
                // the write failed.
                MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_administratorError);
            }
            catch (Exception e)
            {
                MyMessageBox.Show(MainWindow.window, e.Message);
            }
        }

        /// <summary>
        /// 読み込み専用読み込み
        /// </summary>
        public static bool UsingReadStream<T>(String path, ref T setObject)
        {
            // Returns false for files shorter than 16 bytes and for any exception, including a
            // failed cast to T; setObject is only assigned when deserialization and the cast both
            // succeed.
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    if (16 > fs.Length)
                    {
                        return false;
                    }

                    BinaryReader reader = new BinaryReader(fs);
                    fs.Seek(0, SeekOrigin.Begin);

                    int offset = reader.ReadInt32();
                    int readtype = reader.ReadInt32();
                    int readver = reader.ReadInt32();
                    int readsubver = reader.ReadInt32();

                    //バイナリフォーマットを実装
                    BinaryFormatter formatter = new BinaryFormatter { SurrogateSelector = new XnaSurrogateSelector() };
                    // The binder from MainWindow maps serialized type names to classes when the
                    // graph is read back.
                    formatter.Binder = new MainWindow.MyDeserializationBinder();// 逆シリアル化時のクラスの関連付け

                    // A file without all three constants is read as a bare BinaryFormatter stream
                    // starting at byte 0.
                    if (readtype == 1002 && readver == 616 && readsubver == 20120808)
                    {
                        fs.Seek(16 + offset, SeekOrigin.Begin);
                    }
                    else
                    {
                        fs.Seek(0, SeekOrigin.Begin);
                    }

                    setObject = (T)formatter.Deserialize(fs);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns null unless the header carries all three constants, then reads offset bytes of
        /// thumbnail data. BinaryReader.ReadBytes returns fewer bytes if the file ends early, so
        /// byteData can be shorter than offset. Any exception also gives null.
        /// </summary>
        public static PreviewWindow.LoadingData MakeLoadingData(String path )
        {
            PreviewWindow.LoadingData data=new PreviewWindow.LoadingData();
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    if (16 > fs.Length)
                    {
                        return null;//ファイルが認められない
                    }

                    BinaryReader reader = new BinaryReader(fs);
                    fs.Seek(0, SeekOrigin.Begin);

                    int offset = reader.ReadInt32();
                    int readtype = reader.ReadInt32();
                    if (readtype != 1002)
                    {
                        return null;//ファイルが認められない
                    }
                    int readver = reader.ReadInt32();
                    if (readver != 616)
                    {
                        return null;//ファイルが認められない
                    }
                    int readsubver = reader.ReadInt32();
                    if (readsubver != 20120808)
                    {
                        return null;//ファイルが認められない
                    }

                    data.byteData = reader.ReadBytes(offset);
                    data.WithoutExtensionName = Path.GetFileNameWithoutExtension(path);
                    data.path = path;
                }
            }
            catch
            {
                return null;//ファイルの読み込みに失敗
            }

            return data;
        }

        //注意：フォルダが存在する前提で使われる前提の機能
        public static void RemakeFolderData(List<FileInfo> fileList)
        {
            // Without a valid licence it shows a message and returns before touching any file;
            // otherwise MainWindow.timer is stopped for the whole pass and started again
            // afterwards.
            if (!Licence.Check())
            {
                MyMessageBox.Show(MainWindow.window, Interface.Properties.Resources.message_trialError3);
                //意味のない処理はスルー
                return;
            }

            bool defaultModelFlg = false;

            MainWindow.timer.Stop();

            try
            {
                foreach (FileInfo file in fileList)
                {
                    using (FileStream fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read))
                    {
                        bool mistakeFileFlg = true;
                        // Files of 16 bytes or less are never read and count as needing a rebuild,
                        // as does any file whose header lacks one of the constants.
                        if (16 < fs.Length)//16以下は100%壊れたファイルなのでチェックしない
                        {
                            BinaryReader reader = new BinaryReader(fs);
                            int offset = reader.ReadInt32();
                            int readtype = reader.ReadInt32();
                            int readver = reader.ReadInt32();
                            int readsubver = reader.ReadInt32();
                            if (readtype == 1002 && readver == 616 && readsubver == 20120808)
                            {
                                mistakeFileFlg = false;//壊れていない。改築の機能を使わない
                            }
                        }
                        if (mistakeFileFlg == false) continue;//壊れているフォルダじゃない
                    }

                    //誤ったファイルが切り替わる予想前にバックアップを作る
                    File.Copy(file.FullName, Path.ChangeExtension(file.FullName, ".bak"), true);

                    // By this point a .bak copy sits next to the file, overwriting any earlier
                    // one.
                    TwdNode node = null;

                    // The node is read with MainWindow.UsingReadStream, not this class's method;
                    // files it leaves null are skipped.
                    MainWindow.UsingReadStream(file.FullName, ref node);
                    if (node == null) continue;//読み込めないファイルは飛ばす

                    //サムネイルを使うかの分かれ道
                    if (node.thumbnail != null)
                    {
                        //サムネイルバイナリが読める時
                        //少し時間がかかるけど無理やり復旧
                        UsingWriteStream(node, file.FullName, node.thumbnail);
                    }
                    else
                    {
                        //サムネイルが読めない時
                        //デフォルトモデルに行きます
                        defaultModelFlg = true;
                        // Without a thumbnail, this clears whatever is open in the editor and
                        // loads the node as its only object. It then clears undo history,
                        // refreshes the property window once with OneUpdateMorphSuccessFlg set,
                        // and lets Twd.Save write the file back to the same path.
                        Twd.SoftwereClear();
                        Twd.AddObject(node, true, true, true, true, false);
                        PropertyWindowAdmin.SelectPropertyWindowAllChanged();
                        Twd.UsingFileName = file.FullName;//保存ファイル名をセット
                        Twd.AllDataChangeFlg = false;

                        UndoAdmin.ClearAllUndoData();//履歴をクリア
                        PropertyWindowAdmin.OneUpdateMorphSuccessFlg = true;
                        PropertyWindowAdmin.Update();//一度画像を無理やり更新。成功するまで繰り返し
                        PropertyWindowAdmin.OneUpdateMorphSuccessFlg = false;

                        PropertyWindowAdmin.ChangePropertyWindow();
                        Twd.Save(Twd.SaveType.save,false);//保存
                    }
                }
            }
            catch
            {

            }

            // The empty catch above ends the loop at the first exception, and control still
            // reaches here so the timer restarts.
            MainWindow.timer.Start();

            //全ての壊れたファイルが修復した時
            if (defaultModelFlg)
            {
                // Runs only if at least one file went through the editor, which left that file
                // loaded as the current document.
                Twd.NewFile(MainWindow.window, true);
            }
        }

    }
}
