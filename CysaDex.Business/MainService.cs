/*
 * Stores weigh records in the WeighRecord table through BaseService and reads prompts aloud after
 * weighing. The voice switch, speech rate and volume are read from system configuration once, in
 * the constructor, and are fixed for the life of the instance.
 */
using CysaDex.EntityModel;
using CysaDex.DbHelper;
using System;
using CysaDex.Device.Voice;

namespace CysaDex.Business
{
    public class MainService : BaseService<WeighRecord>
    {
        private VoiceService bizVoiceService = null;//语音播报

        private SystemConfigService bizSystemConfigService = new SystemConfigService();
        private bool VoiceEnabled = true;

        public MainService()
        {
            dal = new SqlSugarHelper();
            TableName = "WeighRecord";
            ExtendTableName = "WeighRecord";
            Init();
        }

        /// <summary>
        /// 初始化语音播报
        /// </summary>
        private void Init()
        {
            //获得语音播报的开关
            SystemConfig sysConfig = bizSystemConfigService.GetEntityByKeyword("VoiceEnabled");
            // Voice is on only when the VoiceEnabled setting is exactly "1". A missing setting or
            // any other value turns it off.
            if (sysConfig != null && sysConfig.Value == "1")
            {
                VoiceEnabled = true;
            }
            else
            {
                VoiceEnabled = false;
            }
            int speechrate = 5;
            int volume = 80;
            //语速
            SystemConfig _speechrate = bizSystemConfigService.GetEntityByKeyword("VoiceSpeechRate");
            if (_speechrate != null)
                Int32.TryParse(_speechrate.Value, out speechrate);
            //语音音量
            SystemConfig _volume = bizSystemConfigService.GetEntityByKeyword("VoiceVolume");
            if (_volume != null)
                Int32.TryParse(_volume.Value, out volume);

            // TryParse sets the value to 0 when parsing fails. For example, a rate of "abc"
            // becomes 0 here and is reset to 5. An explicit "0" is also treated as the default.
            if (speechrate == 0)
                speechrate = 5;
            if (volume == 0)
                volume = 80;

            bizVoiceService = new VoiceService(speechrate, volume);
        }

        #region 语音播报

        public void PlayWeight(string _PlatNo, string _Weight)
        {
            // For example, ("A01", "1500") produces "A01，重量1500千克".
            string voicestr = string.Format("{0}，重量{1}千克", _PlatNo, _Weight);
            PlayWeight(voicestr);
        }

        public void PlayWeight(string voicestr)
        {
            // The switch was read in Init, so changing the setting affects only instances created
            // afterwards.
            if (VoiceEnabled)
            {
                bizVoiceService.SpeakAsync(voicestr);
            }
        }

        #endregion

    }
}
