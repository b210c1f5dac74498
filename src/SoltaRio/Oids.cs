namespace SoltaRio
{
    /// <summary>
    /// The object identifiers that Setup puts into the SCEP request and reads from the server's answer.
    /// </summary>
    public static class Oids
    {
        public static class Pkcs7
        {
            public const string EncryptedData = "1.2.840.113549.1.7.6";
        }

        public static class Pkcs
        {
            public const string MD5 = "1.2.840.113549.2.5";
        }

        /// <summary>
        /// The SCEP message attributes, https://tools.ietf.org/html/draft-nourse-scep-06
        /// </summary>
        public static class Scep
        {
            public const string MessageType = "2.16.840.1.113733.1.9.2";
            public const string PkiStatus = "2.16.840.1.113733.1.9.3";
            public const string FailInfo = "2.16.840.1.113733.1.9.4";
            public const string SenderNonce = "2.16.840.1.113733.1.9.5";
            public const string TransactionId = "2.16.840.1.113733.1.9.7";
        }
    }
}
