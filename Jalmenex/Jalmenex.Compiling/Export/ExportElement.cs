using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalmenex.General;
using Jalmenex.ProgrammableRelay;

namespace Jalmenex.Compiling.Export
{
    /// <summary>
    /// Элемент программы с настраиваемыми свойствами.
    /// Формат элемента в образе: 0x01; длина имени в UTF-8 (1 байт) и имя; число свойств (1 байт);
    /// затем каждое свойство: UniqueId (16 байт, Guid.ToByteArray()), вид значения (1 байт), значение (little-endian):
    /// 1 — Int32 (System.Int32, перечисление), 4 байта; 2 — Int64, 8 байт; 3 — Single, 4 байта;
    /// 4 — TimeSpan, Int32 миллисекунд, 4 байта; 5 — ClockValue, часы и минуты, 2 байта; 6 — DayWeekLogic, маска дней, 1 байт;
    /// 7 — элемент пользовательского типа, Int32 индекс элемента в Values, 4 байта.
    /// Записывается Value свойства, а если оно не задано — DefaultValue. Значение, которое нельзя записать, отвергается
    /// исключением <see cref="ProgrammableRelayException"/>.
    /// </summary>
    [Serializable]
    public class ExportElement : IBuilder
    {
        private readonly List<ExportProperty> parameters;

        /// <summary>
        /// Инициализирует элемент программы.
        /// </summary>
        /// <param name="name">Имя элемента.</param>
        /// <param name="isHiding">Скрыт ли элемент от редактора.</param>
        /// <param name="parameters">Настраиваемые свойства элемента.</param>
        public ExportElement(string name, bool isHiding, IEnumerable<ExportProperty> parameters)
        {
            this.Name = name;
            this.IsHiding = isHiding;
            this.parameters = new List<ExportProperty>(parameters);
        }

        /// <summary>
        /// Возвращает или устанавливает имя элемента.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Возвращает или устанавливает признак скрытого от редактора элемента.
        /// </summary>
        public bool IsHiding { get; set; }

        /// <summary>
        /// Возвращает настраиваемые свойства элемента.
        /// </summary>
        public IList<ExportProperty> GetParameters()
        {
            return this.parameters;
        }

        /// <summary>
        /// Записывает элемент и значения его свойств в образ программы.
        /// </summary>
        /// <param name="program">Образ программы.</param>
        public void Build(ProgramCode program)
        {
            // A null Name is written as an empty name of length zero.
            byte[] name = Encoding.UTF8.GetBytes(this.Name ?? string.Empty);
            program.Writer.Write((byte)0x01);
            program.Writer.Write((byte)name.Length);
            program.Writer.Write(name);
            program.Writer.Write((byte)this.parameters.Count);
            foreach (ExportProperty property in this.parameters)
            {
                // The Guid is written in its 16-byte ToByteArray form ahead of each value.
                program.Writer.Write(property.UniqueId.ToByteArray());
                try
                {
                    // Cast, format and overflow errors are wrapped, so callers see only
                    // ProgrammableRelayException naming the failing property.
                    WriteValue(program, property, property.Value ?? property.DefaultValue);
                }
                catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
                {
                    throw Refuse(property, ex);
                }
            }
        }

        /// <summary>
        /// Возвращает имя элемента.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        private static void WriteValue(ProgramCode program, ExportProperty property, object value)
        {
            var writer = program.Writer;
            if (property.Values != null)
            {
                // For a user type, a string value is looked up by key and any other value is taken
                // as the index; for example, key "On" at position 1 writes index 1.
                int index = value is string key ? Array.FindIndex(property.Values, item => item.Key == key) : Convert.ToInt32(value);
                // Convert.ToInt32(null) gives 0, so null has to be refused explicitly rather than
                // passing as index 0.
                if (value == null || index < 0 || index >= property.Values.Length)
                {
                    throw Refuse(property, null);
                }

                writer.Write((byte)7);
                writer.Write(index);
                return;
            }

            // Type names that do not resolve give null here and are refused.
            Type type = Type.GetType(property.Type);
            if (value == null || type == null)
            {
                throw Refuse(property, null);
            }

            // Enums share kind 1 with Int32, so their numeric value is written.
            if (type == typeof(int) || type.IsEnum)
            {
                writer.Write((byte)1);
                writer.Write(Convert.ToInt32(value));
            }
            else if (type == typeof(long))
            {
                writer.Write((byte)2);
                writer.Write(Convert.ToInt64(value));
            }
            else if (type == typeof(float))
            {
                writer.Write((byte)3);
                writer.Write(Convert.ToSingle(value));
            }
            else if (type == typeof(TimeSpan))
            {
                writer.Write((byte)4);
                // The checked cast throws OverflowException for spans above Int32.MaxValue
                // milliseconds, about 24.8 days; 1.5 s is written as 1500.
                writer.Write(checked((int)((TimeSpan)value).TotalMilliseconds));
            }
            else if (type == typeof(ClockValue))
            {
                var clock = (ClockValue)value;
                writer.Write((byte)5);
                // Hours and minutes each take one byte; values above 255 overflow and are refused.
                writer.Write(checked((byte)clock.Hours));
                writer.Write(checked((byte)clock.Minutes));
            }
            else if (type == typeof(DayWeekLogic))
            {
                writer.Write((byte)6);
                writer.Write(((DayWeekLogic)value).Days);
            }
            else
            {
                throw Refuse(property, null);
            }
        }

        private static ProgrammableRelayException Refuse(ExportProperty property, Exception inner)
        {
            // inner is null when the value was refused by a check rather than by a conversion
            // exception.
            return new ProgrammableRelayException("Значение свойства \"" + property.Name + "\" (" + property.Type + ") не может быть записано в программу.", inner);
        }
    }
}
