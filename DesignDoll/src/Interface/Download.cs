/*
 * Assigning a code string to the static DAnumber property downloads an object and adds it through
 * Twd.AddObject. The setter strips spaces from the code and then runs four checks in order: the
 * code's shape, the licence, a five-second cooldown since the last download, and the stored
 * software ID. Each failing check stops the download, and every check except the code's shape
 * shows a message box. It then POSTs a multipart form with an auth ID, the software ID and the
 * code. The response is deserialized into a TwdNode, and that node's objects are renamed to the
 * code. The last download time is saved whenever the checks pass, even if the request fails.
 */
using System.IO;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;

namespace Interface
{
    class Download
    {
        /// <summary>ダウンロード先のURL</summary>
        static string DownloadURL = "http://downloads.example/download.php";

        /// <summary>
        /// Reading always yields an empty string; only assignment does work.
        /// </summary>
        public static string DAnumber
        {
            get
            {
                return "";
            }
            set
            {//ダウンロード

                //空欄や不正文字チェック
                if (value == null)
                    return;
                // Both ASCII and full-width spaces are removed, so a typed code like "DA 12 3"
                // becomes "DA123".
                value = value.Replace(" ", "");
                value = value.Replace("　", "");
                // After stripping, the code must be 3 to 30 characters long and begin with "DA". A
                // code of just "DA" (length 2) is dropped without any message.
                if (value.Length < 3 || value.Length > 30)
                    return;

                if (value.Substring(0, 2) != "DA")
                    return;

                //体験期間
                if (!(Licence.Check()))
                {
                    MyMessageBox.Show(MainWindow.window,
                        string.Format(Properties.Resources.message_trialError1, Properties.Resources.string_dollAtelier), false);
                    return;
                }

                //ダウンロードリンク作成直後にリンクが押されて重くなるのを防止
                if ((System.DateTime.Now - Properties.Settings.Default.FinalDownloadDate).TotalSeconds < 5)
                {
                    // Reached when the previous recorded download ended less than 5 seconds ago,
                    // for example 3.2 seconds earlier.
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_DAError2, false);
                    return;
                }

                //ソフトウエアIDのチェック
                if (Properties.Settings.Default.SoftwareID == "" ||
                    Properties.Settings.Default.SoftwareID.Length != 25
                    || !Properties.Settings.Default.SoftwareIDMakeFlg)
                {
                    // Shown when the stored ID is empty, is not exactly 25 characters long, or its
                    // made flag is false.
                    MyMessageBox.Show(MainWindow.window,
                        Properties.Resources.message_softwareIDError3, false);
                    return;
                }

                try
                {

                    //パラメータファイルにデータをセットする
                    System.Text.Encoding enc = Encoding.UTF8;
                    System.Random r = new System.Random();
                    // The random number is written as decimal text both in the Content-Type header
                    // and in the body's boundary lines.
                    ulong boundary = (ulong)r.Next(System.Int32.MinValue, System.Int32.MaxValue);

                    WebRequest wr = System.Net.WebRequest.Create(DownloadURL);
                    wr.Method = "POST";
                    wr.ContentType = "multipart/form-data; boundary=" + boundary;
                    ((HttpWebRequest)wr).UserAgent = "DesignDoll-NetworkSystemClient";
                    // The body holds three form fields, authID, softID and DAnumber. Each field is
                    // preceded by a boundary line and has a blank line after its header. The code
                    // sent is the space-stripped value.
                    string s = "";
                    s += "--" + boundary + "\r\n";
                    s += "Content-Disposition: form-data; name=\"authID\"\r\n\r\n";
                    s += SoftwareID.MakeAuthID() + "\r\n";
                    s += "--" + boundary + "\r\n";
                    s += "Content-Disposition: form-data; name=\"softID\"\r\n\r\n";
                    s += Properties.Settings.Default.SoftwareID + "\r\n";
                    s += "--" + boundary + "\r\n";
                    s += "Content-Disposition: form-data; name=\"DAnumber\"\r\n\r\n";
                    s += value + "\r\n";
                    s += "--" + boundary;

                    // The whole body is encoded as UTF-8 in one step, and the using block closes
                    // the request stream before the response is requested.
                    byte[] datas = enc.GetBytes(s);

                    using (System.IO.Stream stream = wr.GetRequestStream())
                    {
                        stream.Write(datas, 0, datas.Length);
                    }

                    WebResponse response = wr.GetResponse();
                    System.IO.Stream st = response.GetResponseStream();

                    // The response stream is read as a binary-serialized TwdNode, with types
                    // resolved through the given surrogate selector and binder.
                    BinaryFormatter bf = new BinaryFormatter { SurrogateSelector = new DesignDoll.XnaSurrogateSelector() };
                    bf.Binder = new MainWindow.MyDeserializationBinder();
                    DesignDoll.TwdNode twdn = (DesignDoll.TwdNode)bf.Deserialize(st);

                    //オブジェクト名を設定
                    foreach (DesignDoll.TwdObjectNode o in twdn.ObjetList)
                    {
                        // Every object in the downloaded node takes the code as its name, for
                        // example "DA123".
                        o.ObjectName = value;
                    }

                    DesignDoll.Twd.AddObject(twdn,
                        false, false, false, false, true);

                    st.Close();
                }
                catch
                {
                    // Any failure in building the request, sending it, reading the response or
                    // adding the node ends here with one generic message.
                    MyMessageBox.Show(MainWindow.window, Properties.Resources.message_DAError1, false);
                }

                // Runs after both success and failure and starts the 5-second cooldown checked
                // above. The early returns before the try leave the saved time unchanged.
                Properties.Settings.Default.FinalDownloadDate = System.DateTime.Now;
                Properties.Settings.Default.Save();
            }
        }
    }
}
