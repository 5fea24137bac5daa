using TelnoRen.Utilities.Crypto;
using Xunit;

namespace MotionCatalyst.Tests.Utilities
{
    /// <summary>
    /// TripleDes: text encrypted with a key decrypts back with the same key.
    /// </summary>
    public class TripleDesTests
    {
        [Fact]
        public void Two_equal_blocks_of_text_encrypt_to_different_blocks_and_decrypt_back()
        {
            const string text = "ABCDEFGHABCDEFGH"; // two equal 8-byte blocks

            var encrypted = TripleDes.Encrypt(text, "key", true);
            var bytes = Convert.FromBase64String(encrypted);

            // The last block is the padding; the two before it hold the two equal blocks of text.
            Assert.NotEqual(bytes[^24..^16], bytes[^16..^8]);
            Assert.Equal(text, TripleDes.Decrypt(encrypted, "key", true));
        }
    }
}
