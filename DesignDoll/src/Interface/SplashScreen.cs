using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Interface
{
    /// <summary>
    /// 読み込み時のスプラッシュ
    /// UIスレッドが起動処理で塞がっているので、表示の更新はその場で描画する
    /// </summary>
    public class SplashScreen : Form
    {
        /// <summary>
        /// 著作権表示の終わりの年（ビルドの年）
        /// </summary>
        public static readonly int year = File.GetLastWriteTime(typeof(SplashScreen).Assembly.Location).Year;

        private Label progressLabel;

        /// <param name="backgroundImage">背景画像のファイル名（Content と同じくソースには含まれない）</param>
        public SplashScreen(string backgroundImage = "")
        {
            if (File.Exists(backgroundImage)) BackgroundImage = Image.FromFile(backgroundImage);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(400, 120);
            BackColor = Color.FromArgb(64, 64, 64);
            ForeColor = Color.White;

            Label titleLabel = new Label();
            titleLabel.Text = "DesignDoll" + "\n" + "Copyright 2011-" + year + " Telvarix. All Rights Reserved.";
            titleLabel.Dock = DockStyle.Fill;
            titleLabel.TextAlign = ContentAlignment.MiddleCenter;

            progressLabel = new Label();
            progressLabel.Dock = DockStyle.Bottom;
            progressLabel.Height = 24;

            Controls.Add(titleLabel);
            Controls.Add(progressLabel);
        }

        /// <summary>
        /// 起動処理の進み具合
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ProgressMsg
        {
            get { return progressLabel.Text; }
            set
            {
                progressLabel.Text = value;
                progressLabel.Refresh();
            }
        }
    }
}
