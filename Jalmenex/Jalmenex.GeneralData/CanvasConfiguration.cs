using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Схема конфигурации программируемого реле: поле с маркерами параметров.
    /// </summary>
    public class CanvasConfiguration : Canvas
    {
        /// <summary>
        /// Идентификатор свойства <see cref="SelectedParameter"/>.
        /// </summary>
        public static readonly DependencyProperty SelectedParameterProperty = DependencyProperty.Register(
            "SelectedParameter", typeof(ParameterViewModel), typeof(CanvasConfiguration),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Возвращает или устанавливает параметр, выбранный на одном из маркеров.
        /// </summary>
        public ParameterViewModel SelectedParameter
        {
            get { return (ParameterViewModel)this.GetValue(SelectedParameterProperty); }
            set { this.SetValue(SelectedParameterProperty, value); }
        }

        /// <summary>
        /// Удаляет все маркеры со схемы.
        /// </summary>
        public void Reset()
        {
            foreach (var marker in this.Children.OfType<Marker>().ToList())
            {
                this.Children.Remove(marker);
            }
        }

        /// <summary>
        /// Ставит на схему новый маркер и привязывает к нему параметр.
        /// </summary>
        /// <param name="point">Положение маркера.</param>
        /// <param name="parameter">Параметр.</param>
        /// <returns>Новый маркер.</returns>
        public Marker InsertMarker(Point point, ParameterViewModel parameter)
        {
            var marker = new Marker { Location = point };
            SetLeft(marker, point.X);
            SetTop(marker, point.Y);
            marker.SetBinding(Marker.SelectedParameterProperty, new Binding("SelectedParameter") { Source = this, Mode = BindingMode.OneWayToSource });
            this.Children.Add(marker);
            parameter.VisualObject = marker;
            marker.Parameters.Add(parameter);
            return marker;
        }

        /// <summary>
        /// Отвязывает параметр от его маркера. Если это последний параметр маркера, спрашивает <paramref name="onLast"/>:
        /// при <see langword="true"/> опустевший маркер удаляется со схемы, иначе параметр остается привязанным.
        /// </summary>
        /// <param name="parameter">Параметр.</param>
        /// <param name="onLast">Вызывается перед удалением опустевшего маркера.</param>
        public void Unlinked(ParameterViewModel parameter, Func<bool> onLast)
        {
            var marker = parameter.VisualObject;
            if (marker == null)
            {
                return;
            }

            var isLast = marker.Parameters.Count == 1 && marker.Parameters.Contains(parameter);
            if (isLast && !onLast())
            {
                return;
            }

            marker.Parameters.Remove(parameter);
            parameter.VisualObject = null;
            if (isLast)
            {
                this.Children.Remove(marker);
            }
        }
    }
}
