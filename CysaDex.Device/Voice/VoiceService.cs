/*
 * Wraps one SpeechSynthesizer whose rate and volume are set once at construction, and speaks text
 * either blocking or queued, logging errors instead of throwing.
 */
using System;
using System.Speech.Synthesis;
using System.Speech;
using CysaDex.Utility;

namespace CysaDex.Device.Voice
{
    /// <summary>
    /// System.Speech.Synthesis TTS 声音服务
    /// </summary>
    public class VoiceService
    {
        SpeechSynthesizer voiceSpeak = new SpeechSynthesizer();

        public VoiceService()
        {
            try
            {
                voiceSpeak.Rate = 5;
                voiceSpeak.Volume = 80;
            }
            catch (Exception ex)
            {
                SysLog.Error("【声音服务初始化失败】" + ex);
            }
        }

        public VoiceService(int _Rate, int _Volume)
        {
            try
            {
                // Rate accepts -10 to 10 and Volume 0 to 100; an out-of-range value throws, is
                // logged, and leaves that setting at its default.
                voiceSpeak.Rate = _Rate;
                voiceSpeak.Volume = _Volume;
            }
            catch (Exception ex)
            {
                SysLog.Error("【声音服务初始化失败】" + ex);
            }
        }

        /// <summary>
        /// 播放语音-同步（等待语音播放完成）
        /// </summary>
        /// <param name="text"></param>
        public void Speak(string text)
        {
            try
            {
                // Blocks the calling thread until the whole text has been spoken.
                voiceSpeak.Speak(text);
            }
            catch (Exception ex)
            {
                SysLog.Error("【同步播放出错】" + ex);
            }
        }

        /// <summary>
        /// 播放语音-异步（读完即返回）
        /// </summary>
        /// <param name="text"></param>
        public void SpeakAsync(string text)
        {
            try
            {
                // Queues the text and returns at once; later calls play after earlier ones finish
                // on the same synthesizer.
                voiceSpeak.SpeakAsync(text);
            }
            catch (Exception ex)
            {
                SysLog.Error("【异步播放出错】" + ex);
            }
        }
    }
}
