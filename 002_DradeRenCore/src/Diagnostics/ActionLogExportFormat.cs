namespace DradeRen.Core.Diagnostics;

public enum ActionLogExportFormat
{
    Csv,
    Tsv
}
