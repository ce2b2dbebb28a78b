namespace SecurityCore
{
    /// <summary>
    /// An AES initialization vector and key, as used by AESManager.
    /// </summary>
    public class AESKeyPair
    {
        public AESKeyPair(byte[] iv, byte[] key)
        {
            IV = iv;
            Key = key;
        }

        public byte[] IV { get; }

        public byte[] Key { get; }
    }
}
