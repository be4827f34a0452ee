namespace Interface
{
    /// <summary>
    /// ウィンドウタイトルに短いメッセージを点滅表示する
    /// タイトルそのもの（ファイル名）はTwdが書き換えるので、それを残したまま前にメッセージを付ける
    /// </summary>
    public static class TitleText
    {
        //点滅の周期(ms)
        public const long BlinkInterval = 500;

        private static string blinkText = "";
        private static long blinkTime;
        private static long elapsedTime;

        //メッセージのないタイトルと、最後に書いたタイトル
        private static string baseTitle;
        private static string shownTitle;

        /// <summary>
        /// メッセージをtime(ms)の間点滅表示する
        /// </summary>
        public static void SetBlinkText(string text, int time)
        {
            blinkText = text;
            blinkTime = time;
            elapsedTime = 0;
        }

        /// <summary>
        /// タイマーから毎回呼ばれる（elapsedは前回からのms）
        /// </summary>
        public static void Update(long elapsed)
        {
            if (MainWindow.window == null) return;
            if (shownTitle == null && elapsedTime >= blinkTime) return;

            //他で書き換えられていたらそれを元のタイトルにする
            if (MainWindow.window.Title != shownTitle) baseTitle = MainWindow.window.Title;

            elapsedTime += elapsed;
            shownTitle = MakeTitle(baseTitle, blinkText, elapsedTime, blinkTime);
            MainWindow.window.Title = shownTitle;
            if (elapsedTime >= blinkTime) shownTitle = null;
        }

        /// <summary>
        /// 表示開始からelapsed(ms)経った時のタイトル（点灯中はメッセージ付き、消灯中と終了後は元のタイトル）
        /// </summary>
        public static string MakeTitle(string title, string text, long elapsed, long time)
        {
            if (elapsed >= time || (elapsed / BlinkInterval) % 2 == 1) return title;
            return text + " - " + title;
        }
    }
}
