using System;

namespace QuaraNo.Common.WebDav
{
    /// <summary>
    /// Directory listing entry; Name is the last non-empty segment of decoded Path.
    /// </summary>
    public class RemoteFileNode
    {
        public string Name { get; set; }

        public string Path { get; set; }

        public bool? IsFolder { get; set; }

        public DateTime? ModifiedOn { get; set; }

    }
}
