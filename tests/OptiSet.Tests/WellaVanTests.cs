/*
 * Tests parts of the WellaVan library without hardware. It covers the simulation device's command
 * replies, a tester command's CRC framing and reply check, and the parsing and serializing of the
 * AT42QT1244 key data and configuration blocks. Each test builds its input bytes by formula, so
 * the expected fields can be read off by offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WellaVan.Device.Communication;
using WellaVan.Device.RS232.C5580_Peltebex_Tester;
using WellaVan.Device.RS232.C5580_Peltebex_Tester.CMD;
using WellaVan.Driver.ATMEL_AT42QT1244;
using WellaVan.Simulation;
using WellaVan.Util;
using Xunit;

namespace OptiSet.Tests
{
    public class WellaVanTests
    {
        [Fact]
        public void SimulationDevice_B0ThenB4_RepliesStatusBBWithValidCRC_UnknownCommandKeepsLastReply()
        {
            var device = new WelvonixSimulationDevice();
            var events = new List<string>();
            // Events are logged as text with their bytes hex-joined, so their order and content
            // can be compared in one assert.
            device.OnDataReceived += (s, e) => events.Add("received " + BitConverter.ToString(e.Data));
            device.OnDataSend += (s, e) => events.Add("send " + BitConverter.ToString(e.Data));
            device.Connect();

            device.Write(new List<byte> { 0xB0 });
            device.Write(new List<byte> { 0xB4 });
            byte[] reply = device.Read().ToArray();
            // The reply to B4 after B0 starts with AA, the command, a status byte and a fixed
            // four-byte pattern. The CRC check covers the whole array.
            Assert.Equal(new byte[] { 0xAA, 0xB4, 0xBB, 0xCA, 0xFE, 0xCA, 0xFE }, reply.Take(7));
            Assert.True(CRC.isCRCValid(reply));
            // Received entries are cut to 17 characters, which keeps the first three bytes of each
            // reply. The rest of the reply, including its CRC, is checked above.
            Assert.Equal(new[] { "received AA-B0-04", "send B0", "received AA-B4-BB", "send B4" },
                events.Select(e => e.Length > 17 ? e.Substring(0, 17) : e));

            // An unknown command raises only a send event and no new reply. Read returns the
            // previous reply again, making five events in all.
            device.Write(new List<byte> { 0x42 });
            Assert.Equal(reply, device.Read());
            Assert.Equal("send 42", events.Last());
            Assert.Equal(5, events.Count);
        }

        [Fact]
        public void TesterCommand_FrameCarriesCRC_AndReplyWithBadCRCIsRejected()
        {
            var cmd = new CMD_Test_SetPushPosition(ePeltebexTesterPush.Up);
            List<byte> frame = cmd.RawData;
            // The frame is the command byte 0xAB, the push value, and a CRC over those two bytes.
            Assert.Equal(new byte[] { 0xAB, (byte)ePeltebexTesterPush.Up, CRC.GetCRC(frame.Take(2).ToList()) }, frame);

            // A good reply is 0xBA, the echoed command, the value, and a CRC over those first
            // three bytes.
            var reply = new List<byte> { 0xBA, 0xAB, (byte)ePeltebexTesterPush.Up };
            reply.Add(CRC.GetCRC(reply));
            Assert.Equal(eCommunicationErrors.None, cmd.ValidateResponse(reply.ToArray()));
            // Changing a byte after the CRC was taken must fail the check, and the command counts
            // that failure in ErrorCount.
            reply[2] = (byte)ePeltebexTesterPush.Down;
            Assert.Equal(eCommunicationErrors.InvalidCRC, cmd.ValidateResponse(reply.ToArray()));
            Assert.Equal(1, cmd.ErrorCount);
        }

        [Fact]
        public void KeyDataSet_Parses96BytesInto24Keys_AndIgnoresAUniformBlock()
        {
            var data = new List<byte>();
            // Each key takes four bytes, so 24 keys make 96 bytes. Key i starts with i, 0x3A and
            // 0x80+i, and only key 5 ends in 0x11 instead of 0x22.
            for (int i = 0; i < 24; i++)
                data.AddRange(new byte[] { (byte)i, 0x3A, (byte)(0x80 + i), (byte)(i == 5 ? 0x11 : 0x22) });
            var set = new ATMEL_AT42QT1244_KeyDataSet();
            var changed = new ManualResetEventSlim();
            set.OnDriverKeySignalDataChanged += s => changed.Set();

            set.Parse(data);
            // The change event may come from another thread, so the test waits for it for up to 5
            // seconds.
            Assert.True(changed.Wait(5000));
            Assert.Equal(24, set.KeyData.Count);
            ATMEL_AT42QT1244_KeyData key = set.KeyData[5];
            Assert.Equal(0xA05, key.Signal);
            Assert.Equal(3, key.DI_Count);
            Assert.Equal(0x185, key.Reference);
            // Only the last byte tells key 5 from key 6: 0x11 gives an LSL failure and no FMEA
            // failure, and 0x22 gives the reverse.
            Assert.Equal(1, key.LSL_Failure);
            Assert.Equal(0, key.FMEA_Failure);
            Assert.Equal(1, set.KeyData[6].FMEA_Failure);
            Assert.Equal(0, set.KeyData[6].LSL_Failure);

            // A block of 96 bytes that are all 0xFF is not taken as key data, so key 5 keeps its
            // signal.
            set.Parse(Enumerable.Repeat((byte)0xFF, 96).ToList());
            Assert.Equal(0xA05, set.KeyData[5].Signal);
        }

        [Fact]
        public void Config_BytesToConfigToBytes_KeepsFieldOrderAndWritesMatchingHCRC_AndIgnoresAShortRead()
        {
            // The block is 110 bytes: 108 configuration bytes of i*7+1, wrapping at 256, then two
            // zero bytes where the HCRC goes.
            var data = Enumerable.Range(0, 110).Select(i => (byte)(i < 108 ? i * 7 + 1 : 0)).ToList();
            var config = new ATMEL_AT42QT1244_Config();
            config.Parse(data);
            // A 20-byte read after the full one must change nothing, because every assert below
            // expects values from the full block.
            config.Parse(data.Skip(1).Take(20).ToList());

            // The asserted layout is thresholds from offset 0, detect integrators from 24, and the
            // two calibration frequency offset tables from 48 and 72. NegativeRecalDelay is at 96,
            // the lower signal limit is a little-endian word at 101 and 102, and noise is at 107.
            Assert.Equal(data[3], config.Threshold[3].Value);
            Assert.Equal(data[24], config.DetectIntegrator[0].Value);
            Assert.Equal(data[48], config.CalibrationFrequencyOffset_1[0]);
            Assert.Equal(data[72], config.CalibrationFrequencyOffset_0[0]);
            Assert.Equal(data[96], config.NegativeRecalDelay);
            Assert.Equal(data[101] | (data[102] << 8), config.LowerSignalLimit.WordValue);
            Assert.Equal(data[107], config.Noise.Value);

            byte[] bytes = config.GetBytes();
            Assert.Equal(110, bytes.Length);
            Assert.Equal(data.Take(108), bytes.Take(108));
            // GetBytes writes its own nonzero HCRC, little-endian, into the last two bytes instead
            // of the input's zeros.
            Assert.Equal(config.HCRC, bytes[108] | (bytes[109] << 8));
            Assert.NotEqual(0, config.HCRC);
        }

        [Fact]
        public void Config_CloneOfFreshConfig_KeepsValues()
        {
            var config = new ATMEL_AT42QT1244_Config();
            config.Set_Threshold(3, 0x55);
            config.Frequency1 = 0x12;

            // The clone must keep values set both through the setter method and through a
            // property, and it must serialize to the same bytes.
            var clone = (ATMEL_AT42QT1244_Config)config.Clone();
            Assert.Equal(0x55, clone.Threshold[3].Value);
            Assert.Equal(0x12, clone.Frequency1);
            Assert.Equal(config.GetBytes(), clone.GetBytes());
        }
    }
}
