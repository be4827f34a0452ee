using System;

namespace DesignDoll
{
    /// <summary>
    /// UC_TextBox・UC_Slider の入力文字列の判定（WPFに依存しない）
    /// </summary>
    public static class InputTextRule
    {
        /// <summary>
        /// 入力中の文字列textを確定値bindTextに書き戻してよいか
        /// 未編集・「複数の値」表示はそのまま、数値の欄には数値だけを確定する
        /// </summary>
        public static bool CanCommit(string bindText, string text, string multipleText)
        {
            bindText = bindText ?? "";
            text = text ?? "";
            if (text == bindText || text == multipleText)
            {
                return false;
            }

            double d;
            if (bindText == multipleText || double.TryParse(bindText, out d))
            {
                return double.TryParse(text, out d);
            }
            return true;
        }

        /// <summary>
        /// スライダー値の文字列（常に整数）
        /// 数値でなければ現在値、範囲外は範囲内に丸める
        /// </summary>
        public static string SliderText(string text, double current, double min, double max)
        {
            double d;
            if (!double.TryParse(text, out d) || double.IsNaN(d))
            {
                d = current;
            }
            d = Math.Max(min, Math.Min(max, d));
            return ((int)Math.Round(d, MidpointRounding.AwayFromZero)).ToString();
        }
    }
}
