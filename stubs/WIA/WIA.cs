// Stand-in for the Windows Image Acquisition scripting library (a COM component; there is no COM
// here). It holds only what DialogService.ShowScanDialog calls. This machine has no scanner, so
// ShowAcquireImage always fails with the error WIA gives when no scanner is found.
namespace WIA
{
    using System.Runtime.InteropServices;

    public enum WiaDeviceType
    {
        UnspecifiedDeviceType = 0,
        ScannerDeviceType = 1,
        CameraDeviceType = 2,
        VideoDeviceType = 3
    }

    public enum WiaImageIntent
    {
        UnspecifiedIntent = 0,
        ColorIntent = 1,
        GrayscaleIntent = 2,
        TextIntent = 4
    }

    public enum WiaImageBias
    {
        MinimizeSize = 65536,
        MaximizeQuality = 131072
    }

    public class Vector
    {
        public object BinaryData { get; set; }
    }

    public class ImageFile
    {
        public Vector FileData { get; set; }
    }

    public class CommonDialog
    {
        /// <summary>0x80210015: no WIA device of the selected type is available.</summary>
        private const int NoDeviceAvailable = unchecked((int)0x80210015);

        public ImageFile ShowAcquireImage(WiaDeviceType DeviceType, WiaImageIntent Intent, WiaImageBias Bias, string FormatID, bool AlwaysSelectDevice, bool UseCommonUI, bool CancelError)
        {
            throw new COMException("No scanner is connected to this machine.", NoDeviceAvailable);
        }
    }
}
