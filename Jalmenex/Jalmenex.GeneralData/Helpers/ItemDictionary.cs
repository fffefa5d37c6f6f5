namespace Jalmenex.GeneralData.Helpers
{
    /// <summary>
    /// Пара «ключ — значение», сериализуемая в XML (в отличие от <see cref="System.Collections.Generic.KeyValuePair{TKey, TValue}"/>).
    /// </summary>
    /// <typeparam name="TKey">Тип ключа.</typeparam>
    /// <typeparam name="TValue">Тип значения.</typeparam>
    public class ItemDictionary<TKey, TValue>
    {
        /// <summary>
        /// Возвращает или устанавливает ключ.
        /// </summary>
        public TKey Key { get; set; }

        /// <summary>
        /// Возвращает или устанавливает значение.
        /// </summary>
        public TValue Value { get; set; }
    }
}
