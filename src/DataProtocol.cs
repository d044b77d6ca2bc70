/*
 * Reads a device's stored settings over a serial port, or writes them back, as a byte-level
 * exchange. The settings are channel frequencies, CTCSS/CDCSS codes, channel flags, system
 * options, a password, tuning tables and a hopping code. DoIt runs the phases in a fixed order.
 * Each phase is a polling loop that switches on the shared state field, writes a request, waits
 * until enough bytes are buffered and moves on when the expected reply arrives. A 200 ms timer
 * counts timesForRetry down in the background, and at zero it clears flagTransmitting so the
 * running loop exits with failure. Reads are decoded into bufForData, and each encoder used for
 * writing mirrors one of the decoders.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Text;
using System.Threading;
using System.IO.Ports; 
using DevComponents.DotNetBar;
using DevComponents.DotNetBar.Controls;
using System.Timers;
namespace RalnoNix.Data
{
    /// <summary>
    /// 数据操作类
    /// </summary>
    class DataProtocol
    {
        #region 通讯超时重传
        /// <summary>
        /// Enabled in the constructor. Its only effect on the protocol is through Timer_Elapsed,
        /// which flags a timeout tick and counts down timesForRetry. Elapsed runs on a thread-pool
        /// thread, so flagRetry, timesForRetry and flagTransmitting are shared between it and
        /// whichever polling loop is running.
        /// </summary>
        private System.Timers.Timer timer;

        /// <summary>
        /// Called once from the constructor, so the countdown is already running before DoIt
        /// starts. With AutoReset set, Elapsed keeps firing every 200 ms until Stop or Dispose.
        /// </summary>
        private void TimerInit()
        {
            timer = new System.Timers.Timer(); //实例化Timer类，设置间隔时间为200毫秒
            timer.Interval = 200; 
            timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed); 
            timer.AutoReset = true; 
            timer.Enabled = true; 
        }

        #endregion

        #region 数据定义
        /// <summary>
        /// Sent whole as the first handshake frame in HANDSHAKE1. The device must answer with a
        /// single 0x06 before the handshake moves on.
        /// </summary>
        private byte[] TabelHandShake1 = { 0x02, 0x50, 0x52, 0x4f, 0x47, 0x52, 0x41, 0x4c };      //握手需发送的第一条数据表
        /// <summary>
        /// Sent in HANDSHAKE4 while FlgSure is false. The 20-byte reply carries the stored password
        /// from offset 4, which HANDSHAKE5 compares with FormMain.OptPwd.
        /// </summary>
        private byte[] ReqPwdCmd = { 0x52, 0x07, 0xB0, 0x10 };       //读取密码指令
        private byte[] ReqSupPwd = { 0x52, 0x01, 0x30, 0x08 };       //请求超级密码数据
        private byte[] TabelHandShake2 = {0x06, 0x00, 0x00, 0x00 };  //握手需回应第二条数据表

        //缓冲
        private byte[] bufForReceiveData = new byte[512];   //接收数据的临时存储buffer
        /// <summary>
        /// In read mode this is a fresh object that readInfo and readHopping fill, and the caller
        /// collects the results from it. In write mode it is the caller's own object, and writeInfo
        /// takes the system options from it.
        /// </summary>
        public DataSetApp bufForData = null;                //数据结构缓冲区
        /// <summary>
        /// The caller's object in both modes. writeInfo takes channel data from it, and writeTune
        /// takes the power, squelch and tuning values. In write mode it is the same object as
        /// bufForData.
        /// </summary>
        private DataSetApp appData = null;                  //软件数据缓冲
        /// <summary>
        /// Device memory address of the current block. readInfo advances it by 16 per reply, and
        /// writeInfo and writeTune advance it by 8 per acknowledged frame. writeInfo resets it to
        /// 0. readInfo and writeTune start from its current value, which is 0 on a new instance.
        /// </summary>
        public ushort eepAddr = 0;                          // 数据读写地址
        /// <summary>
        /// Index into dataChannel for the channel being decoded or encoded. It is reset to 0 at the
        /// start of readInfo and writeInfo and advances once per 16 bytes of address space, so
        /// addresses below 1584 cover channels 0 to 98.
        /// </summary>
        private int ChnIdx = 0;                             // 信道索引

        private bool FlgSure = false;                         //确定帧 
        private SerialPort sp = null;                         //串口


        /// <summary>
        /// Set once in the constructor. DoIt uses it to choose between the read phases and the
        /// write phases, and HANDSHAKE6 uses it to end the handshake early in read mode.
        /// </summary>
        private OPT_DIR opDir = OPT_DIR.DIR_READ;             //操作方向
        /// <summary>
        /// Shared by every phase. Each loop switches on it, so DoIt sets the starting state before
        /// calling the next phase. Phases reuse the same enum values with their own meanings; for
        /// example, readHopping walks the HANDSHAKE states.
        /// </summary>
        public STATE state = STATE.STATE_HANDSHAKE1;

        /// <summary>
        /// Condition of every polling loop. The timer clears it once the retry count runs out, and
        /// several phases clear it on success. That is why DoIt sets it back to true before each
        /// following phase.
        /// </summary>
        public bool flagTransmitting = false;                 //数据传输进行标识
        /// <summary>
        /// Set by Timer_Elapsed on a tick and cleared by the loops, which spend that pass doing
        /// nothing else. The state is not rewound, so a timeout does not resend anything; it only
        /// uses up one count.
        /// </summary>
        private bool flagRetry = false;                       //重试标识
        /// <summary>
        /// Timeout ticks left before the running loop gives up. Most state changes reset it to 5,
        /// about one second at 200 ms per tick. The hopping phases set it to 3 once for their whole
        /// exchange.
        /// </summary>
        private int timesForRetry = 5;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sP">串口变量</param>
        /// <param name="data">数据缓冲</param>
        /// <param name="dir">操作方向</param>
        public DataProtocol(SerialPort sP, DataSetApp data,OPT_DIR dir)
        {
            sp = sP;
            // Reading decodes into a new DataSetApp, so a failed read leaves the caller's data as
            // it was. Writing points both buffers at the caller's data, so channel and system
            // values come from the same object.
            if (dir == OPT_DIR.DIR_READ)
            {
                appData = data;
                bufForData = new DataSetApp();
                opDir = OPT_DIR.DIR_READ;

            }
            else
            {
                bufForData = data;
                appData = data;
                opDir = OPT_DIR.DIR_WRITE;
            }
            
            // The timer starts counting here, so a tick may already be pending, and the count
            // partly used, when DoIt begins.
            TimerInit();

        }
        #endregion

        /// <summary>
        /// 通信执行
        /// </summary>
        /// <returns>执行结果</returns>
        public  PROMPT DoIt()
        {
            PROMPT fres = PROMPT.SUCCESS;
            flagTransmitting = true;
            try
            {
                // Read mode fetches the hopping code first, before the handshake. A failure there
                // ends the run with FAIL, and the later phases never start.
                state = STATE.STATE_HANDSHAKE1;
                if (opDir == OPT_DIR.DIR_READ)
                {
                    if (readHopping())
                    {
                    }
                    else
                    {
                        return  PROMPT.FAIL;
                    }
                }
                // readHopping clears flagTransmitting on success, so it has to be set again before
                // the next loop can run at all.
                flagTransmitting = true;
                    
                state = STATE.STATE_WRITE1;
                // Tuning tables are written only in write mode and only while Frm_Progress.FlgSet
                // is set. writeTune starts at state WRITE1 and at the current eepAddr.
                if (Frm_Progress.FlgSet && opDir == OPT_DIR.DIR_WRITE)
                {
                    if (writeTune())
                    {
                    }
                    else
                    {
                        return PROMPT.FAIL;
                    }
                }
                flagTransmitting = true;
                // writeTune leaves state at WRITE2 when it finishes, so WRITE1 is set again before
                // writeHopping, which starts from that state too.
                state = STATE.STATE_WRITE1;
                // The hopping code is written only in write mode and only while FormMain.FlgSet is
                // set.
                if (FormMain.FlgSet && opDir == OPT_DIR.DIR_WRITE)
                {
                    if (writeHopping())
                    {
                    }
                    else
                    {
                        return PROMPT.FAIL;
                    }
                }
                state=STATE.STATE_HANDSHAKE1;
                flagTransmitting = true;
                // handShake returns SUCCESS, FAIL when the timer runs out, or PWD_ERR when the
                // device's password differs. Anything but SUCCESS is passed back to the caller
                // unchanged.
                if ((fres=handShake())==PROMPT.SUCCESS)   //握手
                {
                    if (opDir == OPT_DIR.DIR_READ)          //读取写入
                    {
                        flagTransmitting = true;
                        state = STATE.STATE_READ1;
                        // readInfo decodes every block into bufForData. Only a completed walk
                        // through all blocks returns SUCCESS.
                        if (readInfo()) return PROMPT.SUCCESS;
                        else return PROMPT.FAIL;
                    }
                    else if (opDir == OPT_DIR.DIR_WRITE)
                    {
                        flagTransmitting = true;
                        // writeInfo resets eepAddr itself as well, so the channel walk starts at
                        // address 0 either way.
                        eepAddr = 0;
                        state = STATE.STATE_WRITE1;
                        if (writeInfo()) return PROMPT.SUCCESS;
                        else return PROMPT.FAIL;
                    }
                    else return PROMPT.SUCCESS;

                }
                else return fres;
            }
            catch
            {
                // Any exception in a phase ends the run with ILLEGAL_DATA rather than FAIL.
                // Examples are a serial port error, or a password that overruns the write frame.
                return PROMPT.ILLEGAL_DATA;
            }
            finally
            {
                // The retry timer ends with the run, or it would keep firing.
                timer.Dispose();
            }

        }
        #region 专用指令
        /// <summary>
        /// 握手
        /// </summary>
        /// <returns></returns>
        private PROMPT handShake()
        {
            // Scratch buffer for the single-byte replies the host sends; only byte 0 is ever
            // written out.
            byte[] buffer = new byte[8];

            // Each pass either handles the current state or, after a timeout tick, only clears
            // flagRetry. The same reply is awaited until it arrives or the count runs out, and
            // then the method returns FAIL.
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_HANDSHAKE1:
                            // In order, the host sends this frame, then 0x02, 0x06, the password
                            // request and 0x06. Each send waits for the reply checked in the
                            // following state.
                            sp.Write(TabelHandShake1, 0, 8);
                            state = STATE.STATE_HANDSHAKE2;
                            // Every send resets the count to 5 and starts the timer, giving each
                            // reply its own budget of about one second.
                            timesForRetry = 5;
                            flagRetry = false;
                            timer.Start();
                            break;
                        case STATE.STATE_HANDSHAKE2:
                            if (sp.BytesToRead >= 1)
                            {
                                // Any other byte is consumed and dropped. The state stays at
                                // HANDSHAKE2, waiting for the next byte.
                                if (sp.ReadByte() == 0x06)
                                {
                                    buffer[0] = 0x02;
                                    sp.Write(buffer, 0, 1);
                                    state = STATE.STATE_HANDSHAKE3;
                                    timesForRetry = 5;
                                    flagRetry = false;
                                    timer.Start();
                                }
                            }
                            break;

                        case STATE.STATE_HANDSHAKE3:
                            if (sp.BytesToRead >= 8)
                            {
                                // These 8 bytes are stored but never checked; only their arrival
                                // moves the handshake on.
                                sp.Read(bufForReceiveData, 0, 8);
                                buffer[0] = 0x06;
                                sp.Write(buffer, 0, 1);
                                state = STATE.STATE_HANDSHAKE4;
                                timesForRetry = 5;
                                flagRetry = false;
                                timer.Start();
                            }
                            break;
                        case STATE.STATE_HANDSHAKE4:
                            if (sp.BytesToRead >= 1)
                            {
                                if (sp.ReadByte() == 0x06)
                                {
                                    // FlgSure belongs to this instance, so a session that fails
                                    // after setting it leaves the next one unaffected. In write
                                    // mode the first pass through the handshake ends at
                                    // HANDSHAKE7, which sets it and restarts from HANDSHAKE1. On
                                    // the second pass the 0x06 here returns success and clears it
                                    // again. In read mode it stays false and the handshake returns
                                    // at HANDSHAKE6.
                                    if (!FlgSure)
                                    {
                                        sp.Write(ReqPwdCmd, 0, 4);
                                        state = STATE.STATE_HANDSHAKE5;
                                        timesForRetry = 5;
                                        flagRetry = false;
                                        timer.Start();
                                    }
                                    else
                                    {
                                        FlgSure = false;
                                        timesForRetry = 5;
                                        flagRetry = false;
                                        return PROMPT.SUCCESS;
                                    }
                                }
                            }
                            break;
                        case STATE.STATE_HANDSHAKE5:
                            if (sp.BytesToRead >= 20)
                            {
                                sp.Read(bufForReceiveData, 0, 20);
                                ASCIIEncoding userEnc = new ASCIIEncoding();
                                byte[] pwdBuffer = userEnc.GetBytes(FormMain.OptPwd);

                                // This one value of OptPwd skips the comparison and accepts
                                // whatever password the device returned.
                                if (FormMain.OptPwd == "SUPER_PWD_PLACEHOLDER")//新机型 超级密码
                                {

                                }
                                else
                                {
                                    // The stored password sits at offsets 4 to 9 of the reply.
                                    // Each ASCII byte of OptPwd must match in turn, and the
                                    // remaining bytes up to six must be 0xff. For example, "1234"
                                    // must match at offsets 4 to 7, with 0xff at 8 and 9. A
                                    // mismatch clears flagTransmitting and returns PWD_ERR.
                                    for (int i = 0; i < pwdBuffer.Length; i++)
                                    {
                                        if (pwdBuffer[i] != bufForReceiveData[(i + 4)])
                                        {
                                            flagTransmitting = false;
                                            return PROMPT.PWD_ERR;
                                        }
                                    }
                                    // Checks the 0xff padding after a short password. A password
                                    // of six bytes or more leaves nothing to check here.
                                    for (int i = pwdBuffer.Length; i < 6; i++)
                                    {
                                        if (0xff != bufForReceiveData[(i + 4)])
                                        {
                                            flagTransmitting = false;
                                            return PROMPT.PWD_ERR;
                                        }
                                    }
                                }
                                // Acknowledges the accepted password block. The device must answer
                                // with 0x06 in HANDSHAKE6.
                                buffer[0] = 0x06;
                                sp.Write(buffer, 0, 1);
                                state = STATE.STATE_HANDSHAKE6;
                                timesForRetry = 5;
                                flagRetry = false;
                                timer.Start();
                        

                            }
                            break;
                        case STATE.STATE_HANDSHAKE6:
                            if (sp.BytesToRead >= 1)
                            {
                                if (sp.ReadByte() == 0x06)
                                {
                                    if (opDir == OPT_DIR.DIR_READ)
                                    {
                                        timesForRetry = 5;
                                        flagRetry = false;
                                        return PROMPT.SUCCESS;
                                    }
                                    else
                                    {
                                        // Write mode sends 0x45 and needs 0x46 back in HANDSHAKE7
                                        // before the handshake restarts from its first frame.
                                        buffer[0] = 0x45;
                                        sp.Write(buffer, 0, 1);
                                        state = STATE.STATE_HANDSHAKE7;
                                        timesForRetry = 5;
                                        flagRetry = false;
                                        timer.Start();
                                    }
                                }
                            }
                            break;
                        case STATE.STATE_HANDSHAKE7:
                            if (sp.BytesToRead >= 1)
                            {
                                if (sp.ReadByte() == 0x46)
                                {
                                    FlgSure = true;
                                    state = STATE.STATE_HANDSHAKE1;
                                    timesForRetry = 5;
                                    flagRetry = false;
                                    timer.Start();
                                }
                            }
                            break;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            // Reached only after flagTransmitting was cleared, which happens when the timer runs
            // out while a reply is awaited.
            return PROMPT.FAIL;
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <returns>读取结果</returns>
        private bool readInfo()
        {
            int k;
            byte[] sendExit = new byte[] { 0x45 };
            // Read request: 0x52, then the address high byte first, then 0x10. It starts at
            // address 0, which matches eepAddr only when eepAddr is also 0 on entry.
            byte[] reqData1 = new byte[] {0x52,0x00,0x00,0x10};
            byte[] dataBuffer1 = new byte[8];
            byte[] dataBuffer2 = new byte[8];
            ChnIdx = 0;

            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_READ1:
                            // READ3 overwrites byte 0 with the 0x06 acknowledgement. Restoring it
                            // here keeps every request a proper read frame.
                            reqData1[0] = 0x52;
                            sp.Write(reqData1, 0, 4);
                            state = STATE.STATE_READ2;
                            timesForRetry = 5;
                            flagRetry = false;
                            break;
                        case STATE.STATE_READ2:
                            // Each reply is 20 bytes. The 4 leading bytes are not checked, and the
                            // 16 data bytes after them are split into two 8-byte halves.
                            if (sp.BytesToRead >= 20)
                            {
                                sp.Read(bufForReceiveData, 0, 20);

                                for (k = 0; k < 8; k++)
                                {
                                    dataBuffer1[k] = bufForReceiveData[(k + 4)];
                                    dataBuffer2[k] = bufForReceiveData[(k + 4 + 8)];
                                }
                                // Every 16-byte block below 1584 is one channel. The first half
                                // holds the receive and transmit frequencies, and the second half
                                // holds the sub-audio codes and flags. For example, the block at
                                // 32 fills dataChannel[2].
                                if (eepAddr < 1584)
                                {
                                    GetChnFreq(dataBuffer1);
                                    GetChnParas(dataBuffer2);
                                    ChnIdx++;
                                }
                                else if (eepAddr == 1584)
                                {
                                    // Block 1584 carries eight system options, one byte each, in
                                    // its first half; the second half is ignored.
                                    bufForData.dataSysFunc.Voicesw = dataBuffer1[0];
                                    bufForData.dataSysFunc.Voicesel = dataBuffer1[1];
                                    bufForData.dataSysFunc.Scansw = dataBuffer1[2];
                                    bufForData.dataSysFunc.Voxsw = dataBuffer1[3];
                                    bufForData.dataSysFunc.Voxgain = dataBuffer1[4];
                                    bufForData.dataSysFunc.SideTone = dataBuffer1[5];
                                    bufForData.dataSysFunc.Lowtxdis = dataBuffer1[6];
                                    bufForData.dataSysFunc.Hightxdis=dataBuffer1[7]; 
                                }
                                else if(eepAddr==1600)
                                {
                                    // Block 1600 packs three on/off options into bits 0 to 2 of
                                    // its first byte. For example, 0x05 gives Beep 1, Save 0 and
                                    // TxendTone 1. The block at 1616 is read but not decoded.
                                    bufForData.dataSysFunc.Beep = dataBuffer1[0] & 0x01;
                                    bufForData.dataSysFunc.Save = (dataBuffer1[0] & 0x02) >> 1;
                                    bufForData.dataSysFunc.TxendTone = (dataBuffer1[0] & 0x04) >> 2;
                                    bufForData.dataSysFunc.Sql = dataBuffer1[1];
                                    bufForData.dataSysFunc.EmergMode = dataBuffer1[2];
                                    bufForData.dataSysFunc.ToT = dataBuffer1[3];
                                    bufForData.dataSysFunc.Tail=dataBuffer1[4];
                                }

                                // The next address goes into the request high byte first, before
                                // the acknowledgement is sent. For example, 1584 becomes 0x06 and
                                // 0x30.
                                eepAddr+=16;
                                state = STATE.STATE_READ3;
                                reqData1[1] = (byte)(eepAddr >> 8);
                                reqData1[2] = (byte)eepAddr;

                                timesForRetry = 5;
                                flagRetry = false;


                            }
                            break;
                        case STATE.STATE_READ3:
                            reqData1[0] = 0x06;
                            // Acknowledges the block with a single 0x06, sent from the shared
                            // request buffer.
                            sp.Write(reqData1, 0, 1);
                            state = STATE.STATE_READ4;
                            timesForRetry = 5;
                            flagRetry = false;
                            break;
                        case STATE.STATE_READ4:
                            if (sp.BytesToRead >= 1)
                            {
                                if (sp.ReadByte() == 0x06)
                                {
                                    // After the block at 1616 is read, eepAddr is 1632, so the
                                    // read ends after 102 blocks.
                                    if (eepAddr < 1632)
                                    {
                                        state = STATE.STATE_READ1;
                                    }
                                    else
                                    {
                                        state = STATE.STATE_READ5;
                                    }

                                    timesForRetry = 5;
                                    flagRetry = false;
                                }
                            }
                            break;
                        case STATE.STATE_READ5:
                            sendExit[0] = 0x45;
                            // Closes the read session with 0x45 and returns at once, without
                            // waiting for a reply.
                            sp.Write(sendExit, 0, 1);
                            return true;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            // Reached when the timer runs out mid-read; DoIt then returns FAIL, and bufForData
            // holds whatever blocks were already decoded.
            return false;
        }
        /// <summary>
        /// 数据写入 
        /// 
        /// </summary>
        /// <returns></returns>
        private bool writeInfo()
        {
            // Write frame: 0x57, the address high and low bytes, 0x08, then eight data bytes. The
            // data bytes stay 0xff unless a branch below fills them. writeTemplate restores this
            // fill after each acknowledged frame, so no block inherits another block's data.
            byte[] writeData1 = new byte[] { 0x57,0x00,0x00,0x08,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff};
            byte[] writeTemplate = new byte[] { 0x57,0x00,0x00,0x08,0xff,0xff,0xff,0xff,0xff,0xff,0xff,0xff};

            // Both counters restart here, whatever DoIt or an earlier phase left in them.
            eepAddr = 0;
            ChnIdx = 0;
            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_WRITE1:
                            // Writes go in 8-byte blocks, half the read size. Even blocks (bit 3
                            // of the address clear) carry a channel's frequencies, and odd blocks
                            // carry its sub-audio codes and flags. ChnIdx advances only after the
                            // odd block. A channel with an empty RxFreq keeps the 0xff fill
                            // restored from writeTemplate.
                            if (eepAddr < 1584)
                            {
                                if ((eepAddr & 0x0008) == 0)//偶通道
                                {
                                    // The receive frequency goes to bytes 4 to 7 and the transmit
                                    // frequency to bytes 8 to 11. Each is four bytes from
                                    // FreqToData, low byte first.
                                    if (appData.dataChannel[ChnIdx].RxFreq != "")
                                    {
                                        byte[] freqBuf = FreqToData(appData.dataChannel[ChnIdx].RxFreq);
                                        writeData1[4] = freqBuf[0];
                                        writeData1[5] = freqBuf[1];
                                        writeData1[6] = freqBuf[2];
                                        writeData1[7] = freqBuf[3];
                                        freqBuf = FreqToData(appData.dataChannel[ChnIdx].TxFreq);
                                        writeData1[8] = freqBuf[0];
                                        writeData1[9] = freqBuf[1];
                                        writeData1[10] = freqBuf[2];
                                        writeData1[11] = freqBuf[3];
                          
                                    }
                                }
                                else
                                {
                                    if (appData.dataChannel[ChnIdx].RxFreq != "")
                                    {
                                        // The receive code goes to bytes 4 and 5 and the transmit
                                        // code to bytes 6 and 7, each low byte first as built by
                                        // SubAudioToData. Bytes 9 to 11 stay 0xff.
                                        byte[] cdcssBuffer = SubAudioToData(appData.dataChannel[ChnIdx].RxCtsDcs);
                                        writeData1[4] = cdcssBuffer[0];
                                        writeData1[5] = cdcssBuffer[1];
                                        cdcssBuffer = SubAudioToData(appData.dataChannel[ChnIdx].TxCtsDcs);
                                        writeData1[6] = cdcssBuffer[0];
                                        writeData1[7] = cdcssBuffer[1];
                                        writeData1[8] = 0x00;
                                        // The flags byte is the inverse of GetChnParas. Jmpfreq
                                        // goes to bit 7 and PowerMode to bit 3, and BusyLock,
                                        // BandWide and ScanAdd go inverted into bits 0, 2 and 4.
                                        // For 0 or 1 values, Jmpfreq 1, BusyLock 1, BandWide 0,
                                        // PowerMode 1 and ScanAdd 0 give 0x80 | 0x00 | 0x04 | 0x08
                                        // | 0x10 = 0x9C.
                                        writeData1[8] = (byte)(appData.dataChannel[ChnIdx].Jmpfreq << 7);
                                        writeData1[8] |= (byte)(appData.dataChannel[ChnIdx].BusyLock ^ 0x01);
                                        writeData1[8] |= (byte)((appData.dataChannel[ChnIdx].BandWide ^ 0x01) << 0x02);
                                        writeData1[8] |= (byte)(appData.dataChannel[ChnIdx].PowerMode << 0x03);
                                        writeData1[8] |= (byte)((appData.dataChannel[ChnIdx].ScanAdd ^ 0x01) << 0x04);
                                      
                                    }
                                    // Advanced after the second block of every channel, empty ones
                                    // included, so channel indices stay aligned with addresses.
                                    ChnIdx++;
                                }
                            }
                            else if (eepAddr == 1584)
                            {
                                // The byte order mirrors the read of block 1584, so a read
                                // followed by a write leaves these options unchanged.
                                writeData1[4] = (byte)bufForData.dataSysFunc.Voicesw;
                                writeData1[5] = (byte)bufForData.dataSysFunc.Voicesel;
                                writeData1[6] = (byte)bufForData.dataSysFunc.Scansw;
                                writeData1[7] = (byte)bufForData.dataSysFunc.Voxsw;
                                writeData1[8] = (byte)bufForData.dataSysFunc.Voxgain;
                                writeData1[9] = (byte)bufForData.dataSysFunc.SideTone;
                                writeData1[10] = (byte)bufForData.dataSysFunc.Lowtxdis;
                                writeData1[11] = (byte)bufForData.dataSysFunc.Hightxdis;
                            }
                            else if (eepAddr == 1600)
                            {
                                // Packs the three on/off options back into bits 0 to 2, the
                                // inverse of the read of block 1600. Beep 1, Save 0 and TxendTone
                                // 1 give 0x05.
                                writeData1[4] = (byte)(bufForData.dataSysFunc.Beep | (bufForData.dataSysFunc.Save << 1) | (bufForData.dataSysFunc.TxendTone << 2));
                                writeData1[5] = (byte)bufForData.dataSysFunc.Sql;
                                writeData1[6] = (byte)bufForData.dataSysFunc.EmergMode;
                                writeData1[7] = (byte)bufForData.dataSysFunc.ToT;
                                writeData1[8] = (byte)bufForData.dataSysFunc.Tail;
                            }
                            else if (eepAddr == 1616)
                            {
                                // Block 1616 is always written with these fixed bytes, whatever
                                // was read there.
                                writeData1[4] = 0x00;
                                writeData1[5] = 0x00;
                                writeData1[6] = 0xf7;
                                writeData1[7] = 0x33;
                                writeData1[8] = 0x31;
                                writeData1[9] = 0x30;
                                writeData1[10] = 0x33;
                                writeData1[11] = 0x50;
                            }
                            else if (eepAddr == 1968)//写入新密码
                            {
                                // Fills the block with the ASCII bytes of FormMain.newPwd over the
                                // 0xff padding.
                                getPwdData(writeData1, FormMain.newPwd);

                            }
                            // Addresses with no branch above, such as 1592, 1608 and 1624, are
                            // sent with only the 0xff fill from writeTemplate.
                            sp.Write(writeData1, 0, 12);
                            state = STATE.STATE_WRITE2;
                            timesForRetry = 5;
                            flagRetry = false;
                            break;
                        case STATE.STATE_WRITE2:
                            if (sp.BytesToRead >= 1)
                            {
                                if (sp.ReadByte() == 0x06)
                                {
                                    // Only a 0x06 acknowledgement moves on. Then the template is
                                    // restored, the address steps by 8, and the new address goes
                                    // into bytes 1 and 2 high byte first.
                                    Array.Copy(writeTemplate, writeData1, 12);
                                    eepAddr += 8;
                                    writeData1[1] = (byte)(eepAddr >> 8);
                                    writeData1[2] = (byte)eepAddr;
                                    // With FormMain.FlgPwd set, reaching 1632 jumps to 1968 for
                                    // one password block. After that block is acknowledged,
                                    // eepAddr is 1976, above 1632, so the session ends. Without
                                    // the flag, the session ends at 1632, after 204 frames.
                                    if (FormMain.FlgPwd)
                                    {
                                        if (eepAddr == 1632)//代码末尾
                                        {
                                            eepAddr = 1968;//写密码
                                            writeData1[1] = (byte)(eepAddr >> 8);
                                            writeData1[2] = (byte)eepAddr;
                                            state = STATE.STATE_WRITE1;
                                        }
                                        else if (eepAddr < 1632)
                                        {
                                            state = STATE.STATE_WRITE1;
                                        }
                                        else
                                        {
                                            state = STATE.STATE_WRITE3;
                                        }
                                    }
                                    else
                                    {
                                        if (eepAddr < 1632)
                                        {
                                            state = STATE.STATE_WRITE1;
                                        }
                                        else
                                        {
                                            state = STATE.STATE_WRITE3;
                                        }

                                    }

                                    
                                    timesForRetry = 5;
                                    flagRetry = false;
                                }
                            }
                            break;
                        case STATE.STATE_WRITE3:
                            // Sends 0x45 from the reused frame buffer and reports success at once,
                            // without reading a reply.
                            writeData1[0] = 0x45;
                            sp.Write(writeData1, 0, 1);
                            flagTransmitting = false;
                            return true;
                        
                        case STATE.STATE_WRITE4:
                            if (sp.BytesToRead >= 1)
                            {
                                if (sp.ReadByte() == 0x46)
                                {
                                    flagTransmitting = false;
                                    return true;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            // Reached when the timer runs out while an acknowledgement is awaited; frames already
            // acknowledged stay written on the device.
            return false;
        }
        /// <summary>
        /// 定制参数数据写入 
        /// 
        /// </summary>
        /// <returns></returns>
        private bool writeTune()
        {
            // Position in the current table. It carries across frames and is reset to 0 right
            // after a table's last entries are written, at blocks 48, 96 and 136.
            int idx=0;
            // Tuning frame: 0xff, the address high and low bytes, length 0x08, then eight data
            // bytes. The address bytes are recomputed from eepAddr before every send.
            byte[] writeData1 = new byte[] { 0xff, 0x03, 0x00, 0x08, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            byte[] writeTemplate = new byte[] { 0xff, 0x03, 0x00, 0x08, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
            byte[] readBuffer = new byte[8];

            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_WRITE1:
                            // Blocks 0 to 104 hold the two power tables, 112 to 136 the squelch
                            // table, 144 to 168 single tuning values, and 176 and 184 the vox
                            // levels.
                            if (eepAddr <112)
                            {
                                if (eepAddr < 48)
                                {
                                    // Blocks 0 to 40 each hold four Low3Pow and High3Pow pairs,
                                    // entries 0 to 23 in order.
                                    writeData1[4] = (byte)appData.dataPowerInfor[idx].Low3Pow;
                                    writeData1[5] = (byte)appData.dataPowerInfor[idx++].High3Pow;
                                    writeData1[6] = (byte)appData.dataPowerInfor[idx].Low3Pow;
                                    writeData1[7] =(byte)appData.dataPowerInfor[idx++].High3Pow;
                                    writeData1[8] = (byte)appData.dataPowerInfor[idx].Low3Pow;
                                    writeData1[9] = (byte)appData.dataPowerInfor[idx++].High3Pow;
                                    writeData1[10] = (byte)appData.dataPowerInfor[idx].Low3Pow;
                                    writeData1[11] = (byte)appData.dataPowerInfor[idx++].High3Pow;
                                }
                                else if(eepAddr==48)
                                {
                                    // Block 48 ends the first table with entry 24. It then starts
                                    // the Low4Pow and High4Pow table at entry 0, so both tables
                                    // have 25 entries.
                                    writeData1[4] = (byte)appData.dataPowerInfor[idx].Low3Pow;
                                    writeData1[5] = (byte)appData.dataPowerInfor[idx++].High3Pow;
                                    idx = 0;
                                    writeData1[6] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[7] = (byte)appData.dataPowerInfor[idx++].High4Pow;
                                    writeData1[8] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[9] =(byte)appData.dataPowerInfor[idx++].High4Pow;
                                    writeData1[10] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[11] =(byte)appData.dataPowerInfor[idx++].High4Pow;
                                }
                                else if (eepAddr < 96)
                                {
                                    // Blocks 56 to 88 hold entries 3 to 22 of the second table.
                                    // Block 96 holds entries 23 and 24 and leaves bytes 8 to 11 at
                                    // 0xff. Block 104 matches no branch and is sent with the fill
                                    // only.
                                    writeData1[4] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[5] = (byte)appData.dataPowerInfor[idx++].High4Pow;
                                    writeData1[6] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[7] = (byte)appData.dataPowerInfor[idx++].High4Pow;
                                    writeData1[8] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[9] = (byte)appData.dataPowerInfor[idx++].High4Pow;
                                    writeData1[10] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[11] = (byte)appData.dataPowerInfor[idx++].High4Pow;
                                }
                                else if (eepAddr == 96)
                                {
                                    writeData1[4] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[5] = (byte)appData.dataPowerInfor[idx++].High4Pow;
                                    writeData1[6] = (byte)appData.dataPowerInfor[idx].Low4Pow;
                                    writeData1[7] = (byte)appData.dataPowerInfor[idx++].High4Pow;
                                    idx = 0;
                                }

                            }
                            else if (eepAddr < 144)
                            {
                                if (eepAddr < 136)
                                {
                                    // Blocks 112 to 128 hold squelch pairs 0 to 11 and block 136
                                    // holds pair 12, so 13 entries are sent.
                                    writeData1[4] = (byte)appData.dataSqlInfor[idx].Sql1Narrow;
                                    writeData1[5] = (byte)appData.dataSqlInfor[idx++].Sql1Wide;
                                    writeData1[6] = (byte)appData.dataSqlInfor[idx].Sql1Narrow;
                                    writeData1[7] = (byte)appData.dataSqlInfor[idx++].Sql1Wide;
                                    writeData1[8] = (byte)appData.dataSqlInfor[idx].Sql1Narrow;
                                    writeData1[9] = (byte)appData.dataSqlInfor[idx++].Sql1Wide;
                                    writeData1[10] = (byte)appData.dataSqlInfor[idx].Sql1Narrow;
                                    writeData1[11] = (byte)appData.dataSqlInfor[idx++].Sql1Wide;
                                        
                                }
                                else if (eepAddr == 136)
                                {
                                    writeData1[4] = (byte)appData.dataSqlInfor[idx].Sql1Narrow;
                                    writeData1[5] = (byte)appData.dataSqlInfor[idx++].Sql1Wide;
                                    idx = 0;
                                }
                            }
                            else if (eepAddr < 176)
                            {
                                if (eepAddr == 144)
                                {
                                    // From block 144 on, values are laid out from byte 11
                                    // downward. Sixteen-bit values go high byte first, so MixFreqN
                                    // 0x1234 puts 0x12 in byte 10 and 0x34 in byte 11.
                                    writeData1[11] = (byte)appData.data1846S.MixFreqN;
                                    writeData1[10] = (byte)(appData.data1846S.MixFreqN >> 8);

                                    writeData1[9] = (byte)appData.data1846S.MixFreqW;
                                    writeData1[8] = (byte)(appData.data1846S.MixFreqW >> 8);
                                    writeData1[7] = (byte)appData.data1846S.TxPow;
                                    writeData1[6] = (byte)appData.data1846S.MicTune;
                                    writeData1[5] = (byte)appData.data1846S.MicDig;
                                    writeData1[4] = (byte)appData.data1846S.MicAna; 
                                }
                                else if (eepAddr == 152)
                                {
                                    writeData1[11] = (byte)appData.data1846S.Noise2LW;
                                    writeData1[10] =(byte)appData.data1846S.Noise2HW;

                                    writeData1[9] =(byte)appData.data1846S.Noise1LW;
                                    writeData1[8] = (byte)appData.data1846S.Noise1HW;

                                    // Bytes 4 to 7 of block 152 are fixed values, not taken from
                                    // appData.
                                    writeData1[7] =0xff;
                                    writeData1[6] = 0xff;
                                    writeData1[5] = 0x01;
                                    writeData1[4] = 0xff;
                                }
                                else if (eepAddr == 160)
                                {
                                    writeData1[11] = (byte)appData.data1846S.Rssi3LN;
                                    writeData1[10] = (byte)appData.data1846S.Rssi3HN;
                                    writeData1[9] = (byte)appData.data1846S.Noise2LN;
                                    writeData1[8] = (byte)appData.data1846S.Noise2HN;

                                    writeData1[7] = (byte)appData.data1846S.Noise1LN;
                                    writeData1[6] = (byte)appData.data1846S.Noise1HN;
                                    writeData1[5] = (byte)appData.data1846S.Rssi3LW;
                                    writeData1[4] = (byte)appData.data1846S.Rssi3HW;
                                }
                                else if (eepAddr == 168)
                                {
                                    // Block 168 uses bytes 4 to 9 only; bytes 10 and 11 stay 0xff.
                                    writeData1[9] = (byte)appData.data1846S.VoiCode;
                                    writeData1[8] = (byte)appData.data1846S.DtmfCode;
                                    writeData1[7] = (byte)appData.data1846S.DcsN;
                                    writeData1[6] = (byte)appData.data1846S.DcsW;
                                    writeData1[5] = (byte)appData.data1846S.CtcssN;
                                    writeData1[4] = (byte)appData.data1846S.CtcssW;
                                }
                            }
                            else if(eepAddr >=176  && eepAddr <= 192)//vox
                            {
                                if(eepAddr==176)
                                {
                                    // Block 176 holds vox levels 0 to 7, and block 184 holds level
                                    // 8 alone in byte 4.
                                    for(int n=0;n<8;n++)
                                    {
                                        writeData1[4+n]=(byte)appData.data1846S.GetVoxLvVal(n);
                                    }
                                }
                                else if(eepAddr==184)
                                {
                                    writeData1[4]=(byte)appData.data1846S.GetVoxLvVal(8);
                                }
                            }

                            writeData1[1] = (byte)(eepAddr >> 8);
                            writeData1[2] = (byte)eepAddr;
                            // eepAddr stays below 256 here, so its high byte is 0. Blocks up to
                            // 136 go to 0x0200 plus eepAddr, for example 136 to 0x0288. Later
                            // blocks get high byte 0x03 and low byte (eepAddr + 112) cut to a
                            // byte. So 144 gives 0x0300 and 184 gives 0x0328, making the later
                            // blocks contiguous.
                            if (eepAddr <= 136)
                            {
                                writeData1[1] = (byte)((eepAddr >> 8)+2);
                                writeData1[2] = (byte)eepAddr;
                            }
                            else
                            {
                                writeData1[1] = (byte)((eepAddr >> 8)+3);
                                writeData1[2] = (byte)(eepAddr + 112);
                            }

                            // The length comes from byte 3: 8 data bytes plus 4 leading bytes
                            // gives 12.
                            sp.Write(writeData1, 0, writeData1[3] + 4);
                            state = STATE.STATE_WRITE2;
                            timesForRetry = 5;
                            flagRetry = false;
                            timer.Start();
                            break;
                        case STATE.STATE_WRITE2:
                            if (sp.BytesToRead >= 1)
                            {
                                // This phase is acknowledged with 0x41 rather than 0x06. Any other
                                // byte is consumed and ignored.
                                if (sp.ReadByte() == 0x41)
                                {
                                    // After block 176 is acknowledged, the address steps to 184
                                    // and that block is sent. Its acknowledgement ends the phase,
                                    // so 24 blocks, 0 to 184, are written.
                                    if (eepAddr <= 176)
                                    {
                                        for (int i = 0; i < 12; i++)
                                        {
                                            writeData1[i] = writeTemplate[i];
                                        }
                                        eepAddr += 8;
                                        state = STATE.STATE_WRITE1;
                                    }
                                    else 
                                    {
                                        // Sends 0x47 as the closing byte, stops the timer and
                                        // clears flagTransmitting, which DoIt sets again. The
                                        // state is left at WRITE2.
                                        writeData1[0] = 0x47;
                                        sp.Write(writeData1, 0, 1);
                                        timer.Stop();
                                        flagTransmitting = false;
                                        return true;
                                    }
                                    timesForRetry = 5;
                                    flagRetry = false;
                                }
                            }
                            break;
                        
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            // Reached when the timer runs out while waiting for 0x41; DoIt then returns FAIL
            // before the hopping code or the handshake.
            return false;
        }
        /// <summary>
        /// 跳频参数数据写入 
        /// </summary>
        /// <returns></returns>
        private bool writeHopping()
        {
            // Hopping frame: 0xff, address 0x03 and 0x30, length 0x08, then JmpCode low byte first
            // in bytes 4 and 5, and 0xff in bytes 6 to 11. Only the first 12 of the 16 bytes are
            // sent. Address 0x0330 follows the last tuning block at 0x0328.
            byte[] data = new byte[16];
            data[0] = 0xFF;
            data[1] = 0x03;
            data[2] = 0x30;
            data[3] = 0x08;
            data[5] =(byte)(FormMain.JmpCode>>8);
            data[4] = (byte)FormMain.JmpCode;

            data[6]= 0xff;

            data[7]= 0xff;
            data[8]= 0xff;
            data[9]= 0xff;
            data[10]= 0xff;
            data[11]= 0xff;

            // Set once. The three ticks cover the whole exchange, because no state change in this
            // phase resets the count.
            timesForRetry = 3;

            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_WRITE1:
                            sp.Write(data, 0, 12);
                            state = STATE.STATE_WRITE2;
                            // writeTune may have stopped the timer, so it is started again before
                            // waiting for the acknowledgement.
                            timer.Start();
                            flagRetry = false;
                            break;
                        case STATE.STATE_WRITE2:
                            if (sp.BytesToRead >= 1)
                            {
                                // A 0x41 acknowledgement is answered with 0x47 and ends the phase,
                                // the same closing sequence as writeTune.
                                if (sp.ReadByte() == 0x41)
                                {
                                    timer.Stop();
                                    data[0]=0x47;
                                    sp.Write(data,0,1);
                                    flagTransmitting = false;
                                    return true;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            return false;
        }
        /// <summary>
        /// 跳频参数数据读取 
        /// </summary>
        /// <returns></returns>
        private bool readHopping()
        {
            // Read request for the same address as writeHopping, 0x0330, with 0xFE in place of the
            // write frame's 0xFF. Only these four bytes are sent.
            byte[] data = new byte[16];
            data[0] = 0xFE;
            data[1] = 0x03;
            data[2] = 0x30;
            data[3] = 0x08;

            timesForRetry = 3;

            while (flagTransmitting)
            {
                if (flagRetry == false)
                {
                    switch (state)
                    {
                        case STATE.STATE_HANDSHAKE1:
                            sp.Write(data, 0, 4);
                            state = STATE.STATE_HANDSHAKE2;
                            timer.Start();
                            flagRetry = false;
                            break;
                        case STATE.STATE_HANDSHAKE2:
                            // The 12-byte reply carries the code low byte first in bytes 4 and 5;
                            // for example, 0x34 and 0x12 give 0x1234.
                            if (sp.BytesToRead >= 12)
                            {
                                timer.Stop();
                                sp.Read(data, 0, 12);
                                bufForData.dataSysFunc.Jmpcode = (data[5] << 8) + data[4];
                                // The request buffer is reused to send 0x45, and the phase ends
                                // only when 0x46 comes back.
                                data[0] = 0x45;
                                sp.Write(data, 0, 1);
                                state = STATE.STATE_HANDSHAKE3;
                                timer.Start();
                                flagRetry = false;
                            }
                            break;
                        case STATE.STATE_HANDSHAKE3:
                            if (sp.BytesToRead >= 1)
                            {
                                if (sp.ReadByte() == 0x46)
                                {
                                    // Stops the timer, which handShake starts again in its first
                                    // state.
                                    timer.Stop();
                                    flagTransmitting = false;
                                    return true;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    flagRetry = false;
                }
            }
            return false;
        }
        #endregion

        #region 功能函数
        /// <summary>
        /// 读取字符串格式的8位频率数据
        /// </summary>
        /// <param name="dat">频率数据</param>
        /// <returns>字符串类型的频率数据</returns>
        private string DataToFreq(byte[] dat)
        {
            // Takes four bytes, low byte first, whose hex digits spell the frequency's decimal
            // digits. A top byte of 0xff marks an empty slot and gives an empty string.
            uint freq = 0;
            string strfreq;

            if (dat[3] == 0xff) return "";
            freq = dat[3];
            freq = (freq << 8) | dat[2];
            freq = (freq << 8) | dat[1];
            freq = (freq << 8) | dat[0];
            try
            {
                // The point goes after the third hex digit: 00 50 62 43 gives 0x43625000, then
                // "43625000", then "436.25000". A value with fewer than three hex digits, such as
                // 01 00 00 00, makes Insert throw and yields an empty string.
                strfreq = freq.ToString("x").Insert(3, ".");
            }
            catch
            {
                strfreq = "";
            }
            return strfreq;
        }
        /// <summary>
        /// 获取信道频率与音频参数
        /// </summary>
        /// <param name="dat"></param>
        private void GetChnFreq(byte[] dat)
        {
            // Bytes 0 to 3 are the receive frequency and bytes 4 to 7 the transmit frequency. Both
            // are decoded into dataChannel[ChnIdx], and readInfo advances ChnIdx after each block.
            byte[] rxFreqBuf = new byte[4] { dat[0], dat[1], dat[2], dat[3] };
            byte[] txFreqBuf = new byte[4] { dat[4], dat[5], dat[6], dat[7] };

            bufForData.dataChannel[ChnIdx].RxFreq = DataToFreq(rxFreqBuf);
            bufForData.dataChannel[ChnIdx].TxFreq = DataToFreq(txFreqBuf);
        }
        /// <summary>
        /// 获取信道的相关参数
        /// </summary>
        /// <param name="dat"></param>
        private void GetChnParas(byte[] dat)
        {
            // Bytes 0 and 1 are the receive code and bytes 2 and 3 the transmit code, low byte
            // first; byte 4 holds the flags.
            byte[] rxAudioVal = new byte[] { dat[0], dat[1] };
            byte[] txAudioVal = new byte[] { dat[2], dat[3] };
            byte chnOtherPara = dat[4];
            // The high byte picks the decoder. An unset code, 0xff, has bit 7 set, so it goes to
            // DataToCDCSS, which turns it into "OFF".
            if (GetSubAudioType(rxAudioVal[1]) == SUBAUDIO_TYPE.CTCSS)
            {
                bufForData.dataChannel[ChnIdx].RxCtsDcs = DataToCTCSS(rxAudioVal);
            }
            else
            {
                bufForData.dataChannel[ChnIdx].RxCtsDcs = DataToCDCSS(rxAudioVal);
            }
            if (GetSubAudioType(txAudioVal[1]) == SUBAUDIO_TYPE.CTCSS)
            {
                bufForData.dataChannel[ChnIdx].TxCtsDcs = DataToCTCSS(txAudioVal);
            }
            else
            {
                bufForData.dataChannel[ChnIdx].TxCtsDcs = DataToCDCSS(txAudioVal);
            }
            // Flag bits as writeInfo packs them: bit 7 is Jmpfreq and bit 3 is PowerMode, while
            // bits 0, 2 and 4 are inverted into BusyLock, BandWide and ScanAdd. So 0x9C gives
            // Jmpfreq 1, ScanAdd 0, BandWide 0, PowerMode 1 and BusyLock 1.
            bufForData.dataChannel[ChnIdx].Jmpfreq=(chnOtherPara&0x80)>>7;
            bufForData.dataChannel[ChnIdx].ScanAdd = ((chnOtherPara & 0x10) >> 4) ^ 0x01;
            bufForData.dataChannel[ChnIdx].BandWide = ((chnOtherPara & 0x04) >> 2) ^ 0x01;
            bufForData.dataChannel[ChnIdx].PowerMode = (chnOtherPara & 0x08) >> 3;
            bufForData.dataChannel[ChnIdx].BusyLock = ((chnOtherPara & 0x01) ^ 0x01);
        }
        /// <summary>
        /// 决定数据是亚音频还是数字码
        /// </summary>
        /// <param name="dat"></param>
        /// <returns></returns>
        private SUBAUDIO_TYPE GetSubAudioType(byte dat)
        {
            // Bit 7 of the high byte marks a digital code; SubAudioToData sets it for every D code
            // it writes.
            if((dat&0x80)==0x80)return SUBAUDIO_TYPE.CDCSS;
            else return SUBAUDIO_TYPE.CTCSS;
        }
        /// <summary>
        /// 读取字符串格式的CTCSS数据
        /// </summary>
        /// <param name="dat">电码数据</param>
        /// <returns>字符串类型的电码数据</returns>
        private string DataToCTCSS(byte[] dat)
        {
            uint code = 0;
            string fres = "";

            // A zero high byte means no tone.
            if (dat[1] == 0) return "OFF";

            try
            {
                // The two bytes hold the tone's decimal digits as hex, tenths included. So 0x50,
                // 0x08 gives 0x0850, read as 850 and shown as "85.0", and 0x18, 0x12 gives 1218
                // and "121.8". A hex letter among the digits makes the conversion throw and yields
                // an empty string.
                code = (uint)(dat[1] << 8) + dat[0];
                code = System.Convert.ToUInt32(code.ToString("x"));

                if (code < 1000) fres = code.ToString().Insert(2, ".");
                else fres = code.ToString().Insert(3, ".");
            }
            catch
            {
                fres = "";
            }
            return fres;
        }
        /// <summary>
        /// 读取字符串格式的CDCSS数据
        /// </summary>
        /// <param name="dat">电码数据</param>
        /// <returns>字符串类型的电码数据</returns>
        private string DataToCDCSS(byte[] dat)
        {
            
            bool flagInverted = false;
            try
            {
                // 0xff in the high byte is an unset code.
                if (dat[1] == 0xff) return "OFF";
                // Bits 6 and 7 both set mark an inverted code and bit 7 alone a normal one,
                // matching what SubAudioToData writes.
                if ((dat[1] & 0xc0) == 0xc0)
                {
                    flagInverted = true;
                }
                string code;
                // The code is the low 3 bits of the high byte plus the low byte, shown as hex
                // padded to three digits. So 0x23, 0x80 gives "D023N" and 0x23, 0xC0 gives
                // "D023I".
                UInt16 temp = (UInt16)(((dat[1] & 0x07) << 8) + dat[0]);
                code = System.Convert.ToString(temp, 16);
                if (code.Length == 2)
                {
                    code = "D0" + code;
                }
                else if (code.Length == 1)
                {
                    code = "D00" + code;
                }
                else
                {
                    code = "D" + code;
                }
                if (flagInverted)
                {
                    code += "I";
                }
                else
                {
                    code += "N";
                }
                return code;
            }
            catch
            {
                return "OFF";
            }
        }
        /// <summary>
        /// 密码数据解释
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string explainPwdData(byte[] data)
        {
            int k;
            string fres="";
            Byte[] userdata = new Byte[6];
            ASCIIEncoding userEnc = new ASCIIEncoding();
            for (k = 0; k < 6; k++)
            {
                if (data[k] == 0xff) break;
                userdata[k] = data[k];
            }
            if (k > 0)
            {
                fres = userEnc.GetString(userdata, 0, k);
            }
            else
            {
                fres = "";
            }
            return fres;
        }
        /// <summary>
        /// ASCII码格式数据解释
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private string explainAscData(byte[] data)
        {
            int k;
            string fres = "";
            byte[] userdata = new byte[8];
            ASCIIEncoding userEnc = new ASCIIEncoding();
            for (k = 0; k < 8; k++)
            {
                if (data[k] >= 0x7f) break;
                userdata[k] = data[k];
            }
            if (k > 0)
            {
                fres = userEnc.GetString(userdata, 0, k);
            }
            else
            {
                fres = "";
            }
            return fres;
        }
        /// <summary>
        /// 将字符串格式的频率转换为4字节格式数据
        /// </summary>
        /// <param name="freq">字符格式的频率数据</param>
        /// <returns>数据地址</returns>
        private byte[] FreqToData(string freq)
        {
            byte[] dat = new byte[4];
            uint frqCode = 0;

            uint uintfreq = 0;
            try
            {
                // double.Parse follows the current culture's number format, so the frequency text
                // must use that culture's decimal separator.
                double doublefreq = double.Parse(freq);
                // This is the inverse of DataToFreq. The decimal digits of the frequency times
                // 100000, rounded (144.39 * 100000 is a hair under 14439000 as a double), are read
                // as hex. For example, "436.25" gives 43625000, which becomes 0x43625000, stored
                // low byte first as 00 50 62 43. Unparsable text gives four 0xff bytes, which is
                // the empty-slot marker on read.
                uintfreq = (uint)Math.Round(doublefreq * 100000);
                frqCode = System.Convert.ToUInt32(uintfreq.ToString(), 16);
                dat[3] = (byte)(frqCode >> 24);
                dat[2] = (byte)(frqCode >> 16);
                dat[1] = (byte)(frqCode >> 8);
                dat[0] = (byte)(frqCode);

            }
            catch
            {
                dat[3] = 0xff;
                dat[2] = 0xff;
                dat[1] = 0xff;
                dat[0] = 0xff;
            }

            return dat;
        }
        /// <summary>
        /// 将字符串格式的CTCSS转换为电码数据
        /// </summary>
        /// <param name="strDat">字符格式的电码数据</param>
        /// <returns>数据地址</returns>
        private byte[] SubAudioToData(string strDat)
        {
            
            string freq="";
            byte[] dat = new byte[2];
            try
            {
                // A digital code is exactly five characters: D, three hex digits, then N or I.
                // "D023N" becomes 0x023, stored as 0x23 with 0x80 in the high byte, or 0xC0 for I.
                // This is the inverse of DataToCDCSS.
                if ('D' == strDat[0] && strDat.Length == 5)
                {
                    freq=strDat.Remove(0,1);//除去头标志
                    freq = freq.Remove(3, 1);//除去尾部字母
                    int code = System.Convert.ToUInt16(freq, 16);
                    if ('N' == strDat[4])
                    {

                        dat[1] = (byte)((code >> 8) | 0x80);
                        dat[0] = (byte)(code);
                    }
                    else
                    {
                        dat[1] = (byte)((code >> 8) | 0xc0);
                        dat[0] = (byte)(code);
                    }
                }
                else
                {
                    // A tone is expected with one digit after the point. Removing the
                    // second-to-last character turns "85.0" into "850". Those digits are then read
                    // as hex, 0x0850, and stored low byte first, the inverse of DataToCTCSS.
                    if (strDat != "OFF")
                    {
                        //除去最后一位和小数点
                        int index = strDat.Length - 2;
                        strDat = strDat.Remove(index, 1);
                        UInt16 temp = UInt16.Parse(strDat);
                        freq = temp.ToString();
                        temp = System.Convert.ToUInt16(freq, 16);
                        dat[1] = (byte)(temp >> 8);
                        dat[0] = (byte)(temp);
                    }
                    else
                    {
                        // OFF is written as 0xff 0xff, which DataToCDCSS reads back as OFF.
                        dat[0] = 0xff;
                        dat[1] = 0xff;
                    }
                }
            }
            catch
            {
                // Empty, null or malformed text throws above and is also written as 0xff 0xff.
                dat[0] = 0xff;
                dat[1] = 0xff;
            }

            return dat;
        }
        /// <summary>
        /// 将字符串转换为密码数据
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="pwd"></param>
        private void getPwdData(byte[] buffer, string pwd)
        {
            ASCIIEncoding userEnc = new ASCIIEncoding();
            byte[] pwdbuffer = userEnc.GetBytes(pwd);
            // Bytes 4 to 11 are first set to 0xff, so a shorter password is padded with the 0xff
            // that HANDSHAKE5 expects. ASCIIEncoding turns characters outside ASCII into '?'. A
            // password longer than eight bytes runs past the 12-byte frame and throws, which DoIt
            // reports as ILLEGAL_DATA.
            buffer[4] = 0xff;
            buffer[5] = 0xff;
            buffer[6] = 0xff;
            buffer[7] = 0xff;
            buffer[8] = 0xff;
            buffer[9] = 0xff;
            buffer[10] = 0xff;
            buffer[11] = 0xff;
            for (int i = 0; i < pwdbuffer.Length; i++)
            {
                buffer[i + 4] = pwdbuffer[i];
            }
        }
        /// <summary>
        /// 超时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // A tick counts only after the loop has consumed the previous one; otherwise it is
            // dropped. The count is decremented and tested in one step. Starting from 5, the fifth
            // counted tick, about one second later, clears flagTransmitting and ends the running
            // loop.
            if (flagRetry == false)
            {
                flagRetry = true;
                if ((timesForRetry -= 1) == 0)
                {
                    flagTransmitting = false;
                }
            }
        }
        #endregion
    }//End Of Class
}//End Of namespace
