// Заглушка сторонней библиотеки System.Windows.Interactivity: установщик поставляет эту dll, но ни один её тип не используется,
// и ни один реестр пакетов её не раздаёт; поэтому это сборка с тем же именем без типов.
[assembly: System.Reflection.AssemblyDescription("Заглушка System.Windows.Interactivity без типов")]
