/*
 * Pairs a text string with an Encoding; both are fixed by the constructor and read-only
 * afterwards.
 */
using System.Text;

namespace TorroVia.Core.Models
{
    public class FileContent
    {
        public FileContent(string content, Encoding encoding)
        {
            Content = content;
            Encoding = encoding;
        }

        public string Content { get; }
        public Encoding Encoding { get; }
    }
}
