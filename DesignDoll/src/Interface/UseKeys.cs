using System.Windows.Input;

namespace Interface
{
    /// <summary>
    /// ショートカットに割り当てられるキー（値はKeyと同じ、名前は表示用）
    /// +-キーはズーム、Escは全画面解除に使うので含めない
    /// </summary>
    public enum UseKeys
    {
        Tab = Key.Tab,
        PageUp = Key.PageUp,
        PageDown = Key.PageDown,
        End = Key.End,
        Home = Key.Home,
        Left = Key.Left,
        Up = Key.Up,
        Right = Key.Right,
        Down = Key.Down,
        Insert = Key.Insert,
        Delete = Key.Delete,
        D0 = Key.D0, D1 = Key.D1, D2 = Key.D2, D3 = Key.D3, D4 = Key.D4,
        D5 = Key.D5, D6 = Key.D6, D7 = Key.D7, D8 = Key.D8, D9 = Key.D9,
        A = Key.A, B = Key.B, C = Key.C, D = Key.D, E = Key.E, F = Key.F, G = Key.G,
        H = Key.H, I = Key.I, J = Key.J, K = Key.K, L = Key.L, M = Key.M, N = Key.N,
        O = Key.O, P = Key.P, Q = Key.Q, R = Key.R, S = Key.S, T = Key.T, U = Key.U,
        V = Key.V, W = Key.W, X = Key.X, Y = Key.Y, Z = Key.Z,
        NumPad0 = Key.NumPad0, NumPad1 = Key.NumPad1, NumPad2 = Key.NumPad2, NumPad3 = Key.NumPad3, NumPad4 = Key.NumPad4,
        NumPad5 = Key.NumPad5, NumPad6 = Key.NumPad6, NumPad7 = Key.NumPad7, NumPad8 = Key.NumPad8, NumPad9 = Key.NumPad9,
        Multiply = Key.Multiply,
        Divide = Key.Divide,
        F1 = Key.F1, F2 = Key.F2, F3 = Key.F3, F4 = Key.F4, F5 = Key.F5, F6 = Key.F6,
        F7 = Key.F7, F8 = Key.F8, F9 = Key.F9, F10 = Key.F10, F11 = Key.F11, F12 = Key.F12,
        OemComma = Key.OemComma,
        OemPeriod = Key.OemPeriod,
    }
}
