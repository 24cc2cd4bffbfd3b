using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MelleNo2Klient
{
    /// <summary>
    /// Async file helpers that honour cancellation between 80 KB chunks and create missing parent
    /// folders before writing.
    /// </summary>
    internal static class FileTools
    {
        // Uważam że ten rozmiar bufora daje rozsądny balans memory/perf
        private const int BUFFER_SIZE = Consts.BUFFER_SIZE; // 80 KB
        
        /// <summary>
        /// Zapisuje plik binarny asynchronicznie
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bytes"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static async Task WriteAllBytesAsync(string path, byte[] bytes, CancellationToken cancellationToken = default)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (bytes == null) throw new ArgumentNullException(nameof(bytes));

            cancellationToken.ThrowIfCancellationRequested();

            // Tworzymy katalog jeśli brak
            var dir = Path.GetDirectoryName(path);
            // GetDirectoryName gives an empty string for a bare file name, which CreateDirectory
            // would reject, so the current folder is used as is.
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // Używam FileStream z trybem async i dużym buforem. Gwarantuję flush i uczciwe podejście do exceptions.
            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None,
                                           bufferSize: BUFFER_SIZE, useAsync: true))
            {
                int offset = 0;
                int remaining = bytes.Length;

                // Writing in BUFFER_SIZE chunks lets cancellation stop a large write between
                // chunks; an empty array writes nothing and leaves an empty file.
                while (remaining > 0)
                {
                    // A cancellation after some chunks leaves a partially written file behind.
                    cancellationToken.ThrowIfCancellationRequested();

                    // Example: 200000 bytes are written as 81920, 81920 and 36160.
                    int toWrite = Math.Min(BUFFER_SIZE, remaining);
                    await fs.WriteAsync(bytes, offset, toWrite).ConfigureAwait(false);
                    offset += toWrite;
                    remaining -= toWrite;
                }

                // Upewniamy się, że dane zostały zaflushowane
                await fs.FlushAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Zapisuje text w formacie UTF8 bez BOM
        /// </summary>
        /// <param name="path">Ścieżka docelowa</param>
        /// <param name="content">Dane do zapisu</param>
        /// <param name="cancellationToken">Token anulowania</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static async Task WriteAllTextAsync(string path, string content, CancellationToken cancellationToken = default)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (content == null) throw new ArgumentNullException(nameof(content));

            // Checked before any folder is created, so a cancelled call touches nothing on disk.
            cancellationToken.ThrowIfCancellationRequested();

            // Tworzymy katalog jeśli brak
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // UTF8 bez BOM
            var encoding = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false);
            byte[] bytes = encoding.GetBytes(content);

            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None,
                                           bufferSize: BUFFER_SIZE, useAsync: true))
            {
                int offset = 0;
                int remaining = bytes.Length;

                while (remaining > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    int toWrite = Math.Min(BUFFER_SIZE, remaining);
                    await fs.WriteAsync(bytes, offset, toWrite).ConfigureAwait(false);
                    offset += toWrite;
                    remaining -= toWrite;
                }

                await fs.FlushAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Zapisuje text z określonym encodingiem
        /// </summary>
        /// <param name="path">Ścieżka docelowa</param>
        /// <param name="content">Dane do zapisu</param>
        /// <param name="encoding">Enkoding</param>
        /// <param name="cancellationToken">Token anulowania</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="ArgumentException"></exception>
        public static async Task WriteAllTextAsync(string path, string content, Encoding encoding, CancellationToken cancellationToken = default)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (content == null) throw new ArgumentNullException(nameof(content));

            cancellationToken.ThrowIfCancellationRequested();

            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }

            // encoding is not checked, so a null encoding fails here with a
            // NullReferenceException.
            byte[] bytes = encoding.GetBytes(content);

            using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None,
                                           bufferSize: BUFFER_SIZE, useAsync: true))
            {
                int offset = 0;
                int remaining = bytes.Length;

                while (remaining > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    int toWrite = Math.Min(BUFFER_SIZE, remaining);
                    await fs.WriteAsync(bytes, offset, toWrite).ConfigureAwait(false);
                    offset += toWrite;
                    remaining -= toWrite;
                }

                await fs.FlushAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Odczytuje plik binarny asynchronicznie.
        /// </summary>
        /// <param name="path">Ścieżka pliku (wymagane).</param>
        /// <param name="cancellationToken">Opcjonalny token anulowania.</param>
        /// <returns>Task resultujący byte[] z zawartością pliku.</returns>
        /// <exception cref="ArgumentNullException">path == null</exception>
        public static async Task<byte[]> ReadAllBytesAsync(string path, CancellationToken cancellationToken = default)
        {
            // A missing file surfaces as the FileStream exception, not as an empty result.
            if (path == null) throw new ArgumentNullException(nameof(path));

            cancellationToken.ThrowIfCancellationRequested();

            // Używamy FileStream z trybem asynchronicznym i dużym buforem.
            // Plik otwarty tylko do odczytu z ShareRead, aby umożliwić równoczesny dostęp do odczytu.
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
                                           bufferSize: BUFFER_SIZE, useAsync: true))
            {
                // Próbujemy wykorzystać długość pliku jako capacity dla MemoryStream (o ile dostępna i sensowna).
                MemoryStream ms;
                // Length may throw on some streams; reading then continues with a growable buffer.
                try
                {
                    long length = fs.Length;
                    // Sizing the stream up front avoids repeated regrowth; zero and lengths above
                    // int.MaxValue fall back to the default capacity.
                    if (length > 0 && length <= int.MaxValue)
                    {
                        ms = new MemoryStream((int)length);
                    }
                    else
                    {
                        ms = new MemoryStream();
                    }
                }
                catch
                {
                    // W wypadku wyjątków przy próbie pobrania length używamy defaultowego MemoryStream
                    ms = new MemoryStream();
                }

                using (ms)
                {
                    var buffer = new byte[BUFFER_SIZE];
                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // The loop reads until ReadAsync returns 0, so files that grow or report a
                        // wrong length are still read completely.
                        int read = await fs.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false);
                        if (read == 0) break;
                        await ms.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);
                    }

                    // ToArray copies exactly the bytes read, not the whole capacity.
                    return ms.ToArray();
                }
            }
        }

        /// <summary>
        /// Zwraca ścieżkę tymczasowego folderu przesyłki
        /// </summary>
        /// <param name="idPrzesylki"></param>
        /// <returns></returns>
        public static string PobierzFolderTymczasowyPrzesylki(string idPrzesylki)
        {
            // idPrzesylki becomes a subfolder name under the shared temp folder; an absolute path
            // here would make Path.Combine discard the temp root.
            return Path.Combine(PobierzFolderTymczasowy(), idPrzesylki);
        }
        /// <summary>
        /// Zwraca ścieżkę tymczasowego folderu
        /// </summary>
        /// <returns></returns>
        public static string PobierzFolderTymczasowy()
        {
            // One fixed folder under the user's temp path, shared by all shipments; the path is
            // only built, not created.
            return Path.Combine(Path.GetTempPath(), Consts.MELLENO_TEMP_FOLDER);
        }
    }
}
