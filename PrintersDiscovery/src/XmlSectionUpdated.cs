
/*
 * Names which XML entry section changed: manual, metadata, both or none.
 */
namespace PrintersDiscovery
{
  enum XmlSectionUpdated
  {
    ManualPrinterEntries = 0,
    MetadataPrinterEntries = 1,
    Both = 2,
    None = 3
  }
}
