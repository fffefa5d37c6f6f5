using System;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Вспомогательные методы для окон.
    /// </summary>
    public static class WindowHelper
    {
        /// <summary>
        /// Начинает изменение размера окна мышью за указанную границу (WM_SYSCOMMAND, SC_SIZE).
        /// </summary>
        /// <param name="hwnd">Дескриптор окна.</param>
        /// <param name="direction">Граница или угол окна.</param>
        public static void ResizeWindow(IntPtr hwnd, ResizeDirection direction)
        {
            NativeMethods.SendMessage(hwnd, NativeMethods.WM_SYSCOMMAND, (IntPtr)(NativeMethods.SC_SIZE + (int)direction), IntPtr.Zero);
        }
    }
}
