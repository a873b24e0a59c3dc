/*
 * Connects to a network camera through the CHCNetSDK wrapper, shows its live video in a window the
 * caller supplies, and grabs JPEG stills. Load must run first: it initializes the SDK and stores
 * the login handle in m_lUserID, which CaptureToMemory checks before capturing. Captured bytes
 * come back in a caller buffer, and SaveCapture writes such bytes under a folder named by date.
 * Failures are written to SysLog rather than thrown.
 */
using CysaDex.Utility;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CysaDex.Device.Camera
{
    public class CameraService
    {
        private string str;
        private uint iLastErr = 0;

        /// <summary>
        /// Login handle from NET_DVR_Login_V30; -1 means not logged in, and CaptureToMemory returns
        /// false while it is negative.
        /// </summary>
        private int m_lUserID = -1;
        private bool m_bInitSDK = false;
        /// <summary>
        /// Preview handle from NET_DVR_RealPlay_V40; it stays -1 if the preview failed to start.
        /// </summary>
        private int m_lRealHandle = -1;
        CHCNetSDK.REALDATACALLBACK RealData = null; //预览数据回调函数

        public string CameraName = "";
        public int IsUsedCapture = 0;

        public CameraService(string _CameraName, int _IsUsedCapture)
        {
            CameraName = _CameraName;
            IsUsedCapture = _IsUsedCapture;
        }
        //登陆设备
        public void Load(IntPtr hPlayWnd, string ip, Int16 port, string username, string password)
        {
            //初始化SDK
            m_bInitSDK = CHCNetSDK.NET_DVR_Init();//SDK初始化
            //登录设备
            string DVRIPAddress = ip; //设备IP地址
            Int16 DVRPortNumber = port;//设备服务端口
            string DVRUserName = username;//设备登录ID
            string DVRPassword = password;//设备登录密码
            CHCNetSDK.NET_DVR_DEVICEINFO_V30 DeviceInfo = new CHCNetSDK.NET_DVR_DEVICEINFO_V30();
            // Login returns either a non-negative user handle or a negative value; in the negative
            // case the SDK's last error code is logged and no preview is attempted.
            m_lUserID = CHCNetSDK.NET_DVR_Login_V30(DVRIPAddress, DVRPortNumber, DVRUserName, DVRPassword, ref DeviceInfo);
            if (m_lUserID < 0)
            {
                iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                str = "NET_DVR_Login_V30 failed, error code= " + iLastErr; //登录失败，输出错误号
                SysLog.Error("【登录摄像头】" + str);
            }
            else
            {
                //登录成功，进行预览
                CHCNetSDK.NET_DVR_PREVIEWINFO lpPreviewInfo = new CHCNetSDK.NET_DVR_PREVIEWINFO();
                lpPreviewInfo.hPlayWnd = hPlayWnd;//预览窗口
                lpPreviewInfo.lChannel = 1;//预览的设备通道
                lpPreviewInfo.dwStreamType = 0; //码流类型：0-主码流，1-子码流，2-码流三，3-码流四，以此类推
                lpPreviewInfo.dwLinkMode = 0;//连接方式：0- TCP方式，1- UDP方式，2- 多播方式，3- RTP方式，4-RTP/RTSP，5-RSTP/HTTP 
                lpPreviewInfo.bBlocked = true; //0- 非阻塞取流，1- 阻塞取流
                lpPreviewInfo.dwDisplayBufNum = 15; //播放库显示缓冲区最大帧数

                // The delegate is created only once, so calling Load again reuses the same
                // delegate instance.
                if (RealData == null) RealData = new CHCNetSDK.REALDATACALLBACK(RealDataCallBack);//预览实时流回调函数

                // The login handle stays valid even if this call fails, so CaptureToMemory can
                // still capture without a running preview.
                m_lRealHandle = CHCNetSDK.NET_DVR_RealPlay_V40(m_lUserID, ref lpPreviewInfo, null, IntPtr.Zero);
                if (m_lRealHandle < 0)
                {
                    iLastErr = CHCNetSDK.NET_DVR_GetLastError();
                    str = "NET_DVR_RealPlay_V40 failed, error code= " + iLastErr; //预览失败，输出错误号
                    SysLog.Error("【打开摄像头】" + str);
                    return;
                }
                else
                {
                    //预览成功
                }
            }
        }

        /// <summary>
        /// Copies each block of dwBufSize bytes out of unmanaged memory and writes it to a file in
        /// the current directory; FileMode.Create truncates that file on every call, so it only
        /// ever holds the latest block.
        /// </summary>
        public void RealDataCallBack(Int32 lRealHandle, UInt32 dwDataType, IntPtr pBuffer, UInt32 dwBufSize, IntPtr pUser)
        {
            if (dwBufSize > 0)
            {
                byte[] sData = new byte[dwBufSize];
                System.Runtime.InteropServices.Marshal.Copy(pBuffer, sData, 0, (Int32)dwBufSize);

                string str = "实时流数据.ps";
                FileStream fs = new FileStream(str, FileMode.Create);
                int iLen = (int)dwBufSize;
                fs.Write(sData, 0, iLen);
                fs.Close();
            }
        }

        /// <summary>
        /// 抓图到内存
        /// </summary>
        /// <param name="jpegBuf"></param>
        /// <param name="jpegsize"></param>
        /// <returns></returns>
        public bool CaptureToMemory(ref byte[] jpegBuf, ref uint jpegsize)
        {
            // A negative handle means Load never ran or its login failed, and no SDK call is made.
            if (m_lUserID < 0)
            {
                return false;
            }
            try
            {
                CHCNetSDK.NET_DVR_JPEGPARA lpJpegPara = new CHCNetSDK.NET_DVR_JPEGPARA();
                lpJpegPara.wPicQuality = 0; //图像质量
                lpJpegPara.wPicSize = 0xff;

                // 0x100000 is 1,048,576 bytes; this size is used only when the caller passes null,
                // otherwise the caller's array and its own length are passed on.
                uint uiBuffSize = 0x100000; //缓冲区大小设为1M，可以根据实际图片大小设置
                if (jpegBuf == null) jpegBuf = new byte[uiBuffSize];

                uint uiReturnLen = 0;

                // Captures from channel 1; on success uiReturnLen is the JPEG's byte count, so
                // only the first jpegsize bytes of jpegBuf are image data, and jpegsize is left
                // unchanged on failure.
                bool bRet = CHCNetSDK.NET_DVR_CaptureJPEGPicture_NEW(m_lUserID, 1, ref lpJpegPara, jpegBuf, (uint)jpegBuf.Length, ref uiReturnLen);
                if (bRet == true)
                {
                    jpegsize = uiReturnLen;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                SysLog.Error("【抓拍照片】" + ex);
                return false;
            }
        }


        public void SaveCapture(string fname, byte[] picData)
        {
            try
            {
                // Builds <current directory>/cap/<today as yyyyMMdd>/ with a trailing separator,
                // so the file name can be appended directly.
                string infoPath = Path.Combine(System.IO.Directory.GetCurrentDirectory(), "cap", string.Format("{0:yyyyMMdd}", DateTime.Now)) + Path.DirectorySeparatorChar;
                if (System.IO.Directory.Exists(infoPath) == false) //当infoPath 目录不存在的时候
                {
                    System.IO.Directory.CreateDirectory(infoPath);//创建infoPath 目录
                }
                string capPath = string.Format("{0}{1}", infoPath, fname);

                // FileMode.Create overwrites any earlier capture with the same name in the same
                // day's folder.
                using (System.IO.FileStream fs = new System.IO.FileStream(capPath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                {
                    fs.Write(picData, 0, picData.Length);
                    fs.Flush();
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // Errors such as a null picData or an invalid file name are logged and swallowed,
                // so the caller gets no sign that the save failed.
                SysLog.Error("【生成照片】" + ex);
                return;
            }
            
        }
    }
}
