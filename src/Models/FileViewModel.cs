/*
 * JSON models for a file list: the "Files" array maps to List, and each entry's "file" text is
 * decrypted as soon as it is assigned.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace _VelbeVia.Models
{
    public class FileViewModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        string _file;
        [JsonProperty("file")]
        public string File
        {
            get { return _file; }
            set
            {
                // The field keeps only the decrypted text, and the getter returns it unchanged.
                _file = Tools.CryptoHandler.DecryptThis(value);

            }
        }
    }
    public class FilesViewModel
    {
        [JsonProperty("Files")]
        public List<FileViewModel> List { get; set; }
    }
}
