// Stand-in for the network camera SDK wrapper CHCNetSDK (a device that is not here): only the
// members CameraService calls. Login checks nothing but refuses an empty address or password;
// capture copies the JPEG file named by HCNETSDK_STANDIN_JPEG (placeholder.jpg ships beside this).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace CysaDex.Device.Camera
{
    public class CHCNetSDK
    {
        /// <summary>
        /// Error codes the stand-in sets: a bad parameter, a user id that is not logged in, a
        /// buffer that is too small, and a picture file that cannot be read.
        /// </summary>
        private const uint NET_DVR_PARAMETER_ERROR = 17;
        private const uint NET_DVR_NOTLOGIN = 47;
        private const uint NET_DVR_NOENOUGH_BUF = 43;
        private const uint NET_DVR_PICTURE_ERROR = 35;

        private static uint m_lastError = 0;
        private static int m_nextUserId = 0;
        private static int m_nextRealHandle = 0;

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_DEVICEINFO_V30
        {
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_PREVIEWINFO
        {
            public int lChannel;
            public uint dwStreamType;
            public uint dwLinkMode;
            public IntPtr hPlayWnd;
            public bool bBlocked;
            public uint dwDisplayBufNum;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NET_DVR_JPEGPARA
        {
            public ushort wPicSize;
            public ushort wPicQuality;
        }

        public delegate void REALDATACALLBACK(Int32 lRealHandle, UInt32 dwDataType, IntPtr pBuffer, UInt32 dwBufSize, IntPtr pUser);

        public static bool NET_DVR_Init()
        {
            return true;
        }

        public static uint NET_DVR_GetLastError()
        {
            return m_lastError;
        }

        /// <summary>
        /// A new user id, or -1 when the address or password is empty.
        /// </summary>
        public static int NET_DVR_Login_V30(string sDVRIP, Int16 wDVRPort, string sUserName, string sPassword, ref NET_DVR_DEVICEINFO_V30 lpDeviceInfo)
        {
            if (string.IsNullOrEmpty(sDVRIP) || string.IsNullOrEmpty(sPassword))
                return Fail(NET_DVR_PARAMETER_ERROR);
            return m_nextUserId++;
        }

        public static int NET_DVR_RealPlay_V40(int iUserID, ref NET_DVR_PREVIEWINFO lpPreviewInfo, REALDATACALLBACK fRealDataCallBack_V30, IntPtr pUser)
        {
            return m_nextRealHandle++;
        }

        /// <summary>
        /// Copies the picture file into the caller's buffer; false when it does not fit.
        /// </summary>
        public static bool NET_DVR_CaptureJPEGPicture_NEW(int lUserID, int lChannel, ref NET_DVR_JPEGPARA lpJpegPara, byte[] sJpegPicBuffer, uint dwPicSize, ref uint lpSizeReturned)
        {
            if (lUserID < 0 || lUserID >= m_nextUserId)
                return Fail(NET_DVR_NOTLOGIN) == 0;
            byte[] picture;
            try
            {
                picture = File.ReadAllBytes(Environment.GetEnvironmentVariable("HCNETSDK_STANDIN_JPEG") ?? "");
            }
            catch (Exception)
            {
                return Fail(NET_DVR_PICTURE_ERROR) == 0;
            }
            if (picture.Length > dwPicSize || picture.Length > sJpegPicBuffer.Length)
                return Fail(NET_DVR_NOENOUGH_BUF) == 0;
            Array.Copy(picture, sJpegPicBuffer, picture.Length);
            lpSizeReturned = (uint)picture.Length;
            return true;
        }

        private static int Fail(uint error)
        {
            m_lastError = error;
            return -1;
        }
    }
}
