namespace RalnoNix.Data
{
    /// <summary>
    /// The radio's data as the program holds it: what DataProtocol reads into and writes from.
    /// </summary>
    public class DataSetApp
    {
        #region Data
        /// <summary>
        /// 99 channels, 16 bytes each below address 1584.
        /// </summary>
        public DataChannel[] dataChannel = new DataChannel[99];
        public DataSysFunc dataSysFunc = new DataSysFunc();
        /// <summary>
        /// The power table: 25 entries, written by writeTune.
        /// </summary>
        public DataPowerInfor[] dataPowerInfor = new DataPowerInfor[25];
        /// <summary>
        /// The squelch table: 13 entries, written by writeTune.
        /// </summary>
        public DataSqlInfor[] dataSqlInfor = new DataSqlInfor[13];
        public Data1846S data1846S = new Data1846S();
        #endregion

        public DataSetApp()
        {
            for (int i = 0; i < dataChannel.Length; i++)
            {
                dataChannel[i] = new DataChannel();
            }
            for (int i = 0; i < dataPowerInfor.Length; i++)
            {
                dataPowerInfor[i] = new DataPowerInfor();
            }
            for (int i = 0; i < dataSqlInfor.Length; i++)
            {
                dataSqlInfor[i] = new DataSqlInfor();
            }
        }
    }

    /// <summary>
    /// One channel. An empty RxFreq marks an unused channel, which writeInfo leaves at 0xff.
    /// </summary>
    public class DataChannel
    {
        public string RxFreq { get; set; } = "";
        public string TxFreq { get; set; } = "";
        public string RxCtsDcs { get; set; }
        public string TxCtsDcs { get; set; }
        public int Jmpfreq { get; set; }
        public int ScanAdd { get; set; }
        public int BandWide { get; set; }
        public int PowerMode { get; set; }
        public int BusyLock { get; set; }
    }

    /// <summary>
    /// The function settings at 1584 and 1600, and the hopping code of the tuning memory.
    /// </summary>
    public class DataSysFunc
    {
        public int Voicesw { get; set; }
        public int Voicesel { get; set; }
        public int Scansw { get; set; }
        public int Voxsw { get; set; }
        public int Voxgain { get; set; }
        public int SideTone { get; set; }
        public int Lowtxdis { get; set; }
        public int Hightxdis { get; set; }
        public int Beep { get; set; }
        public int Save { get; set; }
        public int TxendTone { get; set; }
        public int Sql { get; set; }
        public int EmergMode { get; set; }
        public int ToT { get; set; }
        public int Tail { get; set; }
        public int Jmpcode { get; set; }
    }

    /// <summary>
    /// One entry of the power table.
    /// </summary>
    public class DataPowerInfor
    {
        public int Low3Pow { get; set; }
        public int High3Pow { get; set; }
        public int Low4Pow { get; set; }
        public int High4Pow { get; set; }
    }

    /// <summary>
    /// One entry of the squelch table.
    /// </summary>
    public class DataSqlInfor
    {
        public int Sql1Narrow { get; set; }
        public int Sql1Wide { get; set; }
    }

    /// <summary>
    /// The 1846S values and the VOX levels of the tuning memory.
    /// </summary>
    public class Data1846S
    {
        public int MicAna { get; set; }
        public int MicDig { get; set; }
        public int MicTune { get; set; }
        public int TxPow { get; set; }
        public int MixFreqW { get; set; }
        public int MixFreqN { get; set; }
        public int Noise1HW { get; set; }
        public int Noise1LW { get; set; }
        public int Noise2HW { get; set; }
        public int Noise2LW { get; set; }
        public int Rssi3HW { get; set; }
        public int Rssi3LW { get; set; }
        public int Noise1HN { get; set; }
        public int Noise1LN { get; set; }
        public int Noise2HN { get; set; }
        public int Noise2LN { get; set; }
        public int Rssi3HN { get; set; }
        public int Rssi3LN { get; set; }
        public int CtcssW { get; set; }
        public int CtcssN { get; set; }
        public int DcsW { get; set; }
        public int DcsN { get; set; }
        public int DtmfCode { get; set; }
        public int VoiCode { get; set; }
        /// <summary>
        /// The 9 VOX levels.
        /// </summary>
        public int[] VoxLv { get; set; } = new int[9];

        public int GetVoxLvVal(int n)
        {
            return VoxLv[n];
        }
    }
}
