/*
 * Drives the camera, scale and voice services against programs that imitate their devices, then
 * checks the results and the lines written to the day's log. ScaleStandIn runs a shell script that
 * prints the serial port it opens, and environment variables tell it which frame format to send.
 * The scale tests open that port with a matching InstrumentSet from Row and poll for weights
 * through ReadWeight. The camera and voice tests use environment variables to name the picture to
 * return or the folder for WAV output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using CysaDex.Device.Camera;
using CysaDex.Device.Instrument;
using CysaDex.Device.Voice;
using CysaDex.EntityModel;
using CysaDex.Utility;
using Xunit;

namespace CysaDex.Tests
{
    /// <summary>Starts stubs/scale/scale.sh and gives the port the program opens.</summary>
    internal sealed class ScaleStandIn : IDisposable
    {
        private readonly Process m_process;

        /// <summary>
        /// Walks up from the test binary folder until the script is found, so the tests work from
        /// any build output depth. Each format pair becomes an environment variable of the script,
        /// such as SCALE_SEQUENCE. The constructor blocks until the script prints its first line,
        /// which is taken as the port name.
        /// </summary>
        public ScaleStandIn(string weight, params (string Name, string Value)[] format)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "scale", "scale.sh"))) dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            var info = new ProcessStartInfo("bash") { RedirectStandardOutput = true, ArgumentList = { Path.Combine(dir, "stubs", "scale", "scale.sh"), weight } };
            foreach (var (name, value) in format) info.Environment[name] = value;
            m_process = Process.Start(info);
            Port = m_process.StandardOutput.ReadLine();
        }

        public string Port { get; }

        /// <summary>
        /// The script is sent SIGTERM, and the test waits both for kill to finish and for the
        /// script to exit, so no script is still running when the next test starts.
        /// </summary>
        public void Dispose()
        {
            Process.Start("kill", "-TERM " + m_process.Id).WaitForExit();
            m_process.WaitForExit();
        }

        /// <summary>
        /// Serial settings shared by the tests: 9600 baud, 8 data bits, 1 stop bit, and 12-byte
        /// frames opened by 02 and closed by 03 with six data characters starting at index 2. The
        /// sequence and DotPercent must match what the script was told to send.
        /// </summary>
        public static InstrumentSet Row(string port, string sequence = "正序", double dotPercent = 1) => new InstrumentSet
        {
            SerialPortName = port, Band = 9600, DataBit = 8, StopBit = 1, StartFlag = "02", EndFlag = "03",
            ReportDataByteCount = 12, StartCheck = 2, Datalength = 6, Sequence = sequence, DotPercent = dotPercent
        };

        /// <summary>Reads frames for a while and gives the last weight parsed, or null.</summary>
        public static double? ReadWeight(InstrumentService scale)
        {
            double weight = 0;
            bool found = false;
            // Polls every 100 ms for at most 20 tries, about two seconds, and stops at the first
            // read that GetINum reports as found, giving that weight.
            for (int i = 0; i < 20 && !found; i++)
            {
                Thread.Sleep(100);
                found = scale.GetINum(ref weight);
            }
            return found ? weight : (double?)null;
        }
    }

    /// <summary>
    /// Tests in the Shared collection never run in parallel with one another, because they share
    /// process environment variables and the day's log file.
    /// </summary>
    [Collection("Shared")]
    public class DeviceTests
    {
        /// <summary>
        /// The log file is named after today's date as yyyyMMdd.log under SysLog.LogDirectory.
        /// </summary>
        internal static string TodayLog => File.ReadAllText(Path.Combine(SysLog.LogDirectory, DateTime.Now.ToString("yyyyMMdd") + ".log"));

        [Fact]
        public void CameraCapturesTheStandInPictureAndSavesIt()
        {
            // The camera side returns the picture named by this variable, so the captured bytes
            // can be compared with the file itself.
            Environment.SetEnvironmentVariable("HCNETSDK_STANDIN_JPEG", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "placeholder.jpg"));
            var camera = new CameraService("入口", 1);
            camera.Load(IntPtr.Zero, "localhost", 8000, "admin", "secret");
            byte[] buffer = null;
            uint size = 0;

            Assert.True(camera.CaptureToMemory(ref buffer, ref size));
            byte[] expected = File.ReadAllBytes(Environment.GetEnvironmentVariable("HCNETSDK_STANDIN_JPEG"));
            // Only the first size bytes of the buffer belong to the picture.
            Assert.Equal(expected, buffer.Take((int)size));

            string name = Guid.NewGuid() + ".jpg";
            camera.SaveCapture(name, buffer.Take((int)size).ToArray());
            // SaveCapture writes under cap/yyyyMMdd in the current directory with the given name;
            // a GUID name keeps the test from finding a file left by an earlier run.
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(Directory.GetCurrentDirectory(), "cap", DateTime.Now.ToString("yyyyMMdd"), name)));
        }

        [Fact]
        public void RefusedLoginAndFailedSaveAreLogged()
        {
            var camera = new CameraService("出口", 1);
            // An empty password makes the login fail, so capture returns false and the failure is
            // logged with its error code.
            camera.Load(IntPtr.Zero, "localhost", 8000, "admin", "");
            byte[] buffer = null;
            uint size = 0;
            Assert.False(camera.CaptureToMemory(ref buffer, ref size));
            Assert.Contains("【登录摄像头】NET_DVR_Login_V30 failed, error code= 17", TodayLog);

            // A null picture makes SaveCapture fail inside the call, and the exception is logged
            // rather than thrown.
            camera.SaveCapture("none.jpg", null);
            Assert.Contains("【生成照片】System.NullReferenceException", TodayLog);
        }

        /// <summary>
        /// The two cases are sequence 反序 with no noise, and sequence 正序 with the noise bytes FF41
        /// mixed into the stream. Both use DotPercent 0.01, so the frame's digits must come out as
        /// 12.34.
        /// </summary>
        [Theory]
        [InlineData("反序", "")]
        [InlineData("正序", "FF41")]
        public void ScaleGivesTheWeightOfItsFrames(string sequence, string noise)
        {
            using var standIn = new ScaleStandIn("12.34", ("SCALE_SEQUENCE", sequence), ("SCALE_NOISE", noise), ("SCALE_DOT_PERCENT", "0.01"));
            var scale = new InstrumentService();

            Assert.True(scale.Open(ScaleStandIn.Row(standIn.Port, sequence, 0.01)));
            scale.BeginReceiveData();
            // Comparing to six decimal places absorbs floating error from the 0.01 scaling.
            Assert.Equal(12.34, ScaleStandIn.ReadWeight(scale).Value, 6);

            scale.StopReceiveData();
            scale.Close();
            // The pauses around the clear let work already under way finish, so the final read
            // shows that no weight arrives once the port is closed.
            Thread.Sleep(300);
            scale.queueHexData.Clear();
            Thread.Sleep(300);
            Assert.Null(ScaleStandIn.ReadWeight(scale));
        }

        [Fact]
        public void SilentPortDoesNotOpenAndBadFramesAreRefused()
        {
            string dir = Path.Combine(Path.GetTempPath(), "silent" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // socat makes a linked pair of pseudo-terminals; nothing ever writes to a, so b stays
            // silent and Open must refuse it.
            using (var socat = Process.Start("socat", $"pty,raw,echo=0,link={dir}/a pty,raw,echo=0,link={dir}/b"))
            {
                while (!File.Exists(dir + "/b")) Thread.Sleep(20);
                Assert.False(new InstrumentService().Open(ScaleStandIn.Row(dir + "/b")));
                socat.Kill();
            }

            using var standIn = new ScaleStandIn("25000");
            var scale = new InstrumentService();
            Assert.True(scale.Open(ScaleStandIn.Row(standIn.Port)));
            // ASCII digits 0025000000 sit between 02 and 03. With StartCheck 2 and Datalength 6,
            // the characters at index 2 through 7 read 025000, which at DotPercent 1 is 25000.
            byte[] frame = { 0x02, 0x30, 0x30, 0x32, 0x35, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x03 };
            Assert.True(scale.TryParse(frame, out double weight));
            Assert.Equal(25000, weight);
            // A frame one byte short, one a byte too long, and one with the wrong start byte are
            // all refused.
            Assert.False(scale.TryParse(frame.Take(11).ToArray(), out _));
            Assert.False(scale.TryParse(frame.Append((byte)0x03).ToArray(), out _));
            Assert.False(scale.TryParse(frame.Select((b, i) => i == 0 ? (byte)0x01 : b).ToArray(), out _));
            scale.Close();
        }

        [Fact]
        public void VoiceSpeaksIntoWavFilesAndLogsABadRate()
        {
            string dir = Path.Combine(Path.GetTempPath(), "speech" + Guid.NewGuid().ToString("N"));
            // Each utterance is written to a WAV file in this folder, so sound can be checked
            // without a device; the finally clears the variable for the other tests.
            Environment.SetEnvironmentVariable("SPEECH_STANDIN_WAV_DIR", dir);
            try
            {
                var voice = new VoiceService(0, 80);
                voice.Speak("A123，重量25000千克");
                // Speak returns only when done, so exactly one file with sound exists right after
                // it.
                Assert.True(HasSound(Directory.GetFiles(dir).Single()));

                voice.SpeakAsync("B456");
                string second = null;
                // SpeakAsync returns at once, so the folder is polled up to 50 times at 100 ms for
                // a second file that has sound.
                for (int i = 0; i < 50 && second == null; i++, Thread.Sleep(100))
                    second = Directory.GetFiles(dir).Where(f => HasSound(f)).Skip(1).FirstOrDefault();
                Assert.NotNull(second);
            }
            finally { Environment.SetEnvironmentVariable("SPEECH_STANDIN_WAV_DIR", null); }

            // A first argument of 11 is out of range, and the constructor logs the
            // ArgumentOutOfRangeException instead of throwing it.
            new VoiceService(11, 80);
            Assert.Contains("【声音服务初始化失败】System.ArgumentOutOfRangeException", TodayLog);
        }

        /// <summary>A WAV file whose samples are not all silence.</summary>
        internal static bool HasSound(string wav)
        {
            // 44 bytes is the size of a plain WAV header, so any non-zero byte after it is a
            // sample. A file still held by its writer throws IOException and counts as having no
            // sound.
            try
            {
                byte[] bytes = File.ReadAllBytes(wav);
                return bytes.Length > 44 && bytes.Skip(44).Any(b => b != 0);
            }
            catch (IOException) { return false; }
        }
    }
}
