namespace Jalmenex.GeneralData
{
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// Именованный раздел файла проекта: объект, сериализуемый в XML, или двоичные данные.
    /// </summary>
    public class Section
    {
        /// <summary>
        /// Инициализирует раздел для двоичных данных (см. <see cref="SerializeDataAsBinary"/>).
        /// </summary>
        /// <param name="name">Имя раздела.</param>
        public Section(string name)
        {
            // Object stays null. Data is filled later by SerializeDataAsBinary or by the project
            // loader.
            this.Name = name;
        }

        /// <summary>
        /// Инициализирует раздел с объектом, сериализуемым в XML.
        /// </summary>
        /// <param name="name">Имя раздела.</param>
        /// <param name="obj">Объект раздела.</param>
        public Section(string name, object obj)
        {
            this.Name = name;
            this.Object = obj;
        }

        /// <summary>
        /// Возвращает имя раздела.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Возвращает или устанавливает объект раздела, сериализуемый в XML.
        /// </summary>
        public object Object { get; set; }

        /// <summary>
        /// Возвращает или устанавливает двоичные данные раздела.
        /// </summary>
        internal byte[] Data { get; set; }

        /// <summary>
        /// Сохраняет объект в раздел в двоичном виде (<see cref="BinaryFormatter"/>).
        /// </summary>
        /// <param name="obj">Сериализуемый объект.</param>
        /// <exception cref="SerializationException">Объект не сериализуется.</exception>
        public void SerializeDataAsBinary(object obj)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                // ToArray copies only the written bytes, not the stream's unused buffer capacity.
                this.Data = stream.ToArray();
            }
        }

        /// <summary>
        /// Восстанавливает объект из двоичных данных раздела.
        /// </summary>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <returns>Восстановленный объект.</returns>
        /// <exception cref="SerializationException">Данные повреждены, отсутствуют или содержат тип, не известный <see cref="KnownTypesBinder"/>.</exception>
        public T DeserializeDataAsBinary<T>()
        {
            // Missing data is reported as a SerializationException naming the section, so callers
            // see the same exception type as for corrupt data.
            if (this.Data == null)
            {
                throw new SerializationException(string.Format("Раздел \"{0}\" не содержит двоичных данных.", this.Name));
            }

            try
            {
                using (var stream = new MemoryStream(this.Data))
                {
                    // Every type in the stream is resolved through KnownTypesBinder. A wrong T
                    // fails at the cast with InvalidCastException, which is wrapped below.
                    return (T)new BinaryFormatter { Binder = new KnownTypesBinder() }.Deserialize(stream);
                }
            }
            catch (System.Exception ex) when (ex is System.ArgumentException || ex is System.InvalidCastException || ex is System.OverflowException || ex is IOException)
            {
                // The original error is kept as the inner exception.
                throw new SerializationException(string.Format("Неверный формат данных раздела \"{0}\".", this.Name), ex);
            }
        }
    }
}
