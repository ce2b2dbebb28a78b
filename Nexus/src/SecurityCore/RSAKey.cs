namespace SecurityCore
{
    /// <summary>
    /// An RSA public key as the relay service's GetPublicKey hands it out.
    /// </summary>
    public class RSAKey
    {
        /// <summary>
        /// The key as a CSP blob: RSACryptoServiceProvider.ExportCspBlob(false).
        /// </summary>
        public byte[] Memento { get; set; }
    }
}
