// Stand-in for System.Speech where the OS is not Windows (the package speaks on Windows only):
// SpeechSynthesizer handing its text on to espeak-ng. With SPEECH_STANDIN_WAV_DIR set, each
// utterance is written there as a WAV file instead of being played.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace System.Speech.Synthesis
{
    public class SpeechSynthesizer
    {
        private static int m_s_count = 0;
        private int m_rate = 0;
        private int m_volume = 100;

        /// <summary>
        /// -10 (slowest) to 10 (fastest); 0 is the normal speed.
        /// </summary>
        public int Rate
        {
            get { return m_rate; }
            set
            {
                if (value < -10 || value > 10)
                    throw new ArgumentOutOfRangeException(nameof(value));
                m_rate = value;
            }
        }

        /// <summary>
        /// 0 to 100.
        /// </summary>
        public int Volume
        {
            get { return m_volume; }
            set
            {
                if (value < 0 || value > 100)
                    throw new ArgumentOutOfRangeException(nameof(value));
                m_volume = value;
            }
        }

        /// <summary>
        /// Speaks and waits until done.
        /// </summary>
        public void Speak(string textToSpeak)
        {
            using (Process process = Start(textToSpeak))
                process.WaitForExit();
        }

        /// <summary>
        /// Starts speaking and returns at once.
        /// </summary>
        public void SpeakAsync(string textToSpeak)
        {
            Process process = Start(textToSpeak);
            process.EnableRaisingEvents = true;
            process.Exited += (s, e) => process.Dispose();
        }

        private Process Start(string text)
        {
            // Rate 10 is three times the normal 175 words a minute, -10 a third of it.
            int wordsPerMinute = Math.Clamp((int)(175 * Math.Pow(3, m_rate / 10.0)), 80, 450);
            ProcessStartInfo info = new ProcessStartInfo("espeak-ng") { RedirectStandardInput = true, RedirectStandardError = true, UseShellExecute = false };
            info.ArgumentList.Add("--stdin");
            info.ArgumentList.Add("-s");
            info.ArgumentList.Add(wordsPerMinute.ToString());
            info.ArgumentList.Add("-a");
            info.ArgumentList.Add(m_volume.ToString());
            if (text.Any(c => c >= '\u4e00' && c <= '\u9fff'))
            {
                info.ArgumentList.Add("-v");
                info.ArgumentList.Add("cmn");
            }
            string wavDirectory = Environment.GetEnvironmentVariable("SPEECH_STANDIN_WAV_DIR");
            if (!string.IsNullOrEmpty(wavDirectory))
            {
                Directory.CreateDirectory(wavDirectory);
                info.ArgumentList.Add("-w");
                info.ArgumentList.Add(Path.Combine(wavDirectory, string.Format("speech-{0:yyyyMMddHHmmssfff}-{1}.wav", DateTime.Now, Interlocked.Increment(ref m_s_count))));
            }
            Process process = Process.Start(info);
            process.StandardInput.Write(text);
            process.StandardInput.Close();
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            return process;
        }
    }
}
