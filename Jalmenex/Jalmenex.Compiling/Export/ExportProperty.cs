using System;
using System.Collections.Generic;

namespace Jalmenex.Compiling.Export
{
    /// <summary>
    /// Свойство элемента программы, значение которого настраивается параметром конфигурации.
    /// </summary>
    [Serializable]
    public class ExportProperty
    {
        /// <summary>Возвращает или устанавливает идентификатор свойства.</summary>
        public Guid UniqueId { get; set; }

        /// <summary>Возвращает или устанавливает имя свойства.</summary>
        public string Name { get; set; }

        /// <summary>Возвращает или устанавливает группу свойства.</summary>
        public string Group { get; set; }

        /// <summary>Возвращает или устанавливает категорию свойства.</summary>
        public string Category { get; set; }

        /// <summary>Возвращает или устанавливает описание свойства.</summary>
        public string Description { get; set; }

        /// <summary>
        /// Возвращает или устанавливает имя типа значения ("System.Int32", "System.Single", "System.TimeSpan", имя типа ClockValue,
        /// DayWeekLogic или перечисления с именем сборки) или имя пользовательского типа, если задан <see cref="Values"/>.
        /// </summary>
        public string Type { get; set; }

        /// <summary>Возвращает или устанавливает элементы пользовательского типа (null — не пользовательский тип).</summary>
        public KeyValuePair<string, object>[] Values { get; set; }

        /// <summary>Возвращает или устанавливает наименьшее значение.</summary>
        public object MinValue { get; set; }

        /// <summary>Возвращает или устанавливает наибольшее значение.</summary>
        public object MaxValue { get; set; }

        /// <summary>Возвращает или устанавливает текущее значение.</summary>
        public object Value { get; set; }

        /// <summary>Возвращает или устанавливает значение по умолчанию (для пользовательского типа — индекс элемента).</summary>
        public object DefaultValue { get; set; }
    }
}
