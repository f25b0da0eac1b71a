/*
 * Shape of a WebDAV PROPFIND multistatus reply, which XmlHelper reads into nested response,
 * propstat and prop objects under the "d" prefix.
 */
using System;
using System.Collections.Generic;
using QuaraNo.Common.Xml;

namespace QuaraNo.Common.WebDav
{
    class MultiStatus
    {
        [Serializer(Namespace = "d", Inline = true)]
        public List<WebdavResponse> response { get; set; }

        public class WebdavResponse
        {
            /// <summary>
            /// URL-encoded server path; the lister decodes it and drops the entry whose decoded
            /// href ends the request URI, which is the queried folder itself.
            /// </summary>
            [Serializer(Namespace = "d")]
            public string href { get; set; }

            [Serializer(Namespace = "d")]
            public WebdavResponsePropstat propstat { get; set; }
        }

        public class WebdavResponsePropstat
        {
            [Serializer(Namespace = "d")]
            public WebdavResponseProp prop { get; set; }

            [Serializer(Namespace = "d")]
            public string status { get; set; }
        }

        public class WebdavResponseProp
        {
            [Serializer(Namespace = "d")]
            public DateTime? getlastmodified { get; set; }

            [Serializer(Namespace = "d")]
            public string getetag { get; set; }

            [Serializer(Namespace = "d")]
            public WebdavResponseResourcetype resourcetype { get; set; }
        }

        public class WebdavResponseResourcetype
        {
            /// <summary>
            /// The lister marks a folder when this is non-empty or the decoded href ends with '/'.
            /// </summary>
            [Serializer(Namespace = "d")]
            public string collection { get; set; }
        }
    }
}
