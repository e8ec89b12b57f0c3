/*
 * Describes a poi device and derives most of its traits from the model string. Setting Model
 * parses the pixel count, the HD, Lite, Tech and colour flags, a DeviceVersion and the mode count,
 * and marks the device as known when all of that succeeds. A blank PortName makes the device
 * virtual. ModePixelsCount and FirmwareFileName depend on the parsed version.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;


namespace Tornevel.PixelPoi.Models
{
    public class DeviceDescriptor : System.ICloneable
    {
        [XmlIgnore]
        private string _model;
        [XmlAttribute]
        public string PortName 
        { 
            get; 
            set; 
        }

        [XmlAttribute]
        public string Model
        {
            get
            {
                return _model;
            }

            set
            {
                _model = value;

                // A model starting with iPixelRemote is handled first, even though it also
                // contains iPixel, and leaves the pixel count, flags and version untouched.
                if (Regex.Match(_model, @"^iPixelRemote.*$").Success)
                {
                    IsRemote = true;
                    IsKnownDevice = true;
                }
                else
                {
                    IsRemote = false;

                    try
                    {
                        Version = null;
                        // Takes the number after the first word, so iPixel 160 HD v2 gives 160. A
                        // model with no such number throws here and keeps the earlier PixelsCount.
                        PixelsCount = System.Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(_model, @"^\w+\s+(\d+).*$").Groups[1].Value);

                        IsHD = System.Text.RegularExpressions.Regex.Match(_model, @"^.*HD.*$").Success;
                        IsLite = System.Text.RegularExpressions.Regex.Match(_model, @"^.*Lite.*$").Success;
                        IsTech = System.Text.RegularExpressions.Regex.Match(_model, @"^.*Tech.*$").Success;

                        // These need the letter i, u or v standing alone between spaces, so the v
                        // of v2 never sets IsVcolor.
                        IsIcolor = System.Text.RegularExpressions.Regex.Match(_model, @"^.*\si\s.*$").Success;
                        IsUcolor = System.Text.RegularExpressions.Regex.Match(_model, @"^.*\su\s.*$").Success;
                        IsVcolor = System.Text.RegularExpressions.Regex.Match(_model, @"^.*\sv\s.*$").Success;

                        if (System.Text.RegularExpressions.Regex.Match(_model, @"^.*Long.*$").Success)
                            IsLite = true;

                        // Only models containing iPixel get a version. For others, such as the
                        // VirtualPoi names, Version stays null, the hardware check below throws,
                        // and the catch marks the device unknown after the pixel count and flags
                        // are already set.
                        if (Regex.Match(_model, "iPixel").Success)
                            Version = new DeviceVersion(_model);

                        // determinating modes count

                        if (Version.HardwareVersion == 1)
                        {
                            // Hardware 1 depends on firmware: iPixel 80 v1 parses firmware 0 and
                            // gets 30 modes, firmware 10 gets 80, and later firmware gets 90.
                            // Hardware numbers other than 1 to 3 leave ModesCount as it was.
                            if (Version.FirmwareVersion < 10)
                                ModesCount = 30;
                            else if (Version.FirmwareVersion == 10)
                                ModesCount = 80;
                            else
                                ModesCount = 90;
                        }
                        else if (Version.HardwareVersion == 2)
                            ModesCount = 90;
                        else if (Version.HardwareVersion == 3)
                        {
                            // For example, iPixel 80 HD 3.1.12 is HD and gets 80 modes, while
                            // iPixel 80 3.1.12 gets 60.
                            if (IsLite || IsTech || (!IsHD && PixelsCount == 80))
                                ModesCount = 60;
                            else
                                ModesCount = 80;
                        }

                        IsKnownDevice = true;
                    }
                    catch
                    {
                        IsKnownDevice = false;
                    }
                }
            }
        }

        [XmlAttribute]
        public int PixelsCount 
        { 
            get; 
            set; 
        }

        [XmlAttribute]
        public double StickLength 
        { 
            get; 
            set; 
        }

        [XmlAttribute]
        public double CordLength 
        { 
            get; 
            set; 
        }

        [XmlAttribute]
        public int ModesCount
        {
            get;
            set;
        }

        [XmlAttribute]
        public int SerialNumber
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsVirtual 
        {
            get { return string.IsNullOrWhiteSpace(PortName); }
        }

        [XmlIgnore]
        public bool IsRemote
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsHD 
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsLite
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsTech
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsIcolor
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsUcolor
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsVcolor
        {
            get;
            set;
        }

        [XmlIgnore]
        public bool IsKnownDevice
        {
            get;
            set;
        }

        [XmlIgnore]
        public int ModePixelsCount
        {
            get
            {
                // Hardware 1 and 2 round up to 80 or 160, so 48 pixels gives 80 and 104 gives 160;
                // later hardware returns the pixel count itself.
                if (Version.HardwareVersion <= 2)
                {
                    if (PixelsCount <= 80)
                        return 80;
                    else 
                        return 160;
                }
                else
                    return PixelsCount;
            }
        }

        [XmlIgnore]
        public int SequencesCount 
        {
            get 
            { 
                return 1; 
            } 
        }

        [XmlIgnore]
        public DeviceVersion Version 
        { 
            get; 
            private set; 
        }

        [XmlIgnore]
        public string FirmwareFileName
        {
            get
            {
                // For example, iPixel 80 HD v2 maps to firmware80HDv2.cr inside App.FirmwarePath,
                // and all remote devices share one file.
                if (IsRemote)
                    return Path.Combine(App.FirmwarePath, "firmwareRemote.cr");
                else
                    return Path.Combine(App.FirmwarePath, string.Format("firmware{0}{1}v{2}.cr", PixelsCount, IsHD ? "HD" : "", Version.HardwareVersion));
            }
        }

        /// <summary>
        /// The Model assignment here runs before the defaults below, so the defaults overwrite
        /// whatever parsing set. The string constructor assigns Model again afterwards, so its
        /// parsed values win.
        /// </summary>
        public DeviceDescriptor()
        {
            Model = "Unknown device";
            PixelsCount = 80;
            StickLength = 400;
            CordLength = 240;
            ModesCount = 30;
            SerialNumber = 0;
            IsKnownDevice = false;
            IsHD = false;
            IsLite = false;
            IsTech = false;
            IsIcolor = false;
            IsUcolor = false;
            IsVcolor = false;
        }

        public DeviceDescriptor(string model) : this()
        {
            Model = model;
        }

        public override string ToString()
        {
            if (!IsVirtual)
            {
                // A connected but unknown device shows as iPixel with its port, as in iPixel
                // (COM3).
                var name = IsKnownDevice ? Model : "iPixel";

                return string.Format("{0} ({1})", name, PortName);
            }

            return string.Format("{0}", Model);
        }

        #region ICloneable Members

        public object Clone()
        {
            // The copy is shallow, so the clone shares the same DeviceVersion instance, whose
            // fields are read-only.
            return MemberwiseClone();
        }

        #endregion
    }
}
