/*
 * Holds file bytes with an optional file name and content type; the shorter constructors chain to
 * the full one, passing null for what they leave out.
 */
namespace Ixroro.Web
{
    public class FileParameter
    {
        public FileParameter(byte[] file) : this(file, null)
        {}

        public FileParameter(byte[] file, string filename) : this(file, filename, null)
        {}

        public FileParameter(byte[] file, string filename, string contenttype)
        {
            File = file;
            FileName = filename;
            ContentType = contenttype;
        }

        public string ContentType { get; set; }
        public byte[] File { get; set; }
        public string FileName { get; set; }
    }
}
