/*
 * Stores shortcut bindings for commands, shows them on WPF menu items, and polls the keyboard each
 * frame. MyShortCutKey keeps a fixed default MyKeyPair and an optional user pair; Keys returns the
 * user pair when one is set. Whenever the active pair changes, the command and its gesture text
 * are pushed to every connected MenuItem. A MyKeyPair holds up to two MyKey entries, each enabled
 * by its own flag, and a MyKey matches input only when the modifiers are exactly equal.
 * KeyboardInfo.Update fills shared static fields from a keyboard snapshot and turns presses of the
 * numeric-pad plus and minus keys into a wheel-style zoom amount.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Interface
{
    #region "キーバインドを扱うクラス"

    /// <summary>
    /// ショートカットキー1つを表すクラス
    /// </summary>
    public class MyShortCutKey
    {
        // いじらないキーバインド
        private MyKeyPair defaultKey;
        // ユーザによって設定されたキーバインド
        private MyKeyPair settingKey;
        // 結びついている要素(メニューアイテムなど)
        private object[] ConnectElements;
        // コマンドキー
        public DelegateCommand command;

        /// <summary>
        /// The user binding wins over the default. Nothing shown here sets settingKey back to null,
        /// so once a user key is set the default stays hidden.
        /// </summary>
        public MyKeyPair Keys
        {
            get
            {
                if (settingKey == null) return defaultKey;
                else return settingKey;
            }
        }

        /// <summary>
        /// Elements that are not MenuItem are stored but ignored by UpdateMenuItem. The call at the
        /// end makes menus show the starting binding right away.
        /// </summary>
        public MyShortCutKey(MyKeyPair defaultKey, MyKeyPair settingKey, Action command, params object[] ConnectElements)
        {
            this.defaultKey = defaultKey;
            this.settingKey = settingKey;
            this.command = new DelegateCommand(command);
            this.ConnectElements = ConnectElements;
            UpdateMenuItem();
        }

        /// <summary>
        /// ユーザのキーバインドを設定するメソッド(nullの場合は何もしない)
        /// </summary>
        /// <param name="set"></param>
        public void ChangeKey(MyKeyPair set)
        {
            if (set == null) return;
            // The key is replaced and menus are refreshed only when the new pair differs. Passing
            // a pair equal to the current one does nothing.
            if (settingKey == null || !settingKey.Check(set))
            {
                settingKey = set;
                UpdateMenuItem();
            }
        }

        /// <summary>
        /// メニューアイテムを更新するメソッド
        /// </summary>
        private void UpdateMenuItem()
        {
            if (this.ConnectElements != null)
            {
                // メニューアイテム
                MenuItem menuItem;
                // 結びついている要素を一通り取り出す
                foreach (object item in this.ConnectElements)
                {
                    // The cast with as yields null for any other type, so mixed arrays are
                    // allowed.
                    menuItem = item as MenuItem;
                    // メニューアイテムのときには更新する
                    if (menuItem != null) this.SetCommand(menuItem);
                }
            }
        }
        /// <summary>
        /// メニューアイテムにショートカットキーの設定
        /// </summary>
        /// <param name="item"></param>
        public void SetCommand(MenuItem item)
        {
            // Every bound MenuItem shares this one DelegateCommand instance.
            item.Command = command;
            item.InputGestureText = this.getInputGestureText();
        }

        /// <summary>
        /// Key情報を文字列に直す
        /// </summary>
        /// <returns></returns>
        private string getInputGestureText()
        {
            MyKey keyStr = null;
            // Only one key is shown. When both keys are enabled, key1 wins, so a pair of Ctrl+S
            // and F2 displays as Ctrl+ followed by the UseKeys name for S.
            if (Keys.flg1) keyStr = Keys.key1;
            else if (Keys.flg2) keyStr = Keys.key2;

            // An empty pair with both flags false gives an empty gesture text.
            if (keyStr == null) return "";

            string str = ((UseKeys)keyStr.key).ToString();
            // Modifiers are matched as exact flag sets. A combination not listed here, such as
            // Ctrl+Alt, falls to default and shows the key name without any prefix.
            switch (keyStr.mod)
            {
                case ModifierKeys.Control:
                    return "Ctrl+" + str;
                case ModifierKeys.Alt:
                    return "Alt+" + str;
                case ModifierKeys.Shift:
                    return "Shift+" + str;
                case ModifierKeys.Control | ModifierKeys.Shift:
                    return "Ctrl+Shift+" + str;
                case ModifierKeys.Alt | ModifierKeys.Shift:
                    return "Alt+Shift+" + str;
                case ModifierKeys.None:
                default:
                    return str;
            }
        }
    }

    /// <summary>
    /// MyKeyの組を表すクラス
    /// </summary>
    [Serializable]
    public class MyKeyPair
    {
        public bool flg1;
        public MyKey key1;
        public bool flg2;
        public MyKey key2;

        public MyKeyPair()
        {
            this.flg1 = false;
            this.flg2 = false;
        }
        public MyKeyPair(MyKey key1)
        {
            this.flg1 = true;
            this.key1 = key1;
            this.flg2 = false;
        }
        public MyKeyPair(MyKey key1, MyKey key2)
        {
            this.flg1 = true;
            this.key1 = key1;
            this.flg2 = true;
            this.key2 = key2;
        }

        public MyKey getMyKey1()
        {
            if (flg1) return key1;
            else return null;
        }
        public MyKey getMyKey2()
        {
            if (flg2) return key2;
            else return null;
        }

        /// <summary>
        /// All four fields are compared, including a key stored under a false flag. Two pairs that
        /// both have flg2 false but different key2 values are therefore not equal.
        /// </summary>
        public bool Check(MyKeyPair comp)
        {
            return this.flg1 == comp.flg1 &&
                   this.flg2 == comp.flg2 &&
                   MyKey.Check(this.key1, comp.key1) &&
                   MyKey.Check(this.key2, comp.key2);
        }
    }

    /// <summary>
    /// Keyを表すクラス(keyのみの場合はmod = ModifierKeys.None)
    /// </summary>
    [Serializable]
    public class MyKey
    {
        public Key key;
        public ModifierKeys mod;

        public MyKey(Key key, ModifierKeys mod = ModifierKeys.None)
        {
            this.key = key;
            this.mod = mod;
        }

        /// <summary>
        /// キー情報がこのインスタンスと合っているかを判定するメソッド(KeyDown用)
        /// </summary>
        /// <param name="eKey"></param>
        /// <param name="eSystemKey"></param>
        /// <param name="keyboardModifiers"></param>
        /// <returns></returns>
        public bool Check(Key eKey, Key eSystemKey, ModifierKeys keyboardModifiers)
        {
            // Modifiers must match exactly, so Ctrl+Shift+S does not trigger a binding for Ctrl+S.
            if (this.mod != keyboardModifiers) return false;
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // that key is used instead.
            return key == (eKey == Key.System ? eSystemKey : eKey);
        }
        /// <summary>
        /// キー情報がこのインスタンスと合っているかを判定するメソッド(Update用)
        /// </summary>
        /// <param name="check"></param>
        /// <returns></returns>
        public bool Check(Key check)
        {
            // The modifiers are read from the live WPF keyboard state at call time instead of
            // coming from an event.
            return (this.mod == Keyboard.Modifiers) &&
                   (this.key == check);
        }

        public static bool Check(MyKey comp1, MyKey comp2)
        {
            // Two nulls count as equal, and one null with one non-null do not.
            if (comp1 == null || comp2 == null) return (comp1 == null && comp2 == null);
            return (comp1.mod == comp2.mod)
                && (comp1.key == comp2.key);
        }
    }
    #endregion

    #region "キーボードの情報を格納するクラス"
    /// <summary>
    /// キーボードの情報を格納するクラス
    /// </summary>
    public class KeyboardInfo
    {
        // キー入力の前のステート
        public static Microsoft.Xna.Framework.Input.KeyboardState KeyboardBeforeState;
        // キー入力の後のステート
        public static Microsoft.Xna.Framework.Input.KeyboardState KeyboardAfterState;
        // +-キーによるズーム量(ホイールの移動量と同じ単位)
        public static int KeyboardWheelDelta;
        // alt,ctrl,shiftキーの判定
        public static bool alt, ctrl, shift;
        // Escキーの判定(ウィンドウのUIが外れているかどうか)
        public static bool esc;


        /// <summary>
        /// 更新部分
        /// </summary>
        public static void Update()
        {
            // Despite its name, this field holds the current snapshot for this call.
            KeyboardBeforeState = Microsoft.Xna.Framework.Input.XnaWindowsInput.GetKeyboardState();

            // Only the left-hand modifier keys are checked, so right Alt, Ctrl and Shift leave
            // these flags false.
            alt = KeyboardBeforeState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftAlt);
            ctrl = KeyboardBeforeState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftControl);
            shift = KeyboardBeforeState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift);

            esc = KeyboardBeforeState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape);

            // マイナスキーを見ていて、押したら-240
            if (KeyboardBeforeState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Subtract) &&
                !KeyboardAfterState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Subtract)) KeyboardWheelDelta -= 240;
            // プラスキーを見ていて、押したら+240
            if (KeyboardBeforeState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Add) &&
                !KeyboardAfterState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Add)) KeyboardWheelDelta += 240;
            // The second read is kept as the previous state for the next call's edge check.
            KeyboardAfterState = Microsoft.Xna.Framework.Input.XnaWindowsInput.GetKeyboardState();
        }

    }
    #endregion
}
