/*
 * Trace listener that passes the strings given to Write and WriteLine to a callback instead of the
 * console, dropping them when the callback is null. WriteLine adds no newline of its own.
 */
using System;
using System.Diagnostics;

namespace CysaDex.Utility
{
    public class OutputTraceListener : ConsoleTraceListener
    {
        private Action<string> m_callBack = null;
        public OutputTraceListener(Action<string> writeLineCallBack)
        {
            m_callBack = writeLineCallBack;
        }

        public override void WriteLine(string message)
        {
            if (m_callBack != null)
            {
                m_callBack(message);
            }
        }

        public override void Write(string message)
        {
            if (m_callBack != null)
            {
                m_callBack(message);
            }
        }
    }
}
