// Протокол обмена с программируемым реле (последовательный порт с настройками из свойств Device; тайм-аут ответа 500 мс).
// Опознание: ПК -> 0x49 ('I').
//   Реле -> код загрузчика (ushort, little-endian, например 0xDE88), архитектура (1 байт: 8, 16 или 32),
//           длина имени (1 байт) и имя (ASCII), длина версии (1 байт) и версия внутреннего ПО (ASCII, вида "V2.5").
//   Нет ответа за тайм-аут — реле не подключено.
// Запись программы: ПК -> кадр (11 байт: адрес ushort little-endian, 8 байт данных, контрольная сумма — см. Frames),
//   реле -> 0x06 (кадр принят); любой другой ответ или его отсутствие — ошибка, запись прекращается. Так по каждому кадру.
namespace Jalmenex.GeneralData
{
    using System;
    using System.Collections;
    using System.IO;
    using System.IO.Ports;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Jalmenex.General;
    using Jalmenex.ProgrammableRelay;

    /// <summary>
    /// Программируемое реле, подключенное к последовательному порту: опрос (поиск) реле и запись программы.
    /// </summary>
    public class Device
    {
        private const byte IdentifyRequest = 0x49;
        private const byte Acknowledge = 0x06;
        private const int ReplyTimeout = 500;
        private const int ScanInterval = 1000;

        private readonly object portLock = new object();
        private readonly object threadLock = new object();
        private Thread scanThread;
        private ManualResetEvent stopEvent;
        private SerialPort port;

        /// <summary>
        /// Происходит перед открытием порта при каждом опросе реле.
        /// </summary>
        public event EventHandler OpeningSerialPort;

        /// <summary>
        /// Происходит по окончании опроса реле: Arg1 — 0 (реле найдено, заданы <see cref="Dev"/> и <see cref="Ver"/>),
        /// 1 (реле не отвечает), 2 (порт не открывается); Arg2 — пояснение.
        /// </summary>
        public event EventHandler<ActionEventArgs<int, string>> ScanningCompleted;

        /// <summary>
        /// Возвращает или устанавливает имя порта.
        /// </summary>
        public string PortName { get; set; } = "COM1";

        /// <summary>
        /// Возвращает или устанавливает скорость порта.
        /// </summary>
        public BaudRate BaudRate { get; set; } = BaudRate.Baud9600;

        /// <summary>
        /// Возвращает или устанавливает количество бит данных.
        /// </summary>
        public DataBits DataBits { get; set; } = DataBits.Eight;

        /// <summary>
        /// Возвращает или устанавливает контроль четности.
        /// </summary>
        public Parity Parity { get; set; } = Parity.None;

        /// <summary>
        /// Возвращает или устанавливает количество стоп-битов.
        /// </summary>
        public StopBits StopBits { get; set; } = StopBits.One;

        /// <summary>
        /// Возвращает описание найденного реле (Value — <see langword="null"/>, если реле не найдено).
        /// </summary>
        public StrongBox<DeviceDescription> Dev { get; } = new StrongBox<DeviceDescription>();

        /// <summary>
        /// Возвращает версию внутреннего ПО найденного реле, например "V2.5".
        /// </summary>
        public StrongBox<string> Ver { get; } = new StrongBox<string>();

        /// <summary>
        /// Заполняет список именами последовательных портов компьютера.
        /// </summary>
        /// <param name="list">Заполняемый список.</param>
        public static void ScanPort(IList list)
        {
            foreach (var name in SerialPort.GetPortNames())
            {
                list.Add(name);
            }
        }

        /// <summary>
        /// Запускает повторяющийся опрос реле в фоновом потоке (если он еще не запущен).
        /// </summary>
        public void StartScanning()
        {
            lock (this.threadLock)
            {
                if (this.scanThread != null)
                {
                    return;
                }

                var stop = new ManualResetEvent(false);
                this.stopEvent = stop;
                this.scanThread = new Thread(() => this.Scan(stop)) { IsBackground = true, Name = "Опрос реле" };
                this.scanThread.Start();
            }
        }

