// The one short example of ChecksumLibrary and CommunicationLibrary: asks the device who it is,
// writes a sequence to slot 1 and a small picture mode to slot 11, and reflashes an Intel HEX
// file when one is given.
// Usage: dotnet run --project examples/UploadExample -- PORT [FIRMWARE.hex]
using System;
using System.Collections.Generic;
using ChecksumLibrary;
using CommunicationLibrary;

if (args.Length < 1)
{
    Console.WriteLine("Usage: UploadExample PORT [FIRMWARE.hex]");
    return 1;
}

using var driver = new UARTChannelDriver(args[0]);
if (!driver.Open(true))
{
    Console.WriteLine("Cannot open " + args[0]);
    return 1;
}

Console.WriteLine("WhoIs: " + driver.WhoIs());

var manager = new ModesManager(driver);
manager.ProgressChanged += (sender, e) => Console.WriteLine("  progress {0:P0}", e.Progress);

Console.WriteLine("Sequence to slot 1: picture 11 for 1.5 s, picture 12 for 70 s");
manager.WriteSequenceMode(1, new List<SequenceItem>
{
    new SequenceItem { ModeID = 11, MillisecondsCount = 1500 },
    new SequenceItem { ModeID = 12, MillisecondsCount = 70000 },
});

// Four frames of 80 pixels, three 12-bit channels each: a brightening ramp.
var mode = new Mode(80) { EraseSectorSize = 0x40000 };
mode.Data = new byte[4 * mode.FrameSize];
for (int i = 0; i < mode.Data.Length; i++)
    mode.Data[i] = (byte)(i * 255 / mode.Data.Length);
Console.WriteLine("Picture to slot 11: {0} frames, {1} bytes, CRC16 0x{2:X4}", mode.FramesCount, mode.Size,
    CRC16_CCITT.ComputeChecksum(mode.Data, 0, mode.Size));
manager.WriteMode(11, mode);

if (args.Length > 1)
{
    Console.WriteLine("Reflashing " + args[1]);
    driver.FirmwareReflashAsync(args[1], new Progress<double>(p => Console.WriteLine("  firmware {0:P0}", p))).Wait();
}

driver.Close();
Console.WriteLine("Done.");
return 0;
