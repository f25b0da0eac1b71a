namespace QuaraNo.Common.WebDav.Tests
{
    /// <summary>
    /// The caller's settings, as a program using the library hands them in.
    /// </summary>
    public class TestSettings : INextcloudWebdavSettings
    {
        /// <summary>
        /// Settable, so each test can give its own base URI, user and password.
        /// </summary>
        public string BaseUri { get; set; }

        public string AccountUsername { get; set; }

        public string AccountAppPassword { get; set; }
    }
}