        /// <summary>
        /// Останавливает опрос реле и вызывает <paramref name="done"/>, когда поток опроса завершится:
        /// сразу, если опрос не идет, иначе — в контексте синхронизации вызывающего потока (если он есть).
        /// </summary>
        /// <param name="done">Действие после остановки опроса.</param>
        public void StopScanning(Action done)
        {
            var thread = this.Stop();
            if (thread == null)
            {
                done();
                return;
            }

            var scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            Task.Factory.StartNew(() => thread.Join()).ContinueWith(task => done(), CancellationToken.None, TaskContinuationOptions.HideScheduler, scheduler);
        }

        /// <summary>
        /// Останавливает опрос и закрывает порт.
        /// </summary>
        public void Close()
        {
            this.Stop();
            this.port?.Close();
        }

        /// <summary>
        /// Записывает в реле программу, разбитую на кадры.
        /// </summary>
        /// <param name="frames">Поток кадров по <see cref="Frames.FrameSize"/> байт.</param>
        /// <param name="error">Текст ошибки или <see langword="null"/>.</param>
        /// <param name="progress">Получает процент записанных кадров (0..100).</param>
        /// <returns><see langword="true"/>, если реле приняло все кадры.</returns>
        public bool WriteProgram(Stream frames, out string error, Action<decimal> progress)
        {
            lock (this.portLock)
            {
                try
                {
                    using (var port = this.OpenPort())
                    {
                        var frame = new byte[Frames.FrameSize];
                        long total = frames.Length - frames.Position;
                        long sent = 0;
                        progress(0);
                        while (frames.Read(frame, 0, frame.Length) == frame.Length)
                        {
                            port.Write(frame, 0, frame.Length);
                            if (port.ReadByte() != Acknowledge)
                            {
                                error = string.Format("Реле не приняло кадр по адресу 0x{0:X4}.", BitConverter.ToUInt16(frame, 0));
                                return false;
                            }

                            sent += frame.Length;
                            progress(sent * 100m / total);
                        }
                    }

                    error = null;
                    return true;
                }
                catch (TimeoutException)
                {
                    error = "Реле не отвечает.";
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is ArgumentException)
                {
                    error = ex.Message;
                }

                return false;
            }
        }

        private Thread Stop()
        {
            lock (this.threadLock)
            {
                var thread = this.scanThread;
                this.scanThread = null;
                this.stopEvent?.Set();
                return thread;
            }
        }

        private void Scan(ManualResetEvent stop)
        {
            do
            {
                this.OpeningSerialPort?.Invoke(this, EventArgs.Empty);
                this.ScanningCompleted?.Invoke(this, this.Identify());
            }
            while (!stop.WaitOne(ScanInterval));
        }

        private ActionEventArgs<int, string> Identify()
        {
            lock (this.portLock)
            {
                try
                {
                    using (var port = this.OpenPort())
                    {
                        port.Write(new[] { IdentifyRequest }, 0, 1);
                        var head = Read(port, 3);
                        var name = Encoding.ASCII.GetString(Read(port, Read(port, 1)[0]));
                        var version = Encoding.ASCII.GetString(Read(port, Read(port, 1)[0]));
                        this.Dev.Value = new DeviceDescription { Name = name, LoaderDeviceVersion = BitConverter.ToUInt16(head, 0), Architecture = (Architecture)head[2] };
                        this.Ver.Value = version;
                        return new ActionEventArgs<int, string>(0, name + " " + version);
                    }
                }
                catch (TimeoutException)
                {
                    this.Dev.Value = null;
                    this.Ver.Value = null;
                    return new ActionEventArgs<int, string>(1, "Реле не отвечает.");
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is ArgumentException)
                {
                    this.Dev.Value = null;
                    this.Ver.Value = null;
                    return new ActionEventArgs<int, string>(2, ex.Message);
                }
            }
        }

        private SerialPort OpenPort()
        {
            this.port = new SerialPort(this.PortName, (int)this.BaudRate, (System.IO.Ports.Parity)this.Parity, (int)this.DataBits, (System.IO.Ports.StopBits)this.StopBits)
            {
                ReadTimeout = ReplyTimeout,
                WriteTimeout = ReplyTimeout,
            };
            this.port.Open();
            return this.port;
        }

        private static byte[] Read(SerialPort port, int count)
        {
            var buffer = new byte[count];
            for (int offset = 0; offset < count;)
            {
                offset += port.Read(buffer, offset, count - offset);
            }

            return buffer;
        }
    }
}
