namespace SyraTro.Data.Query
{
    partial class FormattedReport
    {
        // Values of the boolean stylesheet parameters (compared as text in rp_style.xml).
        private const string TrueVal = "true";
        private const string FalseVal = "false";
    }

    /// <summary>
    /// Log texts of the report rendering.
    /// </summary>
    internal static class DisplayContent
    {
        internal const string QUERY_FORMATTING = "[FormattedReport::RenderPdfProtocol]";
        internal const string QUERY_FORMATTING_FILE = "Report transformed, formatting file written.";
        internal const string QUERY_FORMATTING_COMMAND = "FOP command in folder ";
        internal const string QUERY_FORMATTING_EXECUTING = "Executing ";
        internal const string QUERY_FORMATTING_EXCEPTION_RESTART = " FOP could not be started; check the report configuration and restart.";
        internal const string QUERY_FORMATTING_FILE_ERROR = "FOP wrote no output file:";
        internal const string QUERY_FORMATTING_COPY_SUCCESSFUL = "Report copied to ";
        internal const string QUERY_FORMATTING_COPY_UNSUCCESSFUL = "Report copy failed: ";
        internal const string QUERY_FORMATTING_READY_TO_PDF = "PDF report ready.";
        internal const string QUERY_FORMATTING_EXCEPTION_NO_PDF_VIEWER = "No PDF viewer could be started.";
        internal const string QUERY_GARBAGE_COLLECTION_WARNING = "Temporary report files could not be deleted: ";
        internal const string QUERY_RENDERING_ERROR = "Report rendering failed: ";
        internal const string QUERY_RENDERED_RETURN_VALUE = "Rendering result: ";
    }
}
