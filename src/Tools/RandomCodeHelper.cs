/*
 * Returns a random six-digit code from the cryptographic generator, in the range 100000 to 999999.
 */
using System.Security.Cryptography;

namespace Apimanager_backend.Tools
{
    public static class RandomCodeHelper
    {
        public static string GetRandomCodeStr()
        {
            return RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
        }
    }
}
