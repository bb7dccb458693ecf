/*
 * Describes a file download as strings and a flag: the contents are held as a string rather than
 * bytes, and lastModified and entityTag are untyped.
 */
namespace Licencas.Cliente.Api.Models
{
    public class DownloadResponse
    {
        public string fileContents { get; set; }
        public string contentType { get; set; }
        public string fileDownloadName { get; set; }
        public object lastModified { get; set; }
        public object entityTag { get; set; }
        public bool enableRangeProcessing { get; set; }
    }
}
