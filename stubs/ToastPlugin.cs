// Stand-in for the Android toast plug-in: a toast is one line on standard output.
using System;

namespace ToastPlugin
{
    public static class ToastHelper
    {
        public static void ShowToast(string text)
        {
            Console.WriteLine(text);
        }
    }
}
