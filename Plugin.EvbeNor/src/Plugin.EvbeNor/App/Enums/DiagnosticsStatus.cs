namespace Plugin.EvbeNor.App.Enums
{
    /// <summary> Состояние пункта диагностики </summary>
    public enum DiagnosticsStatus
    {
        /// <summary>
        /// Ok is the zero value, so an unset DiagnosticsStatus reads as Ok.
        /// </summary>
        Ok,
        Warning,
        Error
    }
}
