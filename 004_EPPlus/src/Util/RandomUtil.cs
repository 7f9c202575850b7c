/*
 * Builds random alphanumeric strings from a cryptographic random generator, using four random
 * bytes per character. An overload keeps regenerating until the result is not one of the strings
 * in a given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace EPPlus.Util
{
    class RandomUtil
    {
        /// <summary>
        /// ランダム文字列生成の文字数のデフォルト値
        /// </summary>
        public static readonly int DefaultRandomStringLength = 10;

        /// <summary>
        /// 文字数を指定して文字列ランダム生成
        /// </summary>
        /// <param name="length">生成する文字数</param>
        /// <returns>生成した文字数分のランダム文字列</returns>
        public static string GenerateRandomString(int length)
        {
            using (var secureRandom = new RNGCryptoServiceProvider())
            {
                // 62 characters; each position draws four fresh bytes, reads them as a uint and
                // reduces it modulo 62 to pick an index, e.g. 125 % 62 = 1 selects 'B'.
                string seeds = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                var buffer = new byte[4];
                // A length of 0 gives an empty string, and a negative length makes
                // Enumerable.Range throw.
                return new string(Enumerable.Range(0, length)
                    .Select(_ =>
                    {
                        secureRandom.GetBytes(buffer);
                        return seeds[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)seeds.Length)];
                    })
                    .ToArray());
            }
        }

        /// <summary>
        /// 文字数を指定して文字列ランダム生成
        /// </summary>
        /// <param name="length">生成する文字数</param>
        /// <param name="passString">合格とする文字列</param>
        /// <returns>生成した文字数分のランダム文字列</returns>
        public static string GenerateRandomString(int length, List<string> passString)
        {
            var randomStr = string.Empty;
            do
            {
                randomStr = GenerateRandomString(length);
            } while (passString.Contains(randomStr));
            return randomStr;
        }
    }
}
