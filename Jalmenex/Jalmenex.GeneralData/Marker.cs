using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Графический объект на схеме конфигурации: точка с заголовком и списком привязанных к ней параметров.
    /// В двоичный раздел проекта записывает только положение, заголовок и идентификаторы параметров.
    /// </summary>
    [Serializable]
    public class Marker : Border, ISerializable
    {
        /// <summary>
        /// Идентификатор свойства <see cref="Title"/>.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(Marker), new FrameworkPropertyMetadata(string.Empty, (d, e) => ((Marker)d).OnModified()));

        /// <summary>
        /// Идентификатор свойства <see cref="SelectedParameter"/>.
        /// </summary>
        public static readonly DependencyProperty SelectedParameterProperty = DependencyProperty.Register(
            "SelectedParameter", typeof(ParameterViewModel), typeof(Marker));

        /// <summary>
        /// Идентификаторы параметров, прочитанные из проекта и еще не добавленные в <see cref="Parameters"/>.
        /// </summary>
        private readonly List<int> parameterIds = new List<int>();

        private readonly TextBox titleBox;
        private Point dragOffset;
        private bool isMoved;
        private bool isReadOnlyMode;

        /// <summary>
        /// Создает маркер.
        /// </summary>
        public Marker()
        {
            this.Parameters = new ObservableCollection<ParameterViewModel>();
            this.Parameters.CollectionChanged += this.OnParametersChanged;

            this.Background = new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xE0));
            this.BorderBrush = Brushes.SteelBlue;
            this.BorderThickness = new Thickness(1);
            this.CornerRadius = new CornerRadius(3);
            this.Padding = new Thickness(2);

            this.titleBox = new TextBox { MinWidth = 60, FontWeight = FontWeights.Bold };
            this.titleBox.SetBinding(TextBox.TextProperty, new Binding("Title") { Source = this, Mode = BindingMode.TwoWay });

            var pin = new Ellipse { Width = 8, Height = 8, Fill = Brushes.Red, Margin = new Thickness(0, 0, 4, 0), Cursor = Cursors.SizeAll };
            var header = new DockPanel();
            DockPanel.SetDock(pin, Dock.Left);
            header.Children.Add(pin);
            header.Children.Add(this.titleBox);

            var list = new ListBox { ItemsSource = this.Parameters, DisplayMemberPath = "Parameter.Name", BorderThickness = new Thickness(0), Background = Brushes.Transparent };
            list.SelectionChanged += (s, e) => this.SetCurrentValue(SelectedParameterProperty, list.SelectedItem);

            var panel = new StackPanel();
            panel.Children.Add(header);
            panel.Children.Add(list);
            this.Child = panel;

            this.MouseLeftButtonDown += this.OnDragStart;
            this.MouseMove += this.OnDragMove;
            this.MouseLeftButtonUp += this.OnDragEnd;
        }

        /// <summary>
        /// Восстанавливает маркер из двоичного раздела проекта.
        /// </summary>
        /// <param name="info">Данные сериализации.</param>
        /// <param name="context">Контекст сериализации.</param>
        protected Marker(SerializationInfo info, StreamingContext context)
            : this()
        {
            this.Location = new Point(info.GetDouble("X"), info.GetDouble("Y"));
            this.Title = info.GetString("Title");
            this.parameterIds.AddRange((int[])info.GetValue("Parameters", typeof(int[])));
        }

        /// <summary>
        /// Происходит, когда маркер перемещен или переименован или от него отвязан параметр.
        /// </summary>
        public event EventHandler Modified;

        /// <summary>
        /// Возвращает или устанавливает положение маркера на схеме.
        /// </summary>
        public Point Location { get; set; }

        /// <summary>
        /// Возвращает или устанавливает заголовок маркера.
        /// </summary>
        public string Title
        {
            get { return (string)this.GetValue(TitleProperty); }
            set { this.SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// Возвращает или устанавливает параметр, выбранный в списке маркера.
        /// </summary>
        public ParameterViewModel SelectedParameter
        {
            get { return (ParameterViewModel)this.GetValue(SelectedParameterProperty); }
            set { this.SetValue(SelectedParameterProperty, value); }
        }

        /// <summary>
        /// Возвращает параметры, привязанные к маркеру.
        /// </summary>
        public ObservableCollection<ParameterViewModel> Parameters { get; }

        /// <summary>
        /// Возвращает или устанавливает режим только для чтения: маркер нельзя перемещать и переименовывать.
        /// </summary>
        public bool IsReadOnlyMode
        {
            get
            {
                return this.isReadOnlyMode;
            }

            set
            {
                this.isReadOnlyMode = value;
                this.titleBox.IsReadOnly = value;
            }
        }

        /// <summary>
        /// Проверяет, привязан ли к маркеру параметр с идентификатором <paramref name="id"/>.
        /// </summary>
        /// <param name="id">Идентификатор параметра.</param>
        /// <returns>Значение <see langword="true"/>, если параметр привязан.</returns>
        public bool ExistParameter(int id)
        {
            return this.parameterIds.Contains(id) || this.Parameters.Any(item => item.Id == id);
        }

        /// <summary>
        /// Записывает положение, заголовок и идентификаторы параметров маркера (и прочитанные, еще не добавленные в <see cref="Parameters"/>).
        /// </summary>
        /// <param name="info">Данные сериализации.</param>
        /// <param name="context">Контекст сериализации.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("X", this.Location.X);
            info.AddValue("Y", this.Location.Y);
            info.AddValue("Title", this.Title);
            info.AddValue("Parameters", this.parameterIds.Concat(this.Parameters.Select(item => item.Id)).ToArray());
        }

        private void OnModified()
        {
            this.Modified?.Invoke(this, EventArgs.Empty);
        }

        private void OnParametersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Прочитанный идентификатор больше не нужен, когда параметр добавлен в список.
            if (e.NewItems != null)
            {
                foreach (ParameterViewModel item in e.NewItems)
                {
                    this.parameterIds.Remove(item.Id);
                }
            }

            // Отвязанный параметр меняет сохраняемые идентификаторы маркера.
            if (e.OldItems != null)
            {
                this.OnModified();
            }
        }

        private void OnDragStart(object sender, MouseButtonEventArgs e)
        {
            if (this.isReadOnlyMode || !(this.Parent is Canvas))
            {
                return;
            }

            this.dragOffset = e.GetPosition(this);
            this.isMoved = false;
            this.CaptureMouse();
            e.Handled = true;
        }

        private void OnDragMove(object sender, MouseEventArgs e)
        {
            if (!this.IsMouseCaptured)
            {
                return;
            }

            var point = e.GetPosition((Canvas)this.Parent);
            this.Location = new Point(point.X - this.dragOffset.X, point.Y - this.dragOffset.Y);
            Canvas.SetLeft(this, this.Location.X);
            Canvas.SetTop(this, this.Location.Y);
            this.isMoved = true;
        }

        private void OnDragEnd(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsMouseCaptured)
            {
                return;
            }

            this.ReleaseMouseCapture();
            if (this.isMoved)
            {
                this.OnModified();
            }
        }
    }
}
