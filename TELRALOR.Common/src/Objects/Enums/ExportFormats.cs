/*
 * File formats print history can be exported to: PDF or CSV.
 */
namespace TELRALOR.Common.Objects.Enums;

public enum ExportFormats
{
   PDF,
   CSV
}
