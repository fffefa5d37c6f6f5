/*
 * Downloads a remote configuration file and parses it through AnalyserConfigLines into a shared
 * parameters list. It then uses that list to decide which local files differ from the server, and
 * downloads those files into a temporary folder on thread-pool threads. Each download is checked
 * by MD5, moved into the target folder, and reported as progress through IHost via a captured
 * SynchronizationContext. AllTasksCompleted is raised once the selected set is done.
 * LoadConfigFile or LoadConfigFileAsync must run before ExistUpdates, Run or UpdateConfig, because
 * those only read the list that loading fills.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Resources;
using System.Globalization;
using System.Net.Cache;
using System.Runtime.Remoting.Messaging;

namespace Jalmenex.Updater
{
    /// <summary>
    /// Событие AllTasksCompleted.
    /// Используется в LoaderOfUpdates.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ListEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Holds the reference it was constructed with. Run passes its own listUpdated, so handlers
        /// see the Error field set on each failed Parameter.
        /// </summary>
        private IList<T> list;

        public IList<T> List
        {
            get { return list; }
        }

        public ListEventArgs(IList<T> list)
        {
            this.list = list;
        }
    }

    /// <summary>
    /// Загружает файлы из списка обновлений.
    /// </summary>
    public sealed class LoaderOfUpdates
    {
        /// <summary>
        /// Filled by the config-loading methods and read by ExistUpdates, Run and UpdateConfig.
        /// Loading again appends to the existing entries.
        /// </summary>
        private List<Parameter> parameters;
        private string tmpFolder;
        private string baseAddress;
        private ResourceManager managerResources;
        /// <summary>
        /// Captured during type initialization, from whichever thread triggers it. Run posts every
        /// progress update through this context.
        /// </summary>
        private static readonly SynchronizationContext context = SynchronizationContext.Current;
        private static readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private EventHandler<ListEventArgs<Parameter>> allTasksCompleted;
        private readonly object lockEvents = new object();

        /// <summary>
        /// Adding and removing handlers is locked so that subscriptions from different threads are
        /// not lost. FireAllTasksCompleted invokes a snapshot of the delegate.
        /// </summary>
        public event EventHandler<ListEventArgs<Parameter>> AllTasksCompleted
        {
            add
            {
                lock (lockEvents)
                {
                    allTasksCompleted += value;
                }
            }
            remove
            {
                lock (lockEvents)
                {
                    allTasksCompleted -= value;
                }
            }
        }

        /// <summary>
        /// Создает загрузчик обновлений.
        /// </summary>
        /// <param name="baseAddress">Путь к папке, на сервере, из которой загружать обновления.</param>
        /// <param name="tmpFolder">Временная папка (полный путь) для загрузки обновлений.</param>
        public LoaderOfUpdates(string baseAddress, string tmpFolder)
        {
            this.baseAddress = baseAddress;
            this.tmpFolder = tmpFolder;
            this.managerResources = new ResourceManager(typeof(Properties.Resources));
            this.parameters = new List<Parameter>();

            // Resources.Culture is static, so this changes the language of every resource message
            // in the library, not only for this instance.
            Properties.Resources.Culture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Загружает фал конфигурации с удаленного ресурса.
        /// </summary>
        /// <param name="fileConfig"></param>
        /// <exception cref="Jalmenex.Updater.UpdaterException">Если при загрузке возникла оишбка.</exception>
        /// <seealso cref="Jalmenex.Updater.Properties.Resources"/>
        public void LoadConfigFile(string fileConfig)
        {
            // Synchronous variant. The text is split on each character of Environment.NewLine with
            // empty entries removed, so CR/LF pairs and blank lines produce no empty config lines.
            try
            {
                String file;
                // LoadFile has already disposed its WebClient, but the returned stream stays open
                // until this StreamReader closes it.
                using (StreamReader sr = new StreamReader(LoadFile(baseAddress, fileConfig)))
                    file = sr.ReadToEnd();
                string[] lines = file.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                AnalyserConfigLines.Analysis(lines, this.parameters);
            }
            catch (WebException ex)
            {
                // WebException and ArgumentException map to the download-error message, and
                // IOException maps to the parse-error message. An UpdaterException thrown by the
                // parser passes through as is.
                throw new UpdaterException(Properties.Resources.String1, ex);
            }
            catch (IOException ex)
            {
                throw new UpdaterException(Properties.Resources.String2, ex);
            }
            catch (ArgumentException ex)
            {
                throw new UpdaterException(Properties.Resources.String1, ex);
            }
        }

        /// <summary>
        /// Загружает файл конфигурации с удаленного ресурса в асинхронном режиме.
        /// </summary>
        /// <param name="fileConfig">Полный путь к файлу конфигурации.</param>
        /// <param name="callback">Функция закрытия. Вспомогательная функция.</param>
        public WebClient LoadConfigFileAsync(string fileConfig, Action<Exception> callback)
        {
            // Runs the same parsing when the download finishes. The callback then receives null on
            // success or the wrapped exception, and download errors go to the same callback. If
            // the returned WebClient is cancelled, neither callback runs.
            return LoadFileAsync(baseAddress, fileConfig,
                (stream) =>
                    {
                        Exception ex = null;
                        try
                        {
                            string file;
                            using (StreamReader sr = new StreamReader(stream))
                            {
                                file = sr.ReadToEnd();
                            }
                            string[] lines = file.Split(Environment.NewLine.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            AnalyserConfigLines.Analysis(lines, this.parameters);
                        }
                        catch (IOException e)
                        {
                            ex = new UpdaterException(Properties.Resources.String2, e);
                        }
                        catch (ArgumentException e)
                        {
                            ex = new UpdaterException(Properties.Resources.String2, e);
                        }
                        finally
                        {
                            // The caller's callback runs only after the reader has closed the
                            // stream, whether parsing succeeded or failed.
                            callback(ex);
                        }
                    },
                (ex) =>
                {
                    callback(ex);
                });
        }

        /// <summary>
        /// Выбирать требующие обновления файлы и создать на основе этого список с секциями.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <returns>Конфигурационный файл, с описанием устаревших версий.</returns>
        public string UpdateConfig(string sourcePath)
        {
            // Writes one line per parameter, in the format AnalyserConfigLines reads, describing
            // the local copy under sourcePath. Example: an existing a.dll with flag PostExecutable
            // gives "File: a.dll <MD5> PostExecutable", and a missing file writes "0" in place of
            // the hash.
            var sb = new StringBuilder();

            foreach (Parameter p in parameters)
            {
                bool isCompareFiles = !string.IsNullOrEmpty(p.FileComparison);
                // When SourceFileName is set, it names the local file to hash instead of Name.
                string fullNameComp = Path.GetFullPath(Path.Combine(sourcePath, string.IsNullOrEmpty(p.SourceFileName) ? p.Name : p.SourceFileName));
                FileVersionInfo info;
                try
                {
                    // The version is read from the FileComparison file when one is set, otherwise
                    // from the hashed file. A missing file raises FileNotFoundException, an
                    // IOException, so info becomes null and no Version is written.
                    info = FileVersionInfo.GetVersionInfo(isCompareFiles ? Path.GetFullPath(Path.Combine(sourcePath, p.FileComparison)) : fullNameComp);
                }
                catch (IOException)
                {
                    info = null;
                }

                sb.Append("File: " + p.Name + " " + (File.Exists(fullNameComp) ? Hash.ComputeMD5Checksum(fullNameComp) : "0"));

                if (p.Flags != Flags.None)
                    sb.Append(" " + p.Flags.ToString().Replace(" ", string.Empty));

                if (!string.IsNullOrEmpty(p.CommandArguments))
                    sb.Append("; CommandArguments: " + p.CommandArguments);

                if (!string.IsNullOrEmpty(p.FileComparison))
                    sb.Append("; FileComparison: " + p.FileComparison);

                if (info != null)
                {
                    if ((isCompareFiles || p.Version >= 0) && !string.IsNullOrEmpty(info.ProductVersion))
                        sb.Append("; Version: " + info.ProductPrivatePart);
                }

                if (!string.IsNullOrEmpty(p.SourceFileName))
                    sb.Append("; SourceFileName: " + p.SourceFileName);

                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Opens the response stream with caching disabled and no credentials, resolving address
        /// against baseAddress. The WebClient is disposed on return, so the caller owns and must
        /// close the stream.
        /// </summary>
        private static Stream LoadFile(string baseAddress, string address)
        {
            using (var client = new WebClient())
            {
                client.Proxy = WebRequest.DefaultWebProxy;
                client.UseDefaultCredentials = false;
                client.BaseAddress = baseAddress;
                client.Credentials = null;
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                return client.OpenRead(address);
            }
        }

        /// <summary>
        /// Загружает ресурс в асинхронном режиме.
        /// </summary>
        /// <param name="baseAddress">Базовый адрес.</param>
        /// <param name="address">Полный путь.</param>
        /// <param name="callbackResult">Запускается при успешном завершении операции.</param>
        /// <param name="callbackException">Запускается при неудачном завершении операции.</param>
        /// <returns>WebClient. Если загруза произошла успешно, то поток надо будет закрыть.</returns>
        public static WebClient LoadFileAsync(string baseAddress, string address, Action<Stream> callbackResult, Action<Exception> callbackException)
        {
            // The client is disposed by the completion handler. It is returned so the caller can
            // cancel the request.
            var client = new WebClient();
            try
            {
                client.Proxy = WebRequest.DefaultWebProxy;
                client.UseDefaultCredentials = false;
                client.BaseAddress = baseAddress;
                client.Credentials = null;
                client.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);

                OpenReadCompletedEventHandler f = null;
                // f is declared first so the lambda can refer to itself. It detaches itself so the
                // handler runs only once for this client.
                f = (sender, e) =>
                {
                    client.OpenReadCompleted -= f;
                    try
                    {
                        if (!e.Cancelled)
                        {
                            if (e.Error != null)
                            {
                                callbackException(new UpdaterException(Properties.Resources.String1, e.Error));
                            }
                            else if (e.Result != null)
                            {
                                callbackResult(e.Result);
                                // The stream is disposed as soon as callbackResult returns, so the
                                // callback must read it synchronously.
                                e.Result.Dispose();
                            }
                        }
                    }
                    finally
                    {
                        client.Dispose();
                    }
                };
                client.OpenReadCompleted += f;
                // The relative Uri is combined with BaseAddress by WebClient.
                client.OpenReadAsync(new Uri(address, UriKind.Relative));
            }
            catch (ArgumentException e)
            {
                // Errors thrown while starting the request reach callbackException unwrapped.
                // Errors that arrive later are wrapped in UpdaterException.
                callbackException(e);
            }
            catch (WebException e)
            {
                callbackException(e);
            }
            return client;
        }

        /// <summary>
        /// Проверяет есть ли устаревшие элементы (файлы).
        /// </summary>
        /// <param name="sourcePath">Корневой каталог.</param>
        /// <returns>Результат проверки.</returns>
        public bool ExistUpdates(string sourcePath)
        {
            // True when at least one parameter needs an update under IsNeedUpdate's rules.
            if (parameters.Count == 0)
                return false;
            return parameters.Exists((item) => IsNeedUpdate(item, sourcePath));
        }

        private static bool IsNeedUpdate(Parameter p, string sourcePath)
        {
            string file = Path.Combine(sourcePath, string.IsNullOrEmpty(p.FileComparison) ? p.Name : p.FileComparison);
            // A Delete-flagged file that is already gone needs no action.
            if ((p.Flags & Flags.Delete) != 0 && !File.Exists(file))
                return false;

            try
            {
                if (string.IsNullOrEmpty(p.FileComparison))
                    return !string.Equals(p.Hash, Hash.ComputeMD5Checksum(file), StringComparison.Ordinal);
                else
                {
                    FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);
                    return info.ProductPrivatePart < p.Version;
                }
            }
            catch (IOException)
            {
                // An IOException, such as a missing file, counts as needing an update, so the file
                // gets downloaded. An UpdaterException from Hash (a bad path or denied access)
                // counts as not needing one.
                return true;
            }
            catch (UpdaterException)
            {
                return false;
            }
        }

        /// <summary>
        /// Загружает файлы из списка обновлений.
        /// </summary>
        /// <param name="sourcePath">Путь на локальном компьютере, куда загружать файлы.</param>
        /// <param name="host">Надо обновлять какий-нибудь интерфейс пользователя в процессе обновлений.</param>
        public void Run(string sourcePath, IHost host)
        {
            // First pass: select the outdated entries. An outdated entry flagged BreakIfUpdated is
            // kept, and scanning stops after it.
            var  listUpdated = new List<Parameter>();

            foreach (Parameter p in this.parameters)
            {
                if (IsNeedUpdate(p, sourcePath))
                {
                    listUpdated.Add(p);
                    Trace.WriteLine("Обновить " + p);
                    if ((p.Flags & Flags.BreakIfUpdated) != 0)
                        break;
                }
            }

            // With nothing to update, the event fires synchronously here. The loop below then
            // starts no downloads.
            if (listUpdated.Count == 0)
                FireAllTasksCompleted(listUpdated);

            int count = 0;
            // Runs on a pool thread after each download delegate finishes. EndInvoke rethrows any
            // download exception, and any failure is stored in p.Error instead of being thrown.
            AsyncCallback callback = (ar) =>
                {
                    var res = ar as AsyncResult;
                    var p = res.AsyncState as Parameter;
                    try
                    {
                        (res.AsyncDelegate as MethodInvoker<Parameter>).EndInvoke(ar);
                        // Delete-flagged entries have no downloaded file, so they skip the hash
                        // check. This comparison ignores case, unlike the one in IsNeedUpdate.
                        if ((p.Flags & Flags.Delete) == 0 && !string.Equals(Hash.ComputeMD5Checksum(p.FileLoaded), p.Hash, StringComparison.OrdinalIgnoreCase))
                            throw new UpdaterException(string.Format(Properties.Resources.String6, p.Name));

                        string newPath = Path.Combine(sourcePath, p.Name);
                        string directory = Path.GetDirectoryName(newPath);

                        if (!Directory.Exists(directory))
                            Directory.CreateDirectory(directory);

                        // File.Move does not overwrite, so the old target is removed first. For
                        // Delete-flagged entries, this removal is the whole effect.
                        if (File.Exists(newPath))
                            File.Delete(newPath);

                        if ((p.Flags & Flags.Delete) == 0)
                            File.Move(p.FileLoaded, newPath);

                        // Callbacks run concurrently, hence Interlocked. Only successes are
                        // counted, so with one failure out of 5 the last text can read "3 of 5".
                        int loaded = Interlocked.Increment(ref count);
                        Trace.WriteLine("Файл " + p.Name + " загружен.");
                        // loaded is a local copy, so the posted text shows the count at this
                        // moment rather than a later value.
                        context.Post((e) => host.SetText(string.Format(Properties.Resources.String5, loaded, listUpdated.Count)), null);
                    }
                    catch (WebException)
                    {
                        p.Error = string.Format(Properties.Resources.String3, p.Name);
                    }
                    catch (IOException ex)
                    {
                        p.Error = ex.Message;
                    }
                    catch (UpdaterException ex)
                    {
                        p.Error = ex.Message;
                    }
                    catch (ArgumentException ex)
                    {
                        p.Error = ex.Message;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        p.Error = ex.Message;
                    }
                    finally
                    {
                        // Closes the wait handle of the delegate's IAsyncResult once the call has
                        // ended.
                        res.AsyncWaitHandle.Close();
                        lock (listUpdated)
                        {
                            // Marking and checking under one lock means the callback that marks
                            // the last entry raises the event. That happens on its pool thread,
                            // not through the context, and the list includes failed entries.
                            p.IsUpdated = true;
                            if (!listUpdated.Exists((item) => !item.IsUpdated))
                                FireAllTasksCompleted(listUpdated);
                        }
                    }
                };

            foreach (Parameter p in listUpdated)
            {
                // The temporary path mirrors Name's relative path under tmpFolder, and its
                // subdirectories are created before the download starts.
                p.FileLoaded = Path.Combine(this.tmpFolder, p.Name);
                string dir = Path.GetDirectoryName(p.FileLoaded);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // Copies the remote file to the temporary path in 4 KB chunks. Delete-flagged
                // entries download nothing.
                MethodInvoker<Parameter> method = (param) =>
                {
                    if ((param.Flags & Flags.Delete) != 0)
                        return;
                    byte[] read = new byte[4096];
                    using (Stream localStream = File.Create(param.FileLoaded))
                    {
                        using (Stream addressStream = LoadFile(this.baseAddress, param.Name))
                        {
                            int countRead;
                            while ((countRead = addressStream.Read(read, 0, read.Length)) > 0)
                            {
                                localStream.Write(read, 0, countRead);
                            }
                        }
                    }
                };

                // BeginInvoke runs the download on the thread pool and passes p as the state that
                // the callback reads back through AsyncState. Run returns as soon as every
                // download has started.
                method.BeginInvoke(p, callback, p);
            }
        }

        /// <summary>
        /// Copying the field to a local keeps a handler removed on another thread between the null
        /// check and the call from leaving a null delegate.
        /// </summary>
        private void FireAllTasksCompleted(IList<Parameter> list)
        {
            var f = this.allTasksCompleted;
            if (f != null)
                f(this, new ListEventArgs<Parameter>(list));
        }
    }
}
