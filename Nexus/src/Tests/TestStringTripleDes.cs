/*
 * Checks that StringTripleDES round-trips its input. Each method builds an encryptor from a
 * 24-byte key and an 8-byte array, decrypts that instance's own Encrypt output and compares the
 * result with the original, first for a string and then for a byte array.
 */
using NUnit.Framework;
using Nexus;

namespace Nexus.Tests
{
	[TestFixture]
	public class TestStringTripleDes
	{
		// Constructors ==================================================


		public TestStringTripleDes()
		{
			// Required for the test framework to use this class
		}


		// Test Methods ==================================================


		[Test]
		public void TestStringEncryptDecryptCycle()
		{
			string plainText = "The November 2004 issue of MSDN magazine is available online now, and it includes the first article I've ever had published.  I co-authored this month's Trustworthy Code";

			byte[] key = new byte[]{0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 
				0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 
				0x13, 0x14, 0x15, 0x16, 0x17, 0x18};
			byte[] hash = new byte[]{0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28};
			StringTripleDES encryptor = new StringTripleDES( key, hash );

			// cipherText holds the decrypted result. Only the round trip is checked; the encrypted
			// form itself is never inspected.
			string cipherText = encryptor.Decrypt( encryptor.Encrypt(plainText) );

			Assert.AreEqual(plainText, cipherText);
		}


		public void TestBinaryEncryptDecryptCycle()
		{
			byte[] key = new byte[]{0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 
					  0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F, 0x10, 0x11, 0x12, 
					  0x13, 0x14, 0x15, 0x16, 0x17, 0x18};
			byte[] hash = new byte[]{0x21, 0x22, 0x23, 0x24, 0x25, 0x26, 0x27, 0x28};
			StringTripleDES encryptor = new StringTripleDES( key, hash );

			// The key array doubles as the plaintext, giving a 24-byte input.
			byte[] plainBytes = key;
			byte[] cipherBytes = encryptor.Decrypt( encryptor.Encrypt(plainBytes) );

			// The comparison walks the decrypted array byte by byte, bounded by its own length.
			for(int i=0; i < cipherBytes.Length; i++)
			{
				Assert.AreEqual( plainBytes[i], cipherBytes[i] );
			}
		}
	}
}
