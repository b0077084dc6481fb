/*
 * Checks that a password stored by the configurator from a SecureString is decrypted back to the
 * same text by BrilaVan's DecryptStringAES with the same email, so the two StringUtils classes
 * agree.
 */
using System.Security;
using Xunit;
using ConfiguratorStrings = SydaLorConfigurator.Utils.StringUtils;
using BrilaVanStrings = BrilaVan.Utils.StringUtils;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    public class StoredPasswordTests
    {
        private static SecureString Secure(string text)
        {
            var secure = new SecureString();
            // Each character is appended on its own, including non-ASCII ones such as 'ä', which
            // the round trip must keep.
            foreach (char c in text)
            {
                secure.AppendChar(c);
            }
            return secure;
        }

        [Fact]
        public void TheConfiguratorsPasswordIsWhatBrilaVanDecrypts()
        {
            string stored = ConfiguratorStrings.SecureStringToString(Secure("pässword 1"), "ann@example.com");

            // The stored form must differ from the plain password.
            Assert.NotEqual("pässword 1", stored);
            Assert.Equal("pässword 1", BrilaVanStrings.DecryptStringAES(stored, "ann@example.com"));
        }
    }
}
