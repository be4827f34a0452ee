using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Interface
{
    public class MouseHookHitTester
{
        private IntPtr targetHandle;
        private UIElement targetElement;

    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "WindowFromPoint", CharSet = System.Runtime.InteropServices.CharSet.Auto, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    public static extern IntPtr WindowFromPoint(int x,int y);

    public MouseHookHitTester(UIElement hitTestTarget)
    {
        targetElement = hitTestTarget;
        var source = (HwndSource)PresentationSource.FromVisual(hitTestTarget );
        this.targetHandle = source.Handle;
    }

    public bool Test(Point screenPoint, bool windowTopMost = false)
    {
        Point clientPoint = targetElement.PointFromScreen(screenPoint);
        DependencyObject source = targetElement.InputHitTest(clientPoint) as DependencyObject;

        if (source != null)
        {
            if(windowTopMost)return (source == this.targetElement);
            IntPtr point=WindowFromPoint((int)screenPoint.X,(int)screenPoint.Y);
            return point == this.targetHandle;
        }
        return false;
    }
}
}
