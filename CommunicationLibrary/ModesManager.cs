using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CommunicationLibrary
{
    public class ModesManager
    {
        private UARTChannelDriver _driver;

        /// <summary>
        /// Gets progress of writing freame. Value dependes on total frames count and ticks per frame
        /// </summary>
        public Progress<double> Progress { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModesManager"/> class.
        /// </summary>
        /// <param name="driver">The driver.</param>
        public ModesManager(UARTChannelDriver driver)
        {
            _driver = driver;
            // Progress<T> captures the synchronization context of the constructing thread, so
            // reports from the worker task are raised there.
            this.Progress = new Progress<double>(OnProgressChanged);
        }

        /// <summary>
        /// Called when [progress changed].
        /// </summary>
        /// <param name="progress">The progress.</param>
        private void OnProgressChanged(double progress)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, new ProgressChangedEventArgs(progress));
            }
        }
        
        /// <summary>
        /// Writes the mode to memory.
        /// </summary>
        /// <param name="modeId">Numebr of slot in memory.</param>
        /// <param name="mode">Detailed information about mode</param>
        public void WriteMode(int modeId, Mode mode)
        {
            // Blocks until the write finishes; any exception arrives wrapped in an
            // AggregateException. The async method does not resume on the caller's context, so a
            // UI thread can block here.
            WriteModeAsync(modeId, mode).Wait();
        }

        /// <summary>
        /// Writes sequencemode.
        /// </summary>
        /// <param name="modeId">The mode identifier.</param>
        /// <param name="sequence">The sequence.</param>
        public void WriteSequenceMode(int modeId, List<SequenceItem> sequence)
        {
            WriteSequenceModeAsync(modeId, sequence).Wait();
        }

        /// <summary>
        /// Writes the sequence mode asynchronous.
        /// </summary>
        /// <param name="modeId">The mode identifier.</param>
        /// <param name="sequence">The sequence.</param>
        public async Task WriteSequenceModeAsync(int modeId, List<SequenceItem> sequence)
        {
            await Task.Run(() =>
            {
                ((IProgress<double>)Progress).Report(0);

                // Items count must be <255 to send count in first byte.
                int sequenceCount = sequence.Count;
                if (sequenceCount > 254)
                    sequenceCount = 254;

                // get byte array to write to mode memory.
                // First byte is "1" (working with sequence, "2" - is working with frames)
                // Second byte is counter of items (<254)
                // Then every detected item need 4 bytes to denote.
                // First byte is id of frame (0-255)
                // Second bytes (3) is milliseconds count to show.
                // (limits of milliseconds count is 16777216!)
                byte[] data = new byte[1024];
                data[0] = 1;
                // Items past the 254th are dropped. The largest layout, 2 + 254 * 4 = 1018 bytes,
                // fits in the 1024-byte buffer.
                data[1] = (byte)sequenceCount;
                for (int i = 0; i < sequenceCount; i++)
                {
                    data[2 + i * 4] = (byte)(sequence[i].ModeID);
                    // Milliseconds are stored high byte first in 3 bytes. For example, 70000
                    // becomes 0x01, 0x11, 0x70.
                    data[2 + i * 4 + 1] = (byte)((sequence[i].MillisecondsCount >> 16));
                    data[2 + i * 4 + 2] = (byte)(sequence[i].MillisecondsCount >> 8);
                    data[2 + i * 4 + 3] = (byte)(sequence[i].MillisecondsCount);
                }

                // The sector is erased before both 512-byte pages are written.
                _driver.EraseSector(modeId, 1);
                ((IProgress<double>)Progress).Report(0.33);
                _driver.WritePage(modeId, 0, data, 0, UARTChannelDriver.WritePageSize);
                ((IProgress<double>)Progress).Report(0.66);
                _driver.WritePage(modeId, 1, data, UARTChannelDriver.WritePageSize, UARTChannelDriver.WritePageSize);
                ((IProgress<double>)Progress).Report(1);
            }).ConfigureAwait(false);
        }

        public async Task WriteModeAsync(int modeId, Mode mode)
        {
            
            await Task.Factory.StartNew(() =>
            {
                ((IProgress<double>)Progress).Report(0);
                if (mode.EraseSectorSize == 0)
                    throw new ArgumentException("EraseSectorSize is not set", "mode");
                // The header page is erased with the data, and a partial sector is still erased.
                // Size 1300 plus the 512-byte header with EraseSectorSize 4096 gives 1.
                int sectorsCount = (int)Math.Ceiling((double)(mode.Size + UARTChannelDriver.WritePageSize) / mode.EraseSectorSize);

                byte[] descriptor = new byte[UARTChannelDriver.WritePageSize]; //1 page
                //write mode header. 
                descriptor[0] = (byte)(mode.FramesCount >> 8);
                descriptor[1] = (byte)(mode.FramesCount & 0xFF);
                descriptor[2] = (byte)(mode.TicksPerFrame >> 8);
                descriptor[3] = (byte)(mode.TicksPerFrame & 0xFF);
                descriptor[4] = (byte)(mode.FrameRepeatsCount >> 8);
                descriptor[5] = (byte)(mode.FrameRepeatsCount & 0xFF);

                _driver.EraseSector(modeId, sectorsCount);

                // Page 0 holds only the header, so data pages start at page 1.
                _driver.WritePage(modeId, 0, descriptor, 0, descriptor.Length);

                //write data
                int from = 0;
                int to = 0;

                int dataToWrite;
                int totalPages = (int)Math.Ceiling(mode.Size / (double)UARTChannelDriver.WritePageSize);
                int i = 0;
                // The loop ends when the end offset reaches mode.Size exactly; a Size of 0 writes
                // no data pages. With Size 1300, pages 1, 2 and 3 get 512, 512 and 276 bytes.
                while (to != mode.Size)
                {
                    ((IProgress<double>)Progress).Report((double)i / totalPages);
                    from = i * UARTChannelDriver.WritePageSize;
                    to = (i + 1) * UARTChannelDriver.WritePageSize;
                    if (to > mode.Size)
                        to = mode.Size;
                    dataToWrite = to - from;

                    _driver.WritePage(modeId, 1+i, mode.Data, from, dataToWrite);
                    i++;
                }

                ((IProgress<double>)Progress).Report(1);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Occurs when [progress changed].
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

    }

    
}
