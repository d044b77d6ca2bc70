// Stand-in for the radio, a device that is not rebuilt here: it serves a serial port with the
// radio's two memories (main and tuning, both 0xff when new) and answers the bytes that
// src/DataProtocol.cs sends, as ../shared/NOTES.md lists them. Reads come from its memory and
// writes go into it. Run it as `mono Radio.exe PORT`; it serves the port until it is ended.
using System;
using System.IO;
using System.IO.Ports;

namespace RalnoNix.Stubs
{
    /// <summary>
    /// The radio behind a serial port's stream.
    /// </summary>
    public class Radio
    {
        #region Memories
        /// <summary>
        /// Channels, settings and password, read with 0x52 and written with 0x57.
        /// </summary>
        public readonly byte[] MainMemory = new byte[0x10000];
        /// <summary>
        /// Power, squelch, 1846S and VOX values and the hopping code, read with 0xFE and written with 0xFF.
        /// </summary>
        public readonly byte[] TuneMemory = new byte[0x10000];
        #endregion

        private readonly Stream port;
        private bool greeted = false;

        public Radio(Stream port)
        {
            this.port = port;
            for (int i = 0; i < MainMemory.Length; i++)
            {
                MainMemory[i] = 0xff;
                TuneMemory[i] = 0xff;
            }
        }

        /// <summary>
        /// Answers the host until the port fails or is closed.
        /// </summary>
        public void Serve()
        {
            int cmd;
            while ((cmd = port.ReadByte()) >= 0)
            {
                switch (cmd)
                {
                    case 0x02:
                        // The greeting is 0x02 and "PROGRAL"; the 0x02 after it asks for the
                        // 8 bytes of identity, the fixed block at 1616.
                        if (!greeted)
                        {
                            ReadBytes(7);
                            greeted = true;
                            port.WriteByte(0x06);
                        }
                        else
                        {
                            greeted = false;
                            port.Write(MainMemory, 1616, 8);
                        }
                        break;
                    case 0x06:
                        port.WriteByte(0x06);
                        break;
                    case 0x45:
                        port.WriteByte(0x46);
                        break;
                    case 0x52:
                        SendBlock(MainMemory, cmd);
                        break;
                    case 0xFE:
                        SendBlock(TuneMemory, cmd);
                        break;
                    case 0x57:
                        StoreBlock(MainMemory);
                        port.WriteByte(0x06);
                        break;
                    case 0xFF:
                        StoreBlock(TuneMemory);
                        port.WriteByte(0x41);
                        break;
                }
            }
        }

        /// <summary>
        /// Answers a read request (hi lo n) with its 4-byte header and n bytes from the address.
        /// </summary>
        private void SendBlock(byte[] memory, int cmd)
        {
            byte[] request = ReadBytes(3);
            int addr = (request[0] << 8) | request[1];
            byte[] reply = new byte[4 + request[2]];
            reply[0] = (byte)cmd;
            Array.Copy(request, 0, reply, 1, 3);
            Array.Copy(memory, addr, reply, 4, request[2]);
            port.Write(reply, 0, reply.Length);
        }

        /// <summary>
        /// Stores a write request (hi lo n and n bytes) at its address.
        /// </summary>
        private void StoreBlock(byte[] memory)
        {
            byte[] request = ReadBytes(3);
            byte[] data = ReadBytes(request[2]);
            Array.Copy(data, 0, memory, (request[0] << 8) | request[1], data.Length);
        }

        private byte[] ReadBytes(int count)
        {
            byte[] buffer = new byte[count];
            for (int got = 0; got < count; )
            {
                int n = port.Read(buffer, got, count - got);
                if (n <= 0) throw new EndOfStreamException();
                got += n;
            }
            return buffer;
        }

        static void Main(string[] args)
        {
            using (SerialPort sp = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One))
            {
                sp.Open();
                new Radio(sp.BaseStream).Serve();
            }
        }
    }
}
