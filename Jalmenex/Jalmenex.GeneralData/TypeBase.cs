namespace Jalmenex.GeneralData
{
    using System;
    using System.Xml.Serialization;

    /// <summary>
    /// Тип данных параметра конфигурации: проверяет, подходит ли значение.
    /// </summary>
    [XmlInclude(typeof(IntegerType))]
    [XmlInclude(typeof(FloatType))]
    [XmlInclude(typeof(TimeType))]
    [XmlInclude(typeof(ClockType))]
    [XmlInclude(typeof(EnumType))]
    [XmlInclude(typeof(UserType))]
    public abstract class TypeBase
    {
        /// <summary>
        /// Возвращает или устанавливает имя типа.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Проверяет значение на соответствие типу и диапазону.
        /// </summary>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="minValue">Наименьшее значение или <see langword="null"/>.</param>
        /// <param name="maxValue">Наибольшее значение или <see langword="null"/>.</param>
        /// <returns><see langword="null"/>, если значение подходит, иначе текст ошибки.</returns>
        public abstract string GetError(object value, object minValue, object maxValue);

        /// <summary>
        /// Возвращает имя типа.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Проверяет попадание значения в диапазон.
        /// </summary>
        /// <typeparam name="T">Тип сравниваемых значений.</typeparam>
        /// <param name="value">Проверяемое значение.</param>
        /// <param name="min">Наименьшее значение или <see langword="null"/>.</param>
        /// <param name="max">Наибольшее значение или <see langword="null"/>.</param>
        /// <returns><see langword="null"/>, если значение в диапазоне, иначе текст ошибки.</returns>
        protected static string GetRangeError<T>(T value, T? min, T? max) where T : struct, IComparable<T>
        {
            if (min.HasValue && value.CompareTo(min.Value) < 0)
            {
                return string.Format("Значение меньше наименьшего допустимого ({0}).", min.Value);
            }

            if (max.HasValue && value.CompareTo(max.Value) > 0)
            {
                return string.Format("Значение больше наибольшего допустимого ({0}).", max.Value);
            }

            return null;
        }
    }
}
