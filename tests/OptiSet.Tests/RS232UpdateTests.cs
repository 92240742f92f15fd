/*
 * Drives the RS232 bootloader update class against simulated serial devices on pseudo-terminals:
 * an STM32-style UART bootloader and, as a wrong target, a touch controller. Each test opens a
 * real SerialPort on the simulated device's port name and hands it to the update class. After each
 * step it checks the simulator's flash, erase count and jump address, and the events the update
 * raised. The normal path is StartBootLoader first, then Erase, Write, Read and LeaveBootLoader.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using IxvoLia;
using IxvoLia.RS232_Bootloader.CMD;
using Reporting;
using Stubs.Serial;
using Xunit;

namespace OptiSet.Tests
{
    /// <summary>
    /// This class joins the exception report collection because Open points the exception log at a
    /// temporary folder.
    /// </summary>
    [Collection("Exception report")]
    public class RS232UpdateTests
    {
        static WELVONIXDecoder32_RS232Update Open(PtyDevice device, out SerialPort port)
        {
            ExceptionReport.InitExceptionReport(Path.Combine(Path.GetTempPath(), "optiset-tests"));
            // The port runs at 115200 baud with even parity, 8 data bits and one stop bit, and it
            // is opened before the update object takes it.
            port = new SerialPort(device.PortName, 115200, Parity.Even, 8, StopBits.One);
            port.Open();
            return new WELVONIXDecoder32_RS232Update(ref port);
        }

        [Fact]
        public void Update_SyncsErasesWritesReadsBackAndLeaves()
        {
            using (var bootloader = new Stm32UartBootloader())
            {
                var update = Open(bootloader, out SerialPort port);
                List<byte> lastResponse = null;
                int written = 0, read = 0;
                // Each handler keeps only the latest value: the raw bytes of the last response,
                // and the progress count of the last block written or read.
                update.OnRS232BootloaderResponseReceived += (s, d) => lastResponse = d.RawData;
                update.OnRS232BootloaderDataBlockWrite += (s, current, total) => written = current;
                update.OnRS232BootloaderDataBlockRead += (s, current, total) => read = current;

                update.StartBootLoader();
                Assert.True(bootloader.Synced);
                // This byte is cleared first so the test can show that the mass erase reset flash
                // to 0xFF.
                bootloader.Flash[10] = 0x00;
                update.Erase();
                Assert.Equal(1, bootloader.MassErases);
                Assert.Equal(0xFF, bootloader.Flash[10]);

                // 602 bytes: two full 256-byte blocks and a last one that is not a multiple of 4.
                var image = Enumerable.Range(0, 602).Select(i => (byte)(i * 7 + 1)).ToList();
                // The 602 bytes at offset 0x2000 go out as 256 + 256 + 90, and the last 90 bytes
                // are 22 four-byte words plus 2 bytes. written ends at 602, so the progress
                // reported counts bytes, not blocks.
                update.Write(Stm32UartBootloader.FlashBase + 0x2000, image);
                Assert.Equal(602, written);
                Assert.Equal(image, bootloader.Flash.Skip(0x2000).Take(602));

                update.Read(Stm32UartBootloader.FlashBase + 0x2000, 602);
                Assert.Equal(602, read);
                // The last response event carries all 602 bytes that were read back.
                Assert.Equal(image, lastResponse);

                update.LeaveBootLoader();
                Assert.Equal(Stm32UartBootloader.FlashBase, bootloader.JumpAddress);
                port.Close();
            }
        }

        [Fact]
        public void Update_NakFromBootloader_IsNotTakenAsDone()
        {
            using (var bootloader = new Stm32UartBootloader { ReadProtected = true, WriteProtected = true })
            {
                var update = Open(bootloader, out SerialPort port);
                var responses = new List<List<byte>>();
                bool blockWritten = false;
                update.OnRS232BootloaderResponseReceived += (s, d) => responses.Add(d.RawData);
                update.OnRS232BootloaderDataBlockWrite += (s, current, total) => blockWritten = true;
                update.StartBootLoader();

                update.Write(Stm32UartBootloader.FlashBase, new List<byte> { 1, 2, 3, 4 });
                // With both protections on, the write is refused before any data block goes out.
                // No block event fires and flash keeps 0xFF.
                Assert.False(blockWritten);
                // 0x1F, the bootloader's NACK byte, is the last response passed on.
                Assert.Equal(new byte[] { 0x1F }, responses.Last());
                Assert.Equal(0xFF, bootloader.Flash[0]);

                update.Read(Stm32UartBootloader.FlashBase, 4);
                // A refused read passes on an empty response, not the NACK.
                Assert.Empty(responses.Last());

                // Erase runs on a task with a 5 second limit, so a refused erase that never
                // returned fails the test instead of hanging it.
                Assert.True(Task.Run(update.Erase).Wait(5000));
                Assert.Equal(0, bootloader.MassErases);
                Assert.Equal(new byte[] { 0x1F }, responses.Last());

                // Readable now, but the write-protected flash still refuses each data block.
                bootloader.ReadProtected = false;
                Assert.True(Task.Run(() => update.Write(Stm32UartBootloader.FlashBase, new List<byte> { 1, 2, 3, 4 })).Wait(10000));
                Assert.Equal(new byte[] { 0x1F }, responses.Last());
                Assert.Equal(0xFF, bootloader.Flash[0]);
                port.Close();
            }
        }

        [Fact]
        public void StartBootLoader_OnAPortThatNeverAnswers_GivesUp()
        {
            // A wrong port: the touch controller there does not answer 0x7F.
            using (var touch = new Kt18600TouchController())
            {
                var update = Open(touch, out SerialPort port);

                Assert.True(Task.Run(update.StartBootLoader).Wait(30000));
                // currentState is private, so reflection reads it to show that the update fell
                // back to Default_State after giving up.
                var state = typeof(WELVONIXDecoder32_RS232Update).GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance);
                Assert.Equal(eRS232_BootloaderStates.Default_State, state.GetValue(update));
                port.Close();
            }
        }
    }
}
