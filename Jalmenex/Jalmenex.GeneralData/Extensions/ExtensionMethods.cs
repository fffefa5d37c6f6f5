using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Jalmenex.GeneralData.Extensions
{
    /// <summary>
    /// Методы расширения.
    /// </summary>
    public static class ExtensionMethods
    {
        /// <summary>
        /// Ищет элемент типа <typeparamref name="T"/>, начиная с самого элемента и вверх по дереву.
        /// </summary>
        /// <typeparam name="T">Тип искомого элемента.</typeparam>
        /// <param name="child">Элемент, с которого начинается поиск.</param>
        /// <returns>Найденный элемент или <see langword="null"/>.</returns>
        public static T FindParent<T>(this DependencyObject child)
            where T : DependencyObject
        {
            var current = child;
            while (current != null && !(current is T))
            {
                current = current is Visual || current is Visual3D
                    ? VisualTreeHelper.GetParent(current)
                    : LogicalTreeHelper.GetParent(current);
            }

            return (T)current;
        }

        /// <summary>
        /// Удаляет из коллекции все элементы, удовлетворяющие условию.
        /// </summary>
        /// <typeparam name="T">Тип элементов.</typeparam>
        /// <param name="collection">Коллекция.</param>
        /// <param name="predicate">Условие удаления.</param>
        public static void Clear<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            foreach (var item in collection.Where(predicate).ToList())
            {
                collection.Remove(item);
            }
        }

        /// <summary>
        /// Показывает окно как модальный диалог с указанным владельцем.
        /// </summary>
        /// <param name="window">Окно.</param>
        /// <param name="owner">Окно-владелец.</param>
        /// <returns>Результат диалога.</returns>
        public static bool? ShowDialog(this IWindow window, Window owner)
        {
            window.Owner = owner;
            return window.ShowDialog();
        }
    }
}
