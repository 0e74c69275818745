/*
 * Declares report layout options for paper size, text alignment and text trimming. It also
 * declares the callback that receives an Excel workbook together with the document being exported.
 */
using System.Printing;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents.Serialization;
using System.Windows.Xps.Packaging;
using System.Windows.Markup;

namespace evdaro.ReportsWpf
{
    public delegate void ExcelExportHandler(C1.C1Excel.C1XLBook book, DocumentBase document);

    public enum PaperSizes
    {
        A4,
        Letter
    }

    public enum TextAlignments
    {
        Left,
        Center,
        Right,
        DecimalPoint
    }

    public enum Trimmings
    {
        NoTrimming,
        TrimLastWord,
        Trim,
        Scale
    }
}
