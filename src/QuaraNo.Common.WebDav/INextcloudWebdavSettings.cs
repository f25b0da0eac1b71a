namespace QuaraNo.Common.WebDav
{
    public interface INextcloudWebdavSettings
    {
        /// <summary>
        /// Base URI for your usecase, it will depend upon your NextCloud server host address.
        /// For example, in a local setup we might have
        /// 
        ///     http://localhost:8080/remote.php/dav/files/
        /// </summary>
        string BaseUri { get; }

        /// <summary>
        /// Account username, represents your file list.
        /// </summary>
        string AccountUsername { get; }

        /// <summary>
        /// Sent as the Authorization token on every request; when null or empty, requests carry no
        /// Authorization header.
        /// </summary>
        string AccountAppPassword { get; }
    }
}
