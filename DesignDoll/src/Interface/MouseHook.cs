using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;

namespace Interface
{
    public class MouseHook
    {
        private const int WH_MOUSE_LL = 14;
        public const int WM_LBUTTONDOWN = 0x201;
        public const int WM_LBUTTONUP = 0x202;
        public const int WM_RBUTTONDOWN = 0x204;
        public const int WM_RBUTTONUP = 0x205;
        public const int WM_MBUTTONDOWN = 0x207;
        public const int WM_MBUTTONUP = 0x208;
        public const int WM_MBUTTONDBLCLK = 0x209;
        public const int WM_MOUSEMOVE = 0x200;
        public const int WM_MOUSEWHEEL = 0x20A;

        [StructLayout(LayoutKind.Sequential)]
        public class MousePoint
        {
            public int x;
            public int y;
        }

        public delegate void HookProc(int x,int y,int wParam);
        private static HookProc _hookProcHolder;

        private static HookProcLL _hookProcLLHolder = MouseHookProc;
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr HookProcLL(int nCode, IntPtr wParam, ref MouseHookStructLL lParam); 
 
        [StructLayout(LayoutKind.Sequential)] 
        public struct MouseHookStructLL
        {
            public MousePoint pt;
            public int mouseData;
            public int flags;
            public int time;
            public IntPtr dwExtraInfo;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto,CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint="SetWindowsHookEx")]
        private static extern IntPtr SetWindowsHookEx(int idHook,HookProcLL lpfn,IntPtr hInstance,int threadId);      
            //除去（アンフック） 
        [DllImport("user32.dll", CharSet = CharSet.Auto,CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint="UnhookWindowsHookEx")]
        private static extern bool UnhookWindowsHookEx(IntPtr hHook); 
        [DllImport("user32.dll", CharSet = CharSet.Auto,CallingConvention=System.Runtime.InteropServices.CallingConvention.StdCall,EntryPoint="CallNextHookEx")]  
        private static extern IntPtr CallNextHookEx(IntPtr hHook,int nCode,IntPtr wParam,ref MouseHookStructLL lParam);  
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)] 
        private static extern IntPtr GetModuleHandle(string lpModuleName); 

        static private IntPtr _hHook = IntPtr.Zero;

        //フック登録
        public static void Hook(HookProc proc)
        {
            _hookProcHolder = proc;
            using (Process process = Process.GetCurrentProcess())
            {
                using (ProcessModule module = process.MainModule)
                {
                    _hHook = SetWindowsHookEx(WH_MOUSE_LL,_hookProcLLHolder,GetModuleHandle(module.ModuleName), 0);
                }
            }
            if (_hHook == IntPtr.Zero)
            {
                throw new Exception();
            }
        }

        //フック解除
        public static void UnHook()
        {
            try
            {
                if (_hHook != IntPtr.Zero)
                {
                    UnhookWindowsHookEx(_hHook);
                }
            }
            catch
            {
            }
            _hHook = IntPtr.Zero;
        }

        //Mouseフックプロンシージャ
        private static IntPtr MouseHookProc(int nCode, IntPtr wParam, ref MouseHookStructLL lParam) 
        {
            if (nCode >= 0)
            {
                 _hookProcHolder(lParam.pt.x, lParam.pt.y, (int)wParam);
            } 
            return CallNextHookEx(_hHook,nCode,wParam,ref lParam); 
        } 
    }
}
