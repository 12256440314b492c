namespace MeldaRo.Entities
{
    /// <summary>
    /// Upper-case members carry the export codes of ReportConstants.EXPORTFORMAT; the lower-case
    /// members are the formats the report engine renders.
    /// </summary>
    public enum OutputType
    {
        ZIP = 0,
        PDF = 1,
        XLSX = 2,
        DOCX = 3,
        PPT = 4,
        HTML = 5,
        CSV = 6,
        pdf = 11,
        xls,
        xlsx,
        csv,
        html,
        word,
        ppt
    }

    public enum AuthenticationType
    {
        PAT
    }
}
