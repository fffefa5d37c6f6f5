using System;
using System.Reflection;

namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Модель представления окна «О программе»: сведения из атрибутов запущенной программы.
    /// </summary>
    public class AboutViewModel : BaseViewModel
    {
        private readonly Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();

        /// <summary>
        /// Возвращает заголовок окна.
        /// </summary>
        public string Title
        {
            get { return "О программе " + this.Product; }
        }

        /// <summary>
        /// Возвращает название продукта.
        /// </summary>
        public string Product
        {
            get { return this.assembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product; }
        }

        /// <summary>
        /// Возвращает версию программы.
        /// </summary>
        public string Version
        {
            get { return "Версия " + this.assembly.GetName().Version; }
        }

        /// <summary>
        /// Возвращает авторские права.
        /// </summary>
        public string Copyright
        {
            get { return this.assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright; }
        }

        /// <summary>
        /// Возвращает название компании.
        /// </summary>
        public string Company
        {
            get { return this.assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company; }
        }
    }
}
