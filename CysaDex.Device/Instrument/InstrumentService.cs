/*
 * Reads fixed-length frames from a serial instrument and turns them into numbers. Open configures
 * and opens the port from an InstrumentSet, and keeps it open only if the device is already
 * sending. BeginReceiveData starts a timer whose ticks read raw bytes into listByte, cut out
 * frames that begin with the start flag and push them onto queueHexData. GetINum, called from
 * another thread, pops one frame and hands it to TryParse, which checks both flags, decodes an
 * ASCII field and scales it. Open must succeed first, since TryParse reads instConfig and the flag
 * fields it sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using CysaDex.Utility;
using System.Timers;
using System.Threading;
using CysaDex.EntityModel;

namespace CysaDex.Device.Instrument
{
    /// <summary>
    /// Holds serial settings as strings with defaults; InstrumentService itself is configured from
    /// InstrumentSet.
    /// </summary>
    public class InstConfig
    {
        public string ProtName = "COM5";
        public string BaudRate = "9600";
        public string DataBits = "8";
        public string StopBits = "1";
    }

    public class InstrumentService
    {
        /// <summary>
        /// Timer period in milliseconds; it is read only in the constructor, so changing it later
        /// does not change the polling rate.
        /// </summary>
        public int Freq = 100;

        SerialPort sp;
        System.Timers.Timer timeReceiveData;
        /// <summary>
        /// Frames of exactly ReportDataByteCount bytes, produced by the timer and consumed by
        /// GetINum; both sides lock the queue itself.
        /// </summary>
        public Queue<Byte[]> queueHexData;
        InstrumentSet instConfig;
        /// <summary>
        /// Bytes read but not yet framed; a leftover partial frame carries over to the next tick.
        /// </summary>
        public List<Byte> listByte;
        private byte StartFlag;
        private byte EndFlag;
        private int ReportDataByteCount;

        public InstrumentService()
        {
            queueHexData = new Queue<Byte[]>();
            listByte = new List<Byte>();
            sp = new SerialPort();
            timeReceiveData = new System.Timers.Timer(Freq);
            timeReceiveData.Elapsed += new ElapsedEventHandler(TimerForReceiveData);
            timeReceiveData.AutoReset = true;
            timeReceiveData.Enabled = false;
        }

        public bool Open(InstrumentSet _instConfig)
        {
            try
            {
                // An already open port is closed and reopened with its existing settings, and the
                // new _instConfig is not applied in that case.
                if (sp.IsOpen)
                {
                    sp.Close();
                    sp.Open();
                }
                else
                {
                    instConfig = _instConfig;
                    sp.PortName = instConfig.SerialPortName;
                    sp.BaudRate = instConfig.Band;
                    sp.DataBits = instConfig.DataBit;
                    sp.StopBits = (StopBits)instConfig.StopBit;
                    sp.ReadTimeout = 500;
                    sp.Open();

                    // Flags are hex text, e.g. "0A" parses to byte 10; a bad or too large value
                    // throws here after the port has opened, and the catch closes it.
                    StartFlag = Convert.ToByte(int.Parse(instConfig.StartFlag, System.Globalization.NumberStyles.HexNumber));
                    EndFlag = Convert.ToByte(int.Parse(instConfig.EndFlag, System.Globalization.NumberStyles.HexNumber));
                    ReportDataByteCount = instConfig.ReportDataByteCount;
                }

                if (sp.IsOpen)
                {
                   // Waits 200 ms and closes the port if nothing has arrived, so Open returns true
                   // only when the instrument is already transmitting.
                   Thread.Sleep(200);
                    if (sp.BytesToRead == 0)
                    {
                        sp.Close();
                    }
                }

                return sp.IsOpen;

            }
            catch (Exception ex)
            {
                SysLog.Error("【打开串口】" + ex);
                Close();
                return false;
            }
        }

        public void Close()
        {
            try
            {
                if (sp.IsOpen) sp.Close();
            }
            catch (Exception ex)
            {
                SysLog.Error("【关闭串口】" + ex);
            }
        }

        /// <summary>
        /// 开始定时读取数据
        /// </summary>
        public void BeginReceiveData()
        {
            timeReceiveData.Start();
        }

        /// <summary>
        /// 停止读取数据
        /// </summary>
        public void StopReceiveData()
        {
            timeReceiveData.Stop();
        }

        /// <summary>
        /// Runs on a thread-pool thread every Freq ms while the timer is started.
        /// </summary>
        private void TimerForReceiveData(object sender, ElapsedEventArgs e)
        {
            // A tick that comes while the previous one is still reading is skipped, so one tick at
            // a time works on listByte.
            if (!Monitor.TryEnter(listByte)) return;
            try
            {
                Byte[] _buffer = new Byte[256];
                // Read waits up to the 500 ms ReadTimeout; when nothing arrives it throws
                // TimeoutException, which the catch below logs, and the tick ends.
                int n = sp.Read(_buffer, 0, 256);
                for (int i = 0; i < n; i++)
                {
                    listByte.Add(_buffer[i]);
                }

                // One array is reused for every frame found in this tick, so when several frames
                // arrive together only the last one is queued.
                Byte[] _hexData = new Byte[ReportDataByteCount];
                bool flag = false;
                // A leading StartFlag takes ReportDataByteCount bytes, any other leading byte is
                // dropped (Remove deletes its first occurrence, which is index 0), and the loop
                // stops once fewer than that count remain. Example with a count of 8 and 20
                // buffered bytes holding two frames: 8 are taken, then 8 more, and 4 stay for the
                // next tick.
                while (true)
                {
                    if (listByte.Count < ReportDataByteCount) break;
                    byte _first = listByte.First();

                    if (_first == StartFlag && listByte.Count >= ReportDataByteCount)
                    {
                        listByte.CopyTo(0, _hexData, 0, ReportDataByteCount);
                        listByte.RemoveRange(0, ReportDataByteCount);
                        flag = true;
                    }
                    else
                    {
                        listByte.Remove(_first);
                    }
                }

                if (flag) lock (queueHexData) queueHexData.Enqueue(_hexData);

            }
            catch (Exception ex)
            {
                SysLog.Error("【读取串口数据】【TimerForReceiveData】" + ex);
            }
            finally
            {
                Monitor.Exit(listByte);
            }
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits plus a space, including after the last byte;
        /// null or empty input gives an empty string.
        /// </summary>
        public string ToHexString(Byte[] bytes) // 0xae00cf => "AE 00 CF "  
        {
            StringBuilder hexString = new StringBuilder();
            if (bytes == null || bytes.Length <= 0) return hexString.ToString();
            foreach (byte b in bytes)
            {
                hexString.Append(b.ToString("x2").ToUpper() + " ");
            }
            return hexString.ToString();
        }

        public bool TryParse(Byte[] rawData, out double wcv)
        {
            wcv = 0.0;
            try
            {
                // instConfig is set only by the configuring branch of Open; if it is still null
                // the exception is caught and false is returned.
                int reportDataByteCount = instConfig.ReportDataByteCount;
                Encoding ascii = Encoding.ASCII;
                int Datalength = instConfig.Datalength;

                if (rawData == null || rawData.Length < reportDataByteCount)
                {
                    return false;
                }

                Byte[] newBytes = null;

                // Only a frame of exactly the configured length that starts with StartFlag and
                // ends with EndFlag is parsed; the end flag is checked here, not during framing.
                if (rawData.Length == reportDataByteCount)
                {
                    if (rawData[0] == StartFlag && rawData[reportDataByteCount - 1] == EndFlag)
                    {
                        newBytes = rawData;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                // Reads Datalength bytes from offset StartCheck as ASCII text, e.g. bytes spelling
                // "0012.50" give that string; an offset or length past the frame throws and is
                // caught.
                string content = ascii.GetString(newBytes, instConfig.StartCheck, Datalength);

                // When Sequence is 反序 the text is reversed before parsing, e.g. "05.2100" becomes
                // "0012.50".
                if (instConfig.Sequence == "反序")
                {
                    content = ReverseString(content);
                }
                // double.TryParse uses the current culture and sets wcv to 0 when it fails.
                if (!double.TryParse(content, out wcv))
                {
                    return false;
                }

                // DotPercent scales the reading, e.g. 12.5 × 0.1 gives 1.25.
                wcv = wcv * instConfig.DotPercent;

                return true;
            }
            catch (Exception ex)
            {
                SysLog.Error("【解析协议串口数据】【TryParse】" + ex);
                return false;
            }
        }

        /// <summary>  
        /// 字符串反转  
        /// </summary>  
        /// <param name="input">输入的字符串</param>  
        /// <returns>反转后的新字符串</returns>  
        public string ReverseString(string input)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            char[] charArray = input.ToCharArray(); //将字符串转换为字符数组  
            Array.Reverse(charArray);// 反转字符数组  
            return new string(charArray); // 将反转后的字符数组转换回字符串并返回  
        }

        /// <summary>
        /// Takes at most one frame per call; because weight is the out target of TryParse, it is
        /// overwritten (with 0 when parsing fails) whenever a frame is dequeued, and a frame that
        /// fails to parse is discarded.
        /// </summary>
        public bool GetINum(ref double weight)
        {
            try
            {
                if (this.queueHexData != null)
                {
                    // The timer's thread enqueues while the caller dequeues.
                    lock (this.queueHexData)
                    {
                        if (this.queueHexData.Count > 0)
                        {
                            byte[] _HexArray = this.queueHexData.Dequeue();

                            if (_HexArray != null && _HexArray.Length > 0)
                            {
                                if (this.TryParse(_HexArray, out weight))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                SysLog.Error("【解析协议串口数据】【GetINum】" + ex);
                return false;
            }
        }
    }
}
