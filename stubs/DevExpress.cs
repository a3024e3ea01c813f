// Stand-in for DevExpress reporting (not served here): only the export options that Pdf and Excel set.
namespace DevExpress.Utils
{
    /// <summary>
    /// DevExpress's DefaultBoolean also has a False member; this stub has only Default and True.
    /// </summary>
    public enum DefaultBoolean { Default, True }
}

namespace DevExpress.XtraPrinting
{
    public enum PdfJpegImageQuality { Default, Low }
    public enum XlsxExportMode { Default, SingleFile }
    public enum TextExportMode { Default, Value }

    public class PdfExportOptions
    {
        public bool Compressed { get; set; }
        public PdfJpegImageQuality ImageQuality { get; set; }
        public string NeverEmbeddedFonts { get; set; }
    }

    public class XlsxExportOptions
    {
        public XlsxExportMode ExportMode { get; set; }
        public string SheetName { get; set; }
        public TextExportMode TextExportMode { get; set; }
        public bool ExportHyperlinks { get; set; }
        public bool FitToPrintedPageHeight { get; set; }
        public bool FitToPrintedPageWidth { get; set; }
        public bool ShowGridLines { get; set; }
        public Utils.DefaultBoolean RightToLeftDocument { get; set; }
    }

    public class ExportOptions
    {
        public PdfExportOptions Pdf { get; } = new PdfExportOptions();
        public XlsxExportOptions Xlsx { get; } = new XlsxExportOptions();
    }
}

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public XtraPrinting.ExportOptions ExportOptions { get; } = new XtraPrinting.ExportOptions();
    }
}
