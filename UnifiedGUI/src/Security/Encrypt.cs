/*
 * Passes a string to the native ts_encrypt entry point in ts_utils.dll, with an 800-character
 * StringBuilder as the output buffer. It returns the string the native function returns.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace UnifiedGUI.Security
{
    internal static class Encrypt
    {
        #region Methods

        [DllImport("ts_utils.dll", EntryPoint = "ts_encrypt")]
        private static extern string ts_utils(string inputData, int datalen, StringBuilder encryptedData);

        public static string encrypt_password(string inputData)
        {
            int len = inputData.Length;
            const int MAX_LEN = 800;
            // The buffer capacity, MAX_LEN, is also the value given to the native call's length
            // argument.
            var encryptedData = new StringBuilder(MAX_LEN);
            return ts_utils(inputData, MAX_LEN, encryptedData);
        }

        #endregion
    }
}
