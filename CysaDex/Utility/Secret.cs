using System;
using System.Security.Cryptography;
using System.Text;

namespace CysaDex.Utility
{
    /// <summary>
    /// DES加解密（Base64文本），用于保存的密码和DBPassword设置
    /// </summary>
    public static class Secret
    {
        private static readonly byte[] m_key = Encoding.ASCII.GetBytes("CysaDex8");
        private static readonly byte[] m_iv = Encoding.ASCII.GetBytes("WeighBr8");

        /// <summary>
        /// 加密，返回Base64文本
        /// </summary>
        public static string DESEncryption(string plainText)
        {
            using (DES des = DES.Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                return Convert.ToBase64String(des.CreateEncryptor(m_key, m_iv).TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 解密Base64文本
        /// </summary>
        public static string DESDecrypt(string cipherText)
        {
            using (DES des = DES.Create())
            {
                byte[] data = Convert.FromBase64String(cipherText ?? string.Empty);
                return Encoding.UTF8.GetString(des.CreateDecryptor(m_key, m_iv).TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
