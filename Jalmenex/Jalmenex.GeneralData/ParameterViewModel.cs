using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Jalmenex.General;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Модель представления для редактирования параметра конфигурации.
    /// </summary>
    public class ParameterViewModel : BaseViewModel
    {
        private object previousValue;
        private string error;
        private Marker visualObject;

        /// <summary>
        /// Инициализирует модель для параметра <paramref name="parameter"/>; редактируемое значение — текущее значение параметра.
        /// </summary>
        /// <param name="parameter">Параметр конфигурации.</param>
        public ParameterViewModel(Parameter parameter)
        {
            this.Parameter = parameter;
            this.previousValue = parameter.Value;
            this.error = this.GetError();
        }

        /// <summary>
        /// Возвращает параметр конфигурации.
        /// </summary>
        public Parameter Parameter { get; }

        /// <summary>
        /// Возвращает идентификатор параметра.
        /// </summary>
        public int Id
        {
            get { return this.Parameter.Id; }
        }

        /// <summary>
        /// Возвращает или устанавливает редактируемое (еще не примененное) значение параметра.
        /// </summary>
        public object PreviousValue
        {
            get
            {
                return this.previousValue;
            }

            set
            {
                this.previousValue = value;
                this.OnPropertyChanged(() => this.PreviousValue);
                this.Error = this.GetError();
            }
        }

        /// <summary>
        /// Возвращает или устанавливает значение параметра по умолчанию.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                return this.Parameter.DefaultValue;
            }

            set
            {
                this.Parameter.DefaultValue = value;
                this.OnPropertyChanged(() => this.DefaultValue);
            }
        }

        /// <summary>
        /// Возвращает или устанавливает тип данных параметра.
        /// </summary>
        public TypeBase TypeParameter
        {
            get
            {
                return this.Parameter.TypeParameter;
            }

            set
            {
                this.Parameter.TypeParameter = value;
                this.OnPropertyChanged(() => this.TypeParameter);
                this.Error = this.GetError();
            }
        }

        /// <summary>
        /// Возвращает текст ошибки редактируемого значения или <see langword="null"/>, если ошибки нет.
        /// </summary>
        public string Error
        {
            get
            {
                return this.error;
            }

            private set
            {
                if (string.Equals(this.error, value, StringComparison.Ordinal))
                {
                    return;
                }

                this.error = value;
                this.OnPropertyChanged(() => this.Error);
                this.OnPropertyChanged(() => this.HasError);
                this.ErrorChanged?.Invoke();
            }
        }

        /// <summary>
        /// Возвращает флаг наличия ошибки в редактируемом значении.
        /// </summary>
        public bool HasError
        {
            get { return !string.IsNullOrEmpty(this.error); }
        }

        /// <summary>
        /// Возвращает или устанавливает действие, вызываемое при изменении ошибки.
        /// </summary>
        public Action ErrorChanged { get; set; }

        /// <summary>
        /// Возвращает или устанавливает маркер, к которому привязан параметр.
        /// </summary>
        public Marker VisualObject
        {
            get
            {
                return this.visualObject;
            }

            set
            {
                this.visualObject = value;
                this.OnPropertyChanged(() => this.VisualObject);
            }
        }

        /// <summary>
        /// Возвращает следующий свободный идентификатор параметра.
        /// </summary>
        /// <param name="list">Существующие параметры.</param>
        /// <returns>Наибольший идентификатор плюс один (1 для пустого списка).</returns>
        public static int GetNextIdentificator(IEnumerable<ParameterViewModel> list)
        {
            return list.Select(item => item.Id).DefaultIfEmpty(0).Max() + 1;
        }

        /// <summary>
        /// Применяет редактируемое значение к параметру, если в нем нет ошибки.
        /// </summary>
        public void AplyValue()
        {
            if (this.HasError)
            {
                return;
            }

            this.Parameter.Value = this.previousValue;
            this.FireModified();
        }

        /// <summary>
        /// Обновляет представление редактируемого значения после изменения его составного значения.
        /// </summary>
        public void UpdateValue()
        {
            this.OnPropertyChanged(() => this.PreviousValue);
            this.Error = this.GetError();
        }

        /// <summary>
        /// Обновляет представление значения по умолчанию после изменения его составного значения.
        /// </summary>
        public void UpdateDefaultValue()
        {
            this.OnPropertyChanged(() => this.DefaultValue);
        }

        /// <summary>
        /// Переводит введенный текст в значение того же типа, что и значение параметра; непереводимый текст остается строкой, и тип параметра сообщает ошибку
        /// (непереводимый набор дней оставляет редактируемое значение прежним).
        /// </summary>
        /// <param name="text">Введенный текст.</param>
        /// <param name="culture">Язык ввода.</param>
        /// <returns>Значение для <see cref="PreviousValue"/>.</returns>
        internal object ParseValue(string text, CultureInfo culture)
        {
            var value = this.Parameter.Value ?? this.DefaultValue;
            if (value == null || value is string)
            {
                return text;
            }

            if (value is DayWeekLogic)
            {
                DayWeekLogic days;
                return DayWeekLogic.TryParse(text, out days) ? days : this.previousValue;
            }

            try
            {
                if (value is ClockValue)
                {
                    var time = TimeSpan.Parse(text, culture);
                    return new ClockValue((int)time.TotalHours, time.Minutes);
                }

                return TypeDescriptor.GetConverter(value.GetType()).ConvertFromString(null, culture, text);
            }
            catch (Exception)
            {
                // Конвертеры типов сообщают о неверном тексте исключением Exception.
                return text;
            }
        }

        private string GetError()
        {
            var type = this.Parameter.TypeParameter;
            return type == null ? null : type.GetError(this.previousValue, this.Parameter.MinValue, this.Parameter.MaxValue);
        }
    }
}
