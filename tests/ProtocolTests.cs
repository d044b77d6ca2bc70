using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RalnoNix;
using RalnoNix.Data;
using RalnoNix.Stubs;
using Xunit;

// The options are statics of FormMain and Frm_Progress, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalnoNix.Tests
{
    /// <summary>
    /// A socat pair with the radio stand-in on one side; the program's side is HostPort.
    /// </summary>
    sealed class RadioLink : IDisposable
    {
        /// <summary>
        /// The path the program opens: a symlink that socat creates to the host-side pty.
        /// </summary>
        public readonly string HostPort;
        public readonly Radio Radio;
        /// <summary>
        /// Killed in Dispose, which takes both ptys down.
        /// </summary>
        private readonly Process socat;
        /// <summary>
        /// Held open for the link's whole life; Radio.Serve reads its BaseStream, while Script
        /// reads and writes the port itself.
        /// </summary>
        private readonly SerialPort radioPort;

        /// <summary>
        /// With withRadio false, Radio stays null, so such tests must play the radio through Script
        /// and not touch link.Radio.
        /// </summary>
        public RadioLink(bool withRadio = true)
        {
            // A fresh directory per link keeps the symlink names of different links from
            // colliding.
            string dir = Path.Combine(Path.GetTempPath(), "ralnonix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            HostPort = Path.Combine(dir, "A");
            string radioSide = Path.Combine(dir, "B");
            // Both ends are raw with echo off, so bytes pass unchanged and nothing the host sends
            // comes back to it.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + HostPort + " pty,raw,echo=0,link=" + radioSide) { UseShellExecute = false });
            // Waits at most 100 × 50 ms = 5 s for both links to appear; if they never do, the Open
            // below throws.
            for (int i = 0; i < 100 && !(File.Exists(HostPort) && File.Exists(radioSide)); i++)
            {
                Thread.Sleep(50);
            }
            radioPort = new SerialPort(radioSide, 9600, Parity.None, 8, StopBits.One);
            radioPort.Open();
            if (withRadio)
            {
                Radio = new Radio(radioPort.BaseStream);
                // Serve ends with an exception once the port goes away in Dispose; catching it
                // keeps that from failing the run.
                new Thread(() => { try { Radio.Serve(); } catch (Exception) { } }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Plays the radio by hand where there is no stand-in: each step takes that many of the
        /// host's bytes and sends its answer. After the last step the radio is silent.
        /// </summary>
        public void Script(params (int take, byte[] answer)[] steps)
        {
            // The whole script runs once on its own thread; an error from a closed port just ends
            // it.
            new Thread(() =>
            {
                try
                {
                    foreach (var step in steps)
                    {
                        for (int i = 0; i < step.take; i++)
                        {
                            // The host's bytes are discarded unchecked; only their count matters.
                            radioPort.ReadByte();
                        }
                        radioPort.Write(step.answer, 0, step.answer.Length);
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// One operation as the program carries it out. The pause lets the radio's late answer
        /// to the last operation arrive before the port is opened again.
        /// </summary>
        public PROMPT Run(OPT_DIR dir, DataSetApp data, out DataSetApp readData)
        {
            Thread.Sleep(100);
            DataSetApp got = null;
            // Running on a task lets a hung operation fail the test at the timeout instead of
            // blocking it; there is no progress callback.
            Task<PROMPT> operation = Task.Run(() => Frm_Progress.RunOperation(HostPort, data, dir, null, out got));
            // On timeout the assertion fails, but the task itself keeps running in the background.
            Assert.True(operation.Wait(10000), "the operation does not end");
            readData = got;
            // Result rethrows any exception from RunOperation, wrapped in an AggregateException.
            return operation.Result;
        }

        public DataSetApp Read(PROMPT expected = PROMPT.SUCCESS)
        {
            DataSetApp readData;
            // A fresh DataSetApp stands in for the window's data; the test gets what the read
            // decoded.
            Assert.Equal(expected, Run(OPT_DIR.DIR_READ, new DataSetApp(), out readData));
            return readData;
        }

        public void Write(DataSetApp data, PROMPT expected = PROMPT.SUCCESS)
        {
            DataSetApp readData;
            // What a write decodes is not used.
            Assert.Equal(expected, Run(OPT_DIR.DIR_WRITE, data, out readData));
        }

        public void Dispose()
        {
            // Killing socat first removes the ptys, which ends the radio thread's reads.
            socat.Kill();
            socat.WaitForExit();
            radioPort.Close();
        }
    }

    public class ProtocolTests
    {
        public ProtocolTests()
        {
            // xUnit builds a new instance for each test, so flags set by one test never reach the
            // next.
            FormMain.OptPwd = "";
            FormMain.newPwd = "";
            FormMain.FlgPwd = false;
            FormMain.FlgSet = false;
            FormMain.JmpCode = 0;
            Frm_Progress.FlgSet = false;
        }

        static void Put(byte[] memory, int addr, params int[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each value is cut to one byte; a char such as '1' stores its character code.
                memory[addr + i] = (byte)bytes[i];
            }
        }

        static void AssertBytes(byte[] memory, int addr, params int[] expected)
        {
            // Compares exactly expected.Length bytes starting at addr.
            Assert.Equal(expected.Select(b => (byte)b).ToArray(), memory.Skip(addr).Take(expected.Length).ToArray());
        }

        static byte[] Fill(int count)
        {
            return Enumerable.Repeat((byte)0xff, count).ToArray();
        }

        static void AssertFill(byte[] memory, int from, int to)
        {
            // The end index is exclusive: 1584 to 1600 covers 16 bytes.
            Assert.True(memory.Skip(from).Take(to - from).All(b => b == 0xff), "0xff from " + from + " to " + to);
        }

        /// <summary>
        /// A channel's fields in the order of its class: frequencies, tones, then the flag bits.
        /// </summary>
        static object[] Fields(DataChannel ch)
        {
            // The order matters: Skip(4) in a later test drops both frequencies and both tones,
            // leaving only the five flags.
            return new object[] { ch.RxFreq, ch.TxFreq, ch.RxCtsDcs, ch.TxCtsDcs, ch.Jmpfreq, ch.ScanAdd, ch.BandWide, ch.PowerMode, ch.BusyLock };
        }

        static DataChannel Channel(string rxFreq, string txFreq, string rxTone, string txTone)
        {
            return new DataChannel { RxFreq = rxFreq, TxFreq = txFreq, RxCtsDcs = rxTone, TxCtsDcs = txTone };
        }

        #region One test a job
        [Fact]
        public void ReadDecodesChannelsSettingsAndHoppingCode()
        {
            using (RadioLink link = new RadioLink())
            {
                byte[] mem = link.Radio.MainMemory;
                // Channels take 16 bytes each, so channel 0 starts at 0 and channel 5 at 5 × 16 =
                // 80.
                Put(mem, 0, 0x00, 0x50, 0x62, 0x43, 0x00, 0x00, 0x63, 0x43, 0x85, 0x08, 0x23, 0x80, 0x88);
                Put(mem, 80, 0x00, 0x25, 0x65, 0x14, 0x00, 0x25, 0x65, 0x14, 0x30, 0x12, 0x54, 0xc7, 0x15);
                Put(mem, 1584, 1, 2, 3, 4, 5, 6, 7, 8);
                Put(mem, 1600, 0x05, 9, 10, 11, 12);
                // Stores the password "12" at 1968 to match the OptPwd set below.
                Put(mem, 1968, '1', '2');
                // Low byte first: 0x34, 0x12 is 0x1234, which is 4660, the Jmpcode expected below.
                Put(link.Radio.TuneMemory, 0x330, 0x34, 0x12);
                FormMain.OptPwd = "12";

                DataSetApp data = link.Read();

                // The test expects flag byte 0x88 to give every flag as 1, and 0x15 on channel 5
                // to give every flag as 0.
                Assert.Equal(new object[] { "436.25000", "436.30000", "88.5", "D023N", 1, 1, 1, 1, 1 }, Fields(data.dataChannel[0]));
                Assert.Equal(new object[] { "146.52500", "146.52500", "123.0", "D754I", 0, 0, 0, 0, 0 }, Fields(data.dataChannel[5]));
                // Channel 1 was left at 0xff, and it reads back as an unused channel.
                Assert.Equal("", data.dataChannel[1].RxFreq);
                DataSysFunc f = data.dataSysFunc;
                // Beep, Save and TxendTone (1, 0, 1) all come from the single byte 0x05 at 1600.
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 1, 0, 1, 9, 10, 11, 12, 4660 },
                    new[] { f.Voicesw, f.Voicesel, f.Scansw, f.Voxsw, f.Voxgain, f.SideTone, f.Lowtxdis, f.Hightxdis, f.Beep, f.Save, f.TxendTone, f.Sql, f.EmergMode, f.ToT, f.Tail, f.Jmpcode });
            }
        }

        [Fact]
        public void WriteStoresTheDataAndReadsItBack()
        {
            using (RadioLink link = new RadioLink())
            {
                DataSetApp data = new DataSetApp();
                // Channel 2 lands at 2 × 16 = 32.
                data.dataChannel[2] = Channel("436.25000", "436.30000", "88.5", "D023N");
                data.dataSysFunc = new DataSysFunc { Voicesw = 1, Voicesel = 2, Scansw = 3, Voxsw = 4, Voxgain = 5, SideTone = 6, Lowtxdis = 7, Hightxdis = 8, Sql = 9, EmergMode = 10, ToT = 11, Tail = 12 };

                link.Write(data);

                byte[] mem = link.Radio.MainMemory;
                // The unused channels 0 and 1 keep the memory's 0xff.
                AssertFill(mem, 0, 32);
                AssertBytes(mem, 32, 0x00, 0x50, 0x62, 0x43, 0x00, 0x00, 0x63, 0x43, 0x85, 0x08, 0x23, 0x80, 0x15, 0xff, 0xff, 0xff);
                AssertFill(mem, 48, 1584);
                AssertBytes(mem, 1584, 1, 2, 3, 4, 5, 6, 7, 8, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff);
                AssertBytes(mem, 1600, 0, 9, 10, 11, 12, 0xff);
                // The test expects these fixed eight bytes at 1616 on every write, whatever the
                // data.
                AssertBytes(mem, 1616, 0x00, 0x00, 0xf7, 0x33, 0x31, 0x30, 0x33, 0x50);
                // Nothing above 1624 changes, not even the password at 1968, since FlgPwd is off.
                AssertFill(mem, 1624, 0x10000);

                DataSetApp back = link.Read();
                // The flags read back as 0 because the written channel left them at their
                // defaults.
                Assert.Equal(new object[] { "436.25000", "436.30000", "88.5", "D023N", 0, 0, 0, 0, 0 }, Fields(back.dataChannel[2]));
                DataSysFunc f = back.dataSysFunc;
                Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 },
                    new[] { f.Voicesw, f.Voicesel, f.Scansw, f.Voxsw, f.Voxgain, f.SideTone, f.Lowtxdis, f.Hightxdis, f.Sql, f.EmergMode, f.ToT, f.Tail });
            }
        }

        [Fact]
        public void NewPasswordReplacesTheOldOne()
        {
            using (RadioLink link = new RadioLink())
            {
                FormMain.FlgPwd = true;
                FormMain.newPwd = "1234";

                link.Write(new DataSetApp());

                // The new password is padded with 0xff to eight bytes, and the bytes up to 1984
                // stay 0xff.
                AssertBytes(link.Radio.MainMemory, 1968, '1', '2', '3', '4', 0xff, 0xff, 0xff, 0xff);
                AssertFill(link.Radio.MainMemory, 1976, 1984);
                // The radio keeps its memory between operations on one link, so the empty OptPwd
                // now fails against "1234".
                link.Read(PROMPT.PWD_ERR);
                FormMain.OptPwd = "1234";
                link.Read();
            }
        }

        [Fact]
        public void HoppingCodeIsWrittenAndReadBack()
        {
            using (RadioLink link = new RadioLink())
            {
                FormMain.FlgSet = true;
                FormMain.JmpCode = 4660;

                link.Write(new DataSetApp());

                // Only the two code bytes change at 0x330.
                AssertBytes(link.Radio.TuneMemory, 0x330, 0x34, 0x12, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff);
                // With the flag cleared, the read still decodes the code, so the flag gates only
                // the write.
                FormMain.FlgSet = false;
                Assert.Equal(4660, link.Read().dataSysFunc.Jmpcode);
            }
            using (RadioLink link = new RadioLink(false))
            {
                // A wrong answer to the hopping write, then to the end of the hopping read.
                link.Script((12, new byte[] { 0x00 }), (4, Fill(12)), (1, new byte[] { 0x00 }));
                FormMain.FlgSet = true;
                // Without the expected answer, the write ends as FAIL.
                link.Write(new DataSetApp(), PROMPT.FAIL);
                // The bad end of the hopping read also gives FAIL rather than a partial success.
                link.Read(PROMPT.FAIL);
            }
        }

        [Fact]
        public void TuningValuesLandAtTheirAddresses()
        {
            using (RadioLink link = new RadioLink())
            {
                DataSetApp data = new DataSetApp();
                for (int i = 0; i < 25; i++)
                {
                    // Each field gets its own range of values, so a swapped or shifted field shows
                    // up in the bytes.
                    data.dataPowerInfor[i] = new DataPowerInfor { Low3Pow = i, High3Pow = 100 + i, Low4Pow = 50 + i, High4Pow = 150 + i };
                }
                for (int i = 0; i < 13; i++)
                {
                    data.dataSqlInfor[i] = new DataSqlInfor { Sql1Narrow = 1 + i, Sql1Wide = 200 + i };
                }
                data.data1846S = new Data1846S
                {
                    MicAna = 1, MicDig = 2, MicTune = 3, TxPow = 4, MixFreqW = 0x1234, MixFreqN = 0x5678,
                    Noise1HW = 5, Noise1LW = 6, Noise2HW = 7, Noise2LW = 8, Rssi3HW = 9, Rssi3LW = 10,
                    Noise1HN = 11, Noise1LN = 12, Noise2HN = 13, Noise2LN = 14, Rssi3HN = 15, Rssi3LN = 16,
                    CtcssW = 17, CtcssN = 18, DcsW = 19, DcsN = 20, DtmfCode = 21, VoiCode = 22,
                    VoxLv = new[] { 31, 32, 33, 34, 35, 36, 37, 38, 39 }
                };
                // The tuning write is gated by Frm_Progress.FlgSet, not FormMain.FlgSet.
                Frm_Progress.FlgSet = true;

                link.Write(data);

                byte[] tune = link.Radio.TuneMemory;
                for (int i = 0; i < 25; i++)
                {
                    // The 25 Low3/High3 pairs fill 0x200 to 0x231, and the Low4/High4 pairs start
                    // right after, at 0x232.
                    AssertBytes(tune, 0x200 + 2 * i, i, 100 + i);
                    AssertBytes(tune, 0x232 + 2 * i, 50 + i, 150 + i);
                }
                for (int i = 0; i < 13; i++)
                {
                    // The squelch pairs are narrow, then wide, starting at 0x270.
                    AssertBytes(tune, 0x270 + 2 * i, 1 + i, 200 + i);
                }
                // MixFreqW goes high byte first here (0x12, 0x34), unlike the hopping code, and
                // the nine VOX levels start at 0x320.
                AssertBytes(tune, 0x300, 1, 2, 3, 4, 0x12, 0x34, 0x56, 0x78, 0xff, 0x01, 0xff, 0xff, 5, 6, 7, 8,
                    9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 0xff, 0xff,
                    31, 32, 33, 34, 35, 36, 37, 38, 39, 0xff);
            }
        }

        [Fact]
        public void WrongPasswordWritesNothingAndNoRadioFails()
        {
            using (RadioLink link = new RadioLink(false))
            {
                // The radio falls silent after a write's confirm exchange (0x45, 0x46).
                link.Script((8, new byte[] { 0x06 }), (1, Fill(8)), (1, new byte[] { 0x06 }), (4, Fill(20)), (1, new byte[] { 0x06 }), (1, new byte[] { 0x46 }));
                // With the radio silent after confirming, the write ends as FAIL instead of
                // hanging.
                link.Write(new DataSetApp(), PROMPT.FAIL);
            }
            using (RadioLink link = new RadioLink())
            {
                // The stored password "9" does not match the empty OptPwd.
                Put(link.Radio.MainMemory, 1968, '9');
                DataSetApp data = new DataSetApp();
                data.dataChannel[0] = Channel("436.25000", "436.25000", "OFF", "OFF");

                link.Write(data, PROMPT.PWD_ERR);

                // A rejected password leaves every byte below the password block untouched.
                AssertFill(link.Radio.MainMemory, 0, 1968);
            }
            using (RadioLink link = new RadioLink(false))
            {
                // With no radio on the port, nothing answers, and the read returns FAIL within the
                // limit.
                link.Read(PROMPT.FAIL);
            }
            DataSetApp readData;
            // RunOperation lets the exception from opening the port escape; ThrowsAny also accepts
            // types derived from IOException.
            Assert.ThrowsAny<IOException>(() => Frm_Progress.RunOperation("/nonexistent/port", new DataSetApp(), OPT_DIR.DIR_READ, null, out readData));
        }
        #endregion

        #region The rules the jobs rest on
        [Fact]
        public void ToneTextAndBytesBothWays()
        {
            using (RadioLink link = new RadioLink())
            {
                DataSetApp data = new DataSetApp();
                data.dataChannel[0] = Channel("436.25000", "436.25000", "67.0", "123.0");
                data.dataChannel[1] = Channel("436.25000", "436.25000", "D023N", "D754I");
                data.dataChannel[2] = Channel("436.25000", "436.25000", "OFF", "88.5");

                link.Write(data);

                byte[] mem = link.Radio.MainMemory;
                // Channel 0's tones sit at bytes 8 to 11, receive then transmit, two bytes each.
                AssertBytes(mem, 8, 0x70, 0x06, 0x30, 0x12);
                AssertBytes(mem, 24, 0x23, 0x80, 0x54, 0xc7);
                // "OFF" is stored as two 0xff bytes.
                AssertBytes(mem, 40, 0xff, 0xff, 0x85, 0x08);
                DataSetApp back = link.Read();
                for (int i = 0; i < 3; i++)
                {
                    // Each tone's text must come back exactly as written, "OFF" included.
                    Assert.Equal(data.dataChannel[i].RxCtsDcs, back.dataChannel[i].RxCtsDcs);
                    Assert.Equal(data.dataChannel[i].TxCtsDcs, back.dataChannel[i].TxCtsDcs);
                }
            }
        }

        [Fact]
        public void FrequencyFlagsAndSwitchesBothWays()
        {
            using (RadioLink link = new RadioLink())
            {
                DataSetApp data = new DataSetApp();
                // 144.39 * 100000 is a hair under 14439000 as a double.
                data.dataChannel[0] = Channel("144.39000", "", "OFF", "OFF");
                data.dataChannel[0].Jmpfreq = 1;
                data.dataChannel[0].PowerMode = 1;
                data.dataChannel[1] = Channel("", "145.50000", "OFF", "OFF");
                data.dataChannel[2] = Channel("436.25000", "436.25000", "OFF", "OFF");
                data.dataChannel[2].BusyLock = 1;
                data.dataChannel[2].BandWide = 1;
                data.dataChannel[2].ScanAdd = 1;
                data.dataSysFunc = new DataSysFunc { Beep = 1, Save = 0, TxendTone = 1 };

                link.Write(data);

                byte[] mem = link.Radio.MainMemory;
                // The expected bytes are those of 144.39000 exactly, so the conversion must not
                // cut the slightly low product down by one; the empty TxFreq stays 0xff.
                AssertBytes(mem, 0, 0x00, 0x90, 0x43, 0x14, 0xff, 0xff, 0xff, 0xff);
                // Channel 0's flags are at byte 12 of its block.
                Assert.Equal(0x9d, mem[12]);
                // A channel with an empty RxFreq is not written at all, so its TxFreq is lost and
                // reads back as "".
                AssertFill(mem, 16, 32);
                Assert.Equal(0x00, mem[44]);
                // Beep 1, Save 0 and TxendTone 1 give 0x05, the same byte the read test decodes.
                Assert.Equal(0x05, mem[1600]);
                DataSetApp back = link.Read();
                Assert.Equal(new[] { "144.39000", "", "", "" },
                    new[] { back.dataChannel[0].RxFreq, back.dataChannel[0].TxFreq, back.dataChannel[1].RxFreq, back.dataChannel[1].TxFreq });
                foreach (int i in new[] { 0, 2 })
                {
                    // Skip(4) compares only the five flags, since channel 0's empty TxFreq does
                    // not round-trip.
                    Assert.Equal(Fields(data.dataChannel[i]).Skip(4), Fields(back.dataChannel[i]).Skip(4));
                }
                Assert.Equal(new[] { 1, 0, 1 }, new[] { back.dataSysFunc.Beep, back.dataSysFunc.Save, back.dataSysFunc.TxendTone });
            }
        }
        #endregion
    }
}
