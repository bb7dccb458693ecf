/*
 * Appends timestamped lines to a daily text file next to the executing assembly. The contador
 * value is part of the file name, so different counter values write to different files.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Licencas.Cliente.Api.Service
{
    public class LogService
    {
        public string contador { get; set; }
        public LogService()
        {
        }
        public LogService(int contador)
        {
            this.contador = contador.ToString();
        }
        /// <summary>
        /// Builds a path such as &lt;assembly folder&gt;\_3_&lt;yyyy-MM-dd&gt;-log.txt for contador
        /// 3; an instance built without a counter gives __&lt;yyyy-MM-dd&gt;-log.txt. It appends
        /// one UTF-8 line: the date, the time, a space-dash-space and the title, the message
        /// directly after it, a period, then Detalhe: with the detail when given. Any exception,
        /// such as an unwritable folder, is swallowed so that logging never fails the caller.
        /// </summary>
        public void LogArquivoLocal(string pTitulo, string pMensagem, string pDetalhe)
        {
            try
            {
                string assemblyFile = Assembly.GetExecutingAssembly().Location;
                string assemblyFolder = Path.GetDirectoryName(assemblyFile);
                string str = assemblyFolder;
                if (!Directory.Exists(str))
                {
                    Directory.CreateDirectory(str);
                }
                var log = new StreamWriter(str + "\\" +
                                           "_" + contador + "_" + DateTime.Today.ToString("yyyy-MM-dd") + "-log.txt", true, Encoding.UTF8);

                log.WriteLine(DateTime.Today.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss") +
                              $"{(string.IsNullOrEmpty(pTitulo) ? "" : " - " + pTitulo)}" +
                              $"{(string.IsNullOrEmpty(pMensagem) ? "" : $"{pMensagem}")}. " +
                              $"{(string.IsNullOrEmpty(pDetalhe) ? "" : $"Detalhe:{pDetalhe}")}");
                log.Flush();
                log.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
