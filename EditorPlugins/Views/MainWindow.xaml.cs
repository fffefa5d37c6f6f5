using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EditorPlugins.ViewModels;
using Jalmenex.GeneralData;

namespace EditorPlugins.Views
{
    /// <summary>
    /// Главное окно редактора проектов.
    /// </summary>
    public partial class MainWindow : IWindow, IView
    {
        /// <summary>
        /// Идентификатор присоединенного свойства InlineMarkup: текст со встроенной разметкой XAML (Run, Span, Bold, LineBreak, Hyperlink) для <see cref="TextBlock"/>.
        /// </summary>
        public static readonly DependencyProperty InlineMarkupProperty = DependencyProperty.RegisterAttached(
            "InlineMarkup", typeof(string), typeof(MainWindow), new PropertyMetadata(null, OnInlineMarkupChanged));

        /// <summary>
        /// Точка нажатия мыши на экспортируемом свойстве (начало перетаскивания).
        /// </summary>
        private Point dragStart;

        /// <summary>
        /// Инициализирует главное окно.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Возвращает текст со встроенной разметкой элемента.
        /// </summary>
        /// <param name="obj">Элемент.</param>
        /// <returns>Текст со встроенной разметкой.</returns>
        public static string GetInlineMarkup(DependencyObject obj)
        {
            return (string)obj.GetValue(InlineMarkupProperty);
        }

        /// <summary>
        /// Устанавливает текст со встроенной разметкой элементу.
        /// </summary>
        /// <param name="obj">Элемент.</param>
        /// <param name="value">Текст со встроенной разметкой.</param>
        public static void SetInlineMarkup(DependencyObject obj, string value)
        {
            obj.SetValue(InlineMarkupProperty, value);
        }

        // Ссылки разметки связываются с моделью через наследуемый DataContext блока текста.
        private static void OnInlineMarkupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property may only be attached to a TextBlock; any other element makes this cast
            // throw.
            var textBlock = (TextBlock)d;
            var markup = (string)e.NewValue;
            // Null or empty markup clears the existing inlines instead of being parsed.
            if (string.IsNullOrEmpty(markup))
            {
                textBlock.Inlines.Clear();
                return;
            }

            MessageBoxEx.SetInlineText(textBlock, markup);
        }

        private MainWindowViewModel ViewModel
        {
            // DataContext must be a MainWindowViewModel that also implements IDropHandler, because
            // the drag handlers cast it.
            get { return (MainWindowViewModel)DataContext; }
        }

        private void OnCanvasDrop(object sender, DragEventArgs e)
        {
            // The drop is marked handled only when the view model returns true.
            e.Handled = ((IDropHandler)ViewModel).Drop(e.Data, e);
        }

        private void OnCanvasDragOver(object sender, DragEventArgs e)
        {
            // Only PropertyViewModel data, the format used when dragging starts below, may be
            // dropped; other data shows no effect before the view model sees it.
            if (!e.Data.GetDataPresent(typeof(PropertyViewModel)))
            {
                e.Effects = DragDropEffects.None;
            }

            ((IDropHandler)ViewModel).DragOver(e);
            e.Handled = true;
        }

        private void OnCanvasDragLeave(object sender, DragEventArgs e)
        {
            ((IDropHandler)ViewModel).DragLeave(e);
        }

        private void OnPropertyMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Remembered so the move handler can measure the drag distance from the press.
            dragStart = e.GetPosition(this);
        }

        // Начинает перетаскивание экспортируемого свойства на схему, когда мышь с нажатой кнопкой сдвинулась.
        private void OnPropertyMouseMove(object sender, MouseEventArgs e)
        {
            var element = (FrameworkElement)sender;
            var property = element.DataContext as PropertyViewModel;
            var offset = e.GetPosition(this) - dragStart;
            // Dragging needs the left button held, a property not already bound to a parameter,
            // and movement past the system minimum drag distance on at least one axis.
            if (e.LeftButton != MouseButtonState.Pressed || property == null || property.IsUsed ||
                (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            // DoDragDrop blocks until the drop finishes; the payload key matches the format
            // checked in OnCanvasDragOver.
            DragDrop.DoDragDrop(element, new DataObject(typeof(PropertyViewModel), property), DragDropEffects.Copy);
        }

        // В режиме одной раскрытой группы сворачивает остальные группы свойств.
        private void OnPropertyGroupExpanded(object sender, RoutedEventArgs e)
        {
            var expanded = ((FrameworkElement)sender).DataContext;
            if (!ViewModel.IsSinglePropertyItem)
            {
                return;
            }

            foreach (var item in ViewModel.ViewModelConfig.PropertiesExport)
            {
                // Items are compared by reference with the DataContext of the expanded group, so
                // only that group stays open.
                if (!ReferenceEquals(item, expanded))
                {
                    item.IsExpanded = false;
                }
            }
        }

        private void OnParameterNameChanged(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            ViewModel.IsModified = true;
        }

        // Применяет введенное значение параметра (при потере фокуса или по Enter): текст переводится в тип значения параметра.
        private void OnAplyValue(object sender, RoutedEventArgs e)
        {
            var textBox = (TextBox)sender;
            var parameter = (ParameterViewModel)textBox.DataContext;
            // The text is parsed with the culture of the box's language, so decimal separators
            // follow that culture.
            parameter.PreviousValue = parameter.ParseValue(textBox.Text, textBox.Language.GetSpecificCulture());
            // Applying only on a changed value avoids a redundant apply each time focus leaves the
            // box.
            if (!Equals(parameter.PreviousValue, parameter.Parameter.Value))
            {
                parameter.AplyValue();
            }
        }

        private void OnValueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Enter applies the value the same way as losing focus.
                OnAplyValue(sender, e);
            }
        }
    }
}
