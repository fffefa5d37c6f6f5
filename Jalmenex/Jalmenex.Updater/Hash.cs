/*
 * Computes a file's MD5 checksum as uppercase hex without separators. LoaderOfUpdates compares
 * this value with the hashes listed in the configuration file. Path and access errors are rethrown
 * as UpdaterException, while IOException passes through unchanged.
 */
using System.Security.Cryptography;
using System.IO;
using System;

namespace Jalmenex.Updater
{
    /// <summary>
    /// Вычисляет хэш-сумму для файла.
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// A single MD5 instance is shared by all callers. It is locked around ComputeHash because
        /// the loader's completion callbacks can hash files on several pool threads at once.
        /// </summary>
        private static MD5 md5 = new MD5CryptoServiceProvider();

        /// <summary>
        /// Вычисляет контрольную сумму MD5 для файла.
        /// </summary>
        /// <param name="path">Путь к файлу.</param>
        /// <returns>Контрольная сумма.</returns>
        /// <exception cref="System.IO.IOException">Ошибки ввода-вывода.</exception>
        public static string ComputeMD5Checksum(string path)
        {
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    // The whole file is read into one buffer sized from the stream length before
                    // hashing.
                    byte[] fileData = new byte[fs.Length];
                    fs.Read(fileData, 0, (int)fs.Length);
                    byte[] checkSum;
                    lock (md5)
                        checkSum = md5.ComputeHash(fileData);
                    // BitConverter gives "AB-CD-..."; removing the dashes leaves 32 uppercase hex
                    // characters.
                    return BitConverter.ToString(checkSum).Replace("-", string.Empty);
                }
            }
            catch (ArgumentException ex)
            {
                // Callers such as IsNeedUpdate treat this UpdaterException differently from the
                // IOException that is left unwrapped.
                throw new UpdaterException(ex.Message, ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UpdaterException(ex.Message, ex);
            }
        }
    }
}
