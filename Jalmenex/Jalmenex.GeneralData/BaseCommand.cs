using System;
using System.Windows.Input;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Команда, выполняющая заданное действие.
    /// </summary>
    public class BaseCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        /// <summary>
        /// Создает команду без параметра.
        /// </summary>
        /// <param name="execute">Выполняемое действие.</param>
        /// <param name="canExecute">Условие доступности команды (<see langword="null"/> — всегда доступна).</param>
        public BaseCommand(Action execute, Func<bool> canExecute = null)
            : this(param => execute(), canExecute == null ? (Func<object, bool>)null : param => canExecute())
        {
        }

        /// <summary>
        /// Создает команду с параметром.
        /// </summary>
        /// <param name="execute">Выполняемое действие.</param>
        /// <param name="canExecute">Условие доступности команды (<see langword="null"/> — всегда доступна).</param>
        public BaseCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Происходит, когда доступность команды может измениться.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Проверяет доступность команды.
        /// </summary>
        /// <param name="parameter">Параметр команды.</param>
        /// <returns>Значение <see langword="true"/>, если команду можно выполнить.</returns>
        public bool CanExecute(object parameter)
        {
            return this.canExecute == null || this.canExecute(parameter);
        }

        /// <summary>
        /// Выполняет команду.
        /// </summary>
        /// <param name="parameter">Параметр команды.</param>
        public void Execute(object parameter)
        {
            this.execute(parameter);
        }
    }
}
