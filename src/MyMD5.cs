/*
 * One static helper that turns text into an MD5 hex digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace MarkManager
{
    static class MyMD5
    {
        //密码的MD5：文本UTF-8字节的MD5，32位小写十六进制
        public static string MyMD5String(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
