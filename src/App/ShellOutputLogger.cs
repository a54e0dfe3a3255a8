namespace App
{
    using SharpAdbClient;
    using System.Text;
    public class ShellOutputLogger : IShellOutputReceiver
    {
        /// <summary>
        /// Внутренний буфер.
        /// </summary>
        private StringBuilder buffer;
        public ShellOutputLogger()
        {
            buffer = new StringBuilder();
        }
        /// <summary>
        /// Получает значение, указывающее, разбирает ли приёмник ошибки.
        /// </summary>
        public bool ParsesErrors
        {
            get
            {
                return false;
            }
        }
        public bool HaveSecurityExeption { get; private set; }

        /// <summary>
        /// Добавляет строку вывода в накопитель.
        /// </summary>
        public void AddOutput(string line)
        {
            buffer.AppendLine(line);
        }

        /// <summary>
        /// Записывает накопленные данные в журнал и очищает накопитель.
        /// </summary>
        public void Flush()
        {
            if (buffer.Length == 0)
                return;
            var output = buffer.ToString();
            buffer.Clear();
            PackageAssistant.DI.ServiceLocator.LoggingManager.WriteLogLocal(output);
            return;
        }
    }
}
