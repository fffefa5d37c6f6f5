using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Функции Win32 и общие данные программ.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Ключ реестра с пользовательскими данными программ.
        /// </summary>
        public const string KeyUserData = @"HKEY_CURRENT_USER\Software\JALMENEX\EditorPlugins";

        /// <summary>
        /// Системная команда окна.
        /// </summary>
        internal const int WM_SYSCOMMAND = 0x0112;

        /// <summary>
        /// Системная команда изменения размера окна (к ней прибавляется <see cref="ResizeDirection"/>).
        /// </summary>
        internal const int SC_SIZE = 0xF000;

        /// <summary>
        /// Возвращает элементы списка для значений перечисления: текст — описание значения, <see cref="ComboBoxItem.Tag"/> — само значение.
        /// </summary>
        /// <param name="enumType">Тип перечисления.</param>
        /// <returns>Элементы списка.</returns>
        public static List<ComboBoxItem> GetComboBoxItems(Type enumType)
        {
            var items = new List<ComboBoxItem>();
            foreach (var value in Enum.GetValues(enumType))
            {
                var description = enumType.GetField(value.ToString()).GetCustomAttribute<DescriptionAttribute>();
                items.Add(new ComboBoxItem { Content = description != null ? description.Description : value.ToString(), Tag = value });
            }

            return items;
        }

        /// <summary>
        /// Посылает сообщение окну и ждет его обработки.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
