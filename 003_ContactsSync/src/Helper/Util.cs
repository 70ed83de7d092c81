/*
 * Extension helpers for the sync. DecryptString undoes Triple-DES encryption, keyed by the MD5
 * hash of the UTF-8 passphrase. It repeats on its own output until the value no longer decodes,
 * and returns the input as it is whenever base64 decoding or decryption fails. Two extended
 * contact properties are defined, and GetRessId reads one of them as an integer, with 0 as the
 * fallback.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using Independentsoft.Exchange;

using Convert = System.Convert;
using ContactsSync.Provider;

namespace ContactsSync.Helper
{
    public static class Util
    {
        public static string DecryptString(this string message, string passphrase)
        {
            byte[] results;
            var utf8 = new UTF8Encoding();

            var hashProvider = new MD5CryptoServiceProvider();
            // The MD5 hash is 16 bytes, a valid two-key Triple-DES key length.
            byte[] tdesKey = hashProvider.ComputeHash(utf8.GetBytes(passphrase));

            // input that is not base64 is not encrypted
            byte[] decryptedMessage;
            try
            {
                decryptedMessage = Convert.FromBase64String(message);
            }
            catch (Exception)
            {
                return message;
            }


            var tdesAlgorithm = new TripleDESCryptoServiceProvider
            {
                Key = tdesKey,
                Mode = CipherMode.ECB, //CBC, CFB, CTS, ECB (default), OFB
                Padding = PaddingMode.PKCS7
            };
            try
            {
                var decryptor = tdesAlgorithm.CreateDecryptor();
                results = decryptor.TransformFinalBlock(decryptedMessage, 0, decryptedMessage.Length);
            }
            catch
            {
                // A wrong key or bad padding leaves the input returned unchanged.
                return message;
            }
            finally
            {
                tdesAlgorithm.Clear();
                hashProvider.Clear();
            }
            // Each successful pass strips one layer, so a value encrypted twice is decrypted
            // twice; it stops when the result is no longer base64 or no longer decrypts.
            return DecryptString(utf8.GetString(results), passphrase);
        }

        /// <summary>
        /// Keys for the custom properties stored on Exchange contacts; the resource id is typed as
        /// an integer.
        /// </summary>
        public static PropertyName wbRessIdProp = new PropertyName("wbRessId", StandardPropertySet.Internet, MapiPropertyType.Integer);
        public static PropertyName wbLastUpdated = new PropertyName("wbLastUpdated", StandardPropertySet.Internet, MapiPropertyType.String);



        public static int GetRessId(this Independentsoft.Exchange.Contact contact)
        {
            // A contact without the property yields 0.
            if (contact.ExtendedProperties[Util.wbRessIdProp] == null)
            {
                return 0;
            }
            string id = contact.ExtendedProperties[Util.wbRessIdProp].Value;

            int ressId = 0;
            // A value that doesn't parse also leaves ressId at 0, so callers can't tell it apart
            // from a missing property.
            int.TryParse(id, out ressId);
            return ressId;
        }
    }
}
