/*
 * Exercises the update loader against a throwaway HTTP server. Each test instance makes its own
 * folder tree with server, local and temporary subfolders, serves the server folder on a free
 * loopback port, and writes the loader's config file there through Loader. Tests then load that
 * config synchronously or asynchronously. They check update detection, downloads with hash checks,
 * rewriting the config from local files, and refusal of malformed lines. The class is also the
 * IHost that receives progress text, and Dispose stops the server and deletes the tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.Updater;
using Xunit;

namespace Jalmenex.Tests
{
    /// <summary>
    /// Загрузчик обновлений против папки, которую тест раздаёт с 127.0.0.1 через HttpListener.
    /// </summary>
    public class UpdaterTests : IDisposable, IHost
    {
        /// <summary>
        /// A unique relative folder per instance; xUnit builds a new instance for each test, so
        /// tests do not share files.
        /// </summary>
        private readonly string root = "upd" + Guid.NewGuid().ToString("N");
        private readonly string server, local, tmp, url;
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Holds the progress strings passed to IHost.SetText; downloads finish on pool threads, so
        /// every access takes the lock.
        /// </summary>
        private readonly List<string> texts = new List<string>();

        static UpdaterTests()
        {
            // LoaderOfUpdates запоминает SynchronizationContext.Current при инициализации типа: задать контекст до неё.
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // RunClassConstructor runs the type initializer at most once per application domain,
            // so this must happen before any test touches LoaderOfUpdates; the previous context is
            // then restored for the test runner.
            RuntimeHelpers.RunClassConstructor(typeof(LoaderOfUpdates).TypeHandle);
            SynchronizationContext.SetSynchronizationContext(old);
        }

        public UpdaterTests()
        {
            server = Directory.CreateDirectory(Path.Combine(root, "srv")).FullName;
            local = Directory.CreateDirectory(Path.Combine(root, "loc")).FullName;
            tmp = Path.GetFullPath(Path.Combine(root, "tmp"));
            // Binding port 0 lets the OS pick a free port, which is read and released so
            // HttpListener can claim it on the same address.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext c;
                    // GetContext blocks for the next request and throws once Dispose closes the
                    // listener, which ends this loop.
                    try { c = listener.GetContext(); }
                    catch (Exception) { return; }
                    // The URL path maps straight into the server folder, e.g. /a.txt becomes
                    // srv/a.txt; a missing file gets a 404 response.
                    string file = Path.Combine(server, c.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        c.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else
                        c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            // Closing first stops the serving loop before the folders it reads from are removed.
            listener.Close();
            Directory.Delete(root, true);
        }

        void IHost.SetText(string text)
        {
            lock (texts) texts.Add(text);
        }

        private static string Md5(string path)
        {
            // Produces 32 uppercase hex digits without dashes, the form the config lines below
            // carry.
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", string.Empty);
        }

        private LoaderOfUpdates Loader(params string[] configLines)
        {
            // The lines are joined with Environment.NewLine and served as the config file; the
            // returned loader has not read it yet, so tests call LoadConfigFile themselves.
            File.WriteAllText(Path.Combine(server, Constants.ConfigFileName), string.Join(Environment.NewLine, configLines));
            return new LoaderOfUpdates(url, tmp);
        }

        [Fact]
        public async Task LoadConfigFileReadsTheListSyncAndAsync()
        {
            File.WriteAllText(Path.Combine(local, "a.txt"), "old");
            var sync = Loader("File: a.txt 0123", "Comment line");
            // Before the config is loaded the loader knows no files, so nothing counts as an
            // update; after loading, "0123" differs from the hash of "old".
            Assert.False(sync.ExistUpdates(local));
            sync.LoadConfigFile(Constants.ConfigFileName);
            Assert.True(sync.ExistUpdates(local));

            var async = new LoaderOfUpdates(url, tmp);
            var done = new TaskCompletionSource<Exception>();
            // The callback gets null on success, and WhenAny with a 10 s delay turns a callback
            // that never arrives into a failed assertion instead of a hang.
            async.LoadConfigFileAsync(Constants.ConfigFileName, ex => done.TrySetResult(ex));
            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(10000)));
            Assert.Null(await done.Task);
            Assert.True(async.ExistUpdates(local));

            var missing = new LoaderOfUpdates(url, tmp);
            // none.cfg is absent from the server folder, so the 404 surfaces as an
            // UpdaterException wrapping the WebException.
            var error = Assert.Throws<UpdaterException>(() => missing.LoadConfigFile("none.cfg"));
            Assert.Equal("Произошла ошибка загрузки файла!", error.Message);
            Assert.IsType<WebException>(error.InnerException);
        }

        /// <summary>
        /// The cases in order: matching hash gives no update; differing hash gives an update;
        /// missing local file gives an update; missing file marked Delete gives none; existing file
        /// marked Delete gives an update; lib.dll at version 0 against a listed Version 1 gives an
        /// update; a listed Version 0 gives none.
        /// </summary>
        [Theory]
        [InlineData("File: a.txt {0}", false)]
        [InlineData("File: a.txt 0123", true)]
        [InlineData("File: b.txt 0", true)]
        [InlineData("File: b.txt 0 Delete", false)]
        [InlineData("File: a.txt 0 Delete", true)]
        [InlineData("File: x 0; FileComparison: lib.dll; Version: 1", true)]
        [InlineData("File: x 0; FileComparison: lib.dll; Version: 0", false)]
        public void ExistUpdatesComparesHashesAndVersions(string line, bool expected)
        {
            string a = Path.Combine(local, "a.txt");
            File.WriteAllText(a, "local");
            // Версия 1.0.0.0: ProductPrivatePart = 0.
            File.Copy(typeof(LoaderOfUpdates).Assembly.Location, Path.Combine(local, "lib.dll"));
            // {0} is filled with the real hash of the local a.txt, and the other lines ignore the
            // argument.
            var loader = Loader(string.Format(line, Md5(a)));
            loader.LoadConfigFile(Constants.ConfigFileName);
            Assert.Equal(expected, loader.ExistUpdates(local));
        }

        [Fact]
        public async Task RunDownloadsUpdatesAndLeavesHashErrors()
        {
            File.WriteAllText(Path.Combine(server, "a.txt"), "new");
            File.WriteAllText(Path.Combine(server, "b.txt"), "served");
            File.WriteAllText(Path.Combine(local, "a.txt"), "old");
            File.WriteAllText(Path.Combine(local, "same.txt"), "same");
            // a.txt lists the server copy's hash, b.txt lists a hash no download can match, and
            // same.txt lists the hash it already has locally, so only the first two appear in the
            // result.
            var loader = Loader("File: a.txt " + Md5(Path.Combine(server, "a.txt")),
                "File: b.txt 0123456789ABCDEF0123456789ABCDEF",
                "File: same.txt " + Md5(Path.Combine(local, "same.txt")));
            loader.LoadConfigFile(Constants.ConfigFileName);
            var done = new TaskCompletionSource<IList<Parameter>>();
            loader.AllTasksCompleted += (s, e) => done.TrySetResult(e.List);

            loader.Run(local, this);

            Assert.Same(done.Task, await Task.WhenAny(done.Task, Task.Delay(10000)));
            var list = await done.Task;
            Assert.Equal(new[] { "a.txt", "b.txt" }, list.Select(p => p.Name));
            Assert.True(list.All(p => p.IsUpdated));
            Assert.Null(list[0].Error);
            Assert.Equal("new", File.ReadAllText(Path.Combine(local, "a.txt")));
            // b.txt was fetched but failed the hash check: it stays flagged IsUpdated, carries
            // this error, and is not placed in the local folder.
            Assert.Equal("Внимание! Файл b.txt может не соответствовать серверной копии!", list[1].Error);
            Assert.False(File.Exists(Path.Combine(local, "b.txt")));
            // Progress text can arrive after AllTasksCompleted, so the test waits up to 5 s;
            // exactly one message is expected, counting one good file out of two.
            SpinWait.SpinUntil(() => { lock (texts) return texts.Count > 0; }, 5000);
            lock (texts) Assert.Equal("Загружено 1 из 2", texts.Single());

            // Загрузки завершаются в потоках пула и считают хэши одновременно.
            var hashes = await Task.WhenAll(Enumerable.Range(0, 8).Select(i => Task.Run(() =>
                Enumerable.Range(0, 200).Select(j => Hash.ComputeMD5Checksum(Path.Combine(local, "a.txt"))).ToList())));
            // 8 tasks × 200 calls give 1600 hashes, and each one must equal the hash recorded for
            // the downloaded a.txt.
            Assert.All(hashes.SelectMany(h => h), h => Assert.Equal(list[0].Hash, h));
        }

        [Fact]
        public void UpdateConfigWritesALineAFileWithMd5AndFlags()
        {
            File.WriteAllText(Path.Combine(local, "a.txt"), "content");
            var loader = Loader("File: a.txt 0 PostExecutable; CommandArguments: -q", "File: none.txt 0 Delete");
            loader.LoadConfigFile(Constants.ConfigFileName);

            // UpdateConfig replaces each listed hash with the MD5 of the local file and keeps
            // flags and extra keys. none.txt does not exist, so its line keeps 0. Every line, the
            // last included, ends with Environment.NewLine.
            string config = loader.UpdateConfig(local);

            Assert.Equal("File: a.txt " + Md5(Path.Combine(local, "a.txt")) + " PostExecutable; CommandArguments: -q" + Environment.NewLine
                + "File: none.txt 0 Delete" + Environment.NewLine, config);
        }

        /// <summary>
        /// Messages are compared verbatim, including the embedded \n\n. The cases are a File key
        /// without a name, a line with Version ahead of File, and CommandArguments without the
        /// PostExecutable flag.
        /// </summary>
        [Theory]
        [InlineData("File:", "Ошибка! в строке файла конфигурации указано, что требуется обновлят файл.\n\nНо имя файла не указано в этой строке.")]
        [InlineData("Version: 2; File: a.txt 0", "Ошибка! Не указана версия для файла.")]
        [InlineData("File: a.txt 0; CommandArguments: -q", "Ошибка! Аргумент \"PostExecutable\" должен быть указан правильно.")]
        public void BadConfigLinesAreRefused(string line, string message)
        {
            var loader = Loader(line);
            var error = Assert.Throws<UpdaterException>(() => loader.LoadConfigFile(Constants.ConfigFileName));
            Assert.Equal(message, error.Message);
        }
    }
}
