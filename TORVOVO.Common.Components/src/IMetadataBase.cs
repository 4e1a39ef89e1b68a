namespace TORVOVO.Common.Components
{
    /// <summary>
    /// The descriptive fields shared by label, template and job metadata (FileMetadata, JobMetadata,
    /// FileMetadataCacheModelXML).
    /// </summary>
    public interface IMetadataBase
    {
        string Application { get; set; }
        string Area { get; set; }
        string Author { get; set; }
        string Category { get; set; }
        string CreateDate { get; set; }
        string Equipment { get; set; }
        string FileName { get; set; }
        string FilePath { get; set; }
        bool IsTemplateFile { get; set; }
        string Keywords { get; set; }
        string LastSaveDate { get; set; }
        string Site { get; set; }

        void CopyTo(IMetadataBase metadata);
    }
}
