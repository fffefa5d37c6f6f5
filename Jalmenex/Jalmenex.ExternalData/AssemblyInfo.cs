// Библиотека Jalmenex.ExternalData: установщик конфигуратора поставляет её dll, но ни один файл её не вызывает, поэтому типов в ней нет.
[assembly: System.Reflection.AssemblyDescription("Jalmenex.ExternalData")]
