namespace evdaro.ReportsWpf
{
    /// <summary>
    /// Base of the report documents handed to an ExcelExportHandler.
    /// </summary>
    public class DocumentBase
    {
    }
}
