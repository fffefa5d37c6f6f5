namespace Jalmenex.GeneralData
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Допускает в данных файла проекта только известные типы: простые значения, перечисления, строки, время,
    /// типы библиотек Jalmenex.General, Jalmenex.Compiling и Jalmenex.GeneralData, их массивы, списки и пары.
    /// </summary>
    internal sealed class KnownTypesBinder : SerializationBinder
    {
        private static readonly System.Reflection.Assembly[] KnownAssemblies =
        {
            typeof(Jalmenex.General.ClockValue).Assembly, typeof(Jalmenex.Compiling.Export.ExportElement).Assembly, typeof(Section).Assembly
        };

        /// <summary>
        /// Проверяет, допускается ли тип в данных файла проекта.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <returns>Значение <see langword="true"/>, если тип известен.</returns>
        internal static bool IsKnown(Type type)
        {
            if (type.IsArray)
            {
                return IsKnown(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                var definition = type.GetGenericTypeDefinition();
                return (definition == typeof(List<>) || definition == typeof(KeyValuePair<,>)) && type.GetGenericArguments().All(IsKnown);
            }

            return type.IsPrimitive || type.IsEnum || type == typeof(object) || type == typeof(string) || type == typeof(decimal) ||
                   type == typeof(TimeSpan) || type == typeof(DateTime) || type == typeof(Guid) || KnownAssemblies.Contains(type.Assembly);
        }

        /// <inheritdoc/>
        /// <exception cref="SerializationException">Тип не известен.</exception>
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsKnown(type))
            {
                throw new SerializationException(string.Format("Тип \"{0}\" не допускается в данных файла проекта.", typeName));
            }

            return type;
        }
    }
}
