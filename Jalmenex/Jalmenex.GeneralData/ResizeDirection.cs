namespace Jalmenex.GeneralData
{
    /// <summary>
    /// Направление изменения размера окна (добавка к SC_SIZE).
    /// </summary>
    public enum ResizeDirection
    {
        /// <summary>Левая граница.</summary>
        Left = 1,

        /// <summary>Правая граница.</summary>
        Right = 2,

        /// <summary>Верхняя граница.</summary>
        Top = 3,

        /// <summary>Левый верхний угол.</summary>
        TopLeft = 4,

        /// <summary>Правый верхний угол.</summary>
        TopRight = 5,

        /// <summary>Нижняя граница.</summary>
        Bottom = 6,

        /// <summary>Левый нижний угол.</summary>
        BottomLeft = 7,

        /// <summary>Правый нижний угол.</summary>
        BottomRight = 8,
    }
}
