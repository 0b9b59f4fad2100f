using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Scorpion.Properties;

namespace Scorpion.Lib
{
    /// <summary>
    /// Класс, инкапсулирующий работу с
    /// COM-портом.
    /// </summary>
    public class SerialConnection : IConnection, IConfigurable, IDisposable
    {
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public SerialConnection()
        {
            _port = new SerialPort();
            _sync = null;

            Settings = new SerialPortSettings(_port);
        }

        /// <summary>
        /// Объект синхронизации.
        /// </summary>
        public object Sync
        {
            get
            {
                if (_sync == null)
                {
                    // Lazily creates the lock object; CompareExchange keeps the first one stored
                    // if two threads race, so every caller locks the same instance.
                    Interlocked.CompareExchange(ref _sync, new object(), null);
                }

                return _sync;
            }
        }
        private readonly SerialPort _port;
        private object _sync;

        /// <summary>
        /// Возникает при открытии соединения.
        /// </summary>
        public event EventHandler Opened;
        protected virtual void OnOpened()
        {
            // Events are raised on whatever thread finished the operation, which may be a pool
            // thread, so WPF handlers must marshal to the dispatcher themselves.
            if (Opened != null)
            {
                Opened(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Возникает при закрытии соединения.
        /// </summary>
        public event EventHandler Closed;
        protected virtual void OnClosed()
        {
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Сериализуемые параметры соединения.
        /// </summary>
        public ISettings Settings { get; protected set; }

        /// <summary>
        /// Состояние соединения.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Асинхронно открывает подключение к порту.
        /// </summary>
        public async Task OpenAsync()
        {
            if (!IsOpen)
            {
                await Task.Run(() => _os_port_open()).ConfigureAwait(false);

                IsOpen = true;
                OnOpened();
            }
        }

        /// <summary>
        /// Закрывает подключение к порту.
        /// </summary>
        public async Task CloseAsync()
        {
            if (IsOpen)
            {
                // Unlike the other awaits this one keeps the captured context, so IsOpen and
                // Closed are handled on the caller's thread.
                await Task.Run(() => _os_port_close());

                IsOpen = false;
                OnClosed();
            }
        }

        /// <summary>
        /// Отправляет пакет в порт.
        /// </summary>
        public async Task SendAsync(Byte[] data)
        {  
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (!IsOpen)
            {
                throw new Exception(Resources.ConnectionNotEstablished);
            }

            await Task.Run(() =>
            {
                try
                {
                    // All port access goes through this lock, so a send never interleaves with a
                    // receive, open or close running on another thread.
                    lock (Sync)
                    {
                        // Очищает буфера ввода/вывода порта.
                        //  
                        if (((SerialPortSettings)Settings).DiscardInOutBuffersBeforeSending)
                        {
                            _port.DiscardInBuffer();  
                            _port.DiscardOutBuffer();
                        }

                        // Отправляет данные в порт.
                        //
                        _port.Write(data, 0, data.Length);
                    }
                }
                catch (Exception exc)
                {
                    // Если порт закрыт, устанавливает
                    // соответствующий флаг и генерирует
                    // событие.
                    //
                    if (!_port.IsOpen)
                    {
                        IsOpen = false;
                        OnClosed();
                    }

                    // Генерирует исключение.
                    //
                    throw new Exception(Resources.CannotWritePort, exc);
                }

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Получает данные из порта.
        /// </summary>
        /// <param name="size">
        /// Размер данных, которые нужно получить.
        /// </param>
        /// <returns>
        /// Полученные данные.
        /// </returns>
        public async Task<byte[]> ReciveAsync(byte size)
        {
            if (!IsOpen)
            {
                throw new Exception(Resources.ConnectionNotEstablished);
            }

            return await Task.Run(() =>
            {
                List<Byte> list = new List<Byte>();
            
                try
                {
                    lock (Sync)
                    {  
                        // Reads one byte at a time until size bytes arrive or a read times out;
                        // with size 0 the loop never runs and an empty array is returned.
                        while ((list.Count < size))
                        {
                            try
                            {
                                // Получает очередной байт из порта.
                                // Таймаут чтения выставлен
                                // минимальным, поэтому если порт
                                // пуст - генерируется исключение.
                                //
                                list.Add((Byte)_port.ReadByte());
                            }
                            catch (TimeoutException)
                            {
                                // Если данных получено меньше, 
                                // чем нужно, обрабатываем 
                                // исключение.
                                //
                                break;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Данное исключение возникает
                    // в ситуации, если не удалось
                    // принять данные из порта.
                    // Поэтому здесь вначале проверяем
                    // его состояние...
                    //
                    if (!_port.IsOpen)
                    {
                        IsOpen = false;
                        OnClosed();
                    }

                    throw new Exception(Resources.CannotReadPort, exc);
                }

                return list.ToArray();

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Закрывает порт и освобождает ресурсы.
        /// </summary>
        public void Dispose()
        {
            // Dispose does nothing when the connection was never opened or already closed, so
            // calling it twice is harmless.
            if (IsOpen)
            {
                try
                {
                    lock(Sync)
                    {
                       // Закрывает порт WIN32 API,
                       // освобождает управляемые
                       // ресурсы.
                       //
                       _port.Close();
                    }

                    // Reached only when Close succeeded; if it throws, IsOpen stays true and
                    // Closed is not raised.
                    IsOpen = false;
                    OnClosed();
                }
                catch (System.Exception exc)
                {
                    throw new System.Exception
                    (Resources.CannotClosePort, exc);
                }
            }
        }

        private void _os_port_open()
        {
            try
            {
                lock (Sync)
                {
                    _port.Open();
                }
            }
            catch (Exception exc)
            {
                // Port errors are wrapped with a readable message and the original kept as the
                // inner exception.
                throw new Exception(Resources.CannotOpenPort, exc);
            }
        }

        private void _os_port_close()
        {
            try
            {
                lock (Sync)
                {
                    _port.Close();
                }
            }
            catch (Exception exc)
            {
                throw new Exception(Resources.CannotClosePort, exc);
            }
        }
    }
}
