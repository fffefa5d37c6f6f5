using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Threading;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Базовый класс модели представления.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Окно, созданное для модели методом <see cref="GetWindowInstance{TWindow}"/>.
        /// </summary>
        private IWindow window;

        /// <summary>
        /// Флаг <see langword="true"/>, пока окно закрывается методом <see cref="CloseView"/>.
        /// </summary>
        private bool isClosingByView;

        /// <summary>
        /// Инициализирует модель представления в потоке, создавшем ее.
        /// </summary>
        protected BaseViewModel()
        {
            this.Dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Происходит при изменении значения свойства.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Происходит перед закрытием окна представления; отмена запрещает закрытие.
        /// </summary>
        public event EventHandler<ClosingWindowEventArgs> ClosingView;

        /// <summary>
        /// Происходит после закрытия окна представления.
        /// </summary>
        public event EventHandler ClosedView;

        /// <summary>
        /// Возвращает диспетчер потока, создавшего модель представления.
        /// </summary>
        public Dispatcher Dispatcher { get; }

        /// <summary>
        /// Возвращает или устанавливает действие, вызываемое при модификации данных модели.
        /// </summary>
        public Action Modified { get; set; }

        /// <summary>
        /// Создает окно <typeparamref name="TWindow"/> для модели представления и связывает их.
        /// </summary>
        /// <typeparam name="TWindow">Тип окна.</typeparam>
        /// <param name="viewModel">Модель представления (контекст данных окна).</param>
        /// <returns>Созданное окно.</returns>
        public static IWindow GetWindowInstance<TWindow>(BaseViewModel viewModel)
            where TWindow : IWindow, IView, new()
        {
            var window = new TWindow();
            window.DataContext = viewModel;
            window.Closing += viewModel.OnWindowClosing;
            window.Closed += viewModel.OnWindowClosed;
            viewModel.window = window;
            return window;
        }

        /// <summary>
        /// Сообщает о модификации данных модели.
        /// </summary>
        public void FireModified()
        {
            this.Modified?.Invoke();
        }

        /// <summary>
        /// Закрывает окно представления, не спрашивая <see cref="ClosingView"/>.
        /// </summary>
        public void CloseView()
        {
            if (this.window == null)
            {
                return;
            }

            this.isClosingByView = true;
            try
            {
                this.window.Close();
            }
            finally
            {
                this.isClosingByView = false;
            }
        }

        /// <summary>
        /// Вызывает событие <see cref="PropertyChanged"/> для свойства из выражения вида <c>() => Property</c>.
        /// </summary>
        /// <typeparam name="T">Тип свойства.</typeparam>
        /// <param name="property">Выражение, указывающее свойство.</param>
        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            var name = ((MemberExpression)property.Body).Member.Name;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void OnWindowClosing(object sender, CancelEventArgs e)
        {
            if (this.isClosingByView)
            {
                return;
            }

            var args = new ClosingWindowEventArgs { Cancel = e.Cancel };
            this.ClosingView?.Invoke(this, args);
            e.Cancel = args.Cancel;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            this.window = null;
            this.ClosedView?.Invoke(this, EventArgs.Empty);
        }
    }
}
