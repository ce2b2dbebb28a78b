namespace SecurityCore
{
    /// <summary>
    /// What the client sends the relay service in SetKey: its new AES key pair and its secret.
    /// </summary>
    public class Envelope
    {
        public AESKeyPair AESKeyPair { get; set; }

        public byte[] Secret { get; set; }
    }
}
