namespace App
{
    public class Base64Helper
    {
        /// <summary>
        /// Converts string to Base64 string.
        /// </summary>
        public static string EncodeBase64(string text)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text));
        }
        /// <summary>
        /// Converts Base64 string to string.
        /// </summary>
        public static string DecodeBase64(string text)
        {
            return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(text));
        }
    }
}
