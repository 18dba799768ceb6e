// Stand-in for the native GFF graphics engine: histograms of raw 8-bit files and plain file copies.
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using De.DalnoVel;
using De.Lantavo.Common.Model;

namespace De.Lantavo.GraphicsEngine.StandIn
{
    public sealed class LantavoGraphicsEngineStandIn : ILantavoGraphicsCoreCommandManager
    {
        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        public void AddCommandFromParameter(LantavoGffCommandParameter parameter)
        {
            AddCommandFromParameter(parameter, 0);
        }

        public void AddCommandFromParameter(LantavoGffCommandParameter parameter, long referenceId)
        {
            var command = new LantavoGffCommand(parameter, referenceId);
            Task.Run(() => Execute(command));
        }

        private void Execute(LantavoGffCommand command)
        {
            string logFile = null;
            try
            {
                object result = null;
                var histogram = command.CommandParameter as LantavoGffCommandParameterHistogram;
                var engineCall = command.CommandParameter as LantavoGffCommandParameterEngineCall;
                if (histogram != null)
                {
                    logFile = WriteLog("/histogram=(/file=\"" + histogram.FileName + "\")");
                    result = CalculateHistogram(histogram);
                }
                else if (engineCall != null)
                {
                    logFile = WriteLog(engineCall.SetupRead, engineCall.SetupWrite);
                    engineCall.ProgressChanged?.Invoke(this, new LantavoExecutingCommandProgressEventArgs(command));
                    CopyFile(engineCall.SetupRead, engineCall.SetupWrite);
                }
                else
                {
                    throw new NotSupportedException("Command type " + command.CommandType + " is not supported.");
                }

                ExecutingCommandFinished?.Invoke(this, new LantavoExecutingCommandEventArgs(command, result, logFile));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex);
                ExecutingCommandError?.Invoke(this, new LantavoExecutingCommandEventArgs(command, null, logFile));
            }
        }

        private static LantavoHistogram CalculateHistogram(LantavoGffCommandParameterHistogram parameter)
        {
            var channels = new[] { new int[256], new int[256], new int[256] };
            byte[] samples = File.ReadAllBytes(parameter.FileName);
            for (int i = 0; i + 2 < samples.Length; i += 3)
            {
                channels[0][samples[i]]++;
                channels[1][samples[i + 1]]++;
                channels[2][samples[i + 2]]++;
            }

            // For Lab the raw samples are L, a + 128, b + 128, as LantavoHistogramLab counts them.
            if (parameter.ColorSpace == LantavoColorManagementColorSpace.Lab)
            {
                return new LantavoHistogramLab(channels[0], channels[1], channels[2]);
            }

            return new LantavoHistogramRgb(channels[0], channels[1], channels[2]);
        }

        private static void CopyFile(string setupRead, string setupWrite)
        {
            string source = GetFile(setupRead, "read");
            string target = GetFile(setupWrite, "write");
            bool append = setupWrite.Contains("/append=1");
            using (var input = File.OpenRead(source))
            using (var output = new FileStream(target, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
            {
                input.CopyTo(output);
            }
        }

        private static string GetFile(string setup, string name)
        {
            Match match = Regex.Match(setup ?? string.Empty, "/" + name + "=\\(/file=\"([^\"]*)\"");
            if (!match.Success)
            {
                throw new ArgumentException("No /file in the " + name + " setup: " + setup);
            }

            return match.Groups[1].Value;
        }

        private static string WriteLog(params string[] lines)
        {
            string logFile = Path.GetTempFileName();
            File.WriteAllLines(logFile, lines);
            return logFile;
        }
    }
}
