namespace EPPlusTool.Data
{
    /// <summary>
    /// The printers that SettingDataManager.CheckCurrentPrinter requires: all three for the
    /// settings window, photo and document for a drop, the clip printer for a clip.
    /// </summary>
    public enum CheckPrinterMode
    {
        SettingsWindow = 0,
        Drop = 1,
        Clip = 2,
    }
}
