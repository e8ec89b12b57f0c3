/*
 * Holds a device description and the ordered mode list of a project, and defines the catalogues of
 * virtual and supported devices. Upgrade converts older mode layouts to the V3 layout built by
 * BuildEmptyProject, which is ten sequence modes followed by eighty single modes numbered 1 to 90.
 * It then checks that every key frame points at a single mode. FillDeviceProperies copies stick
 * and cord lengths from the virtual device that matches a model's parsed traits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tornevel.PixelPoi.Models
{
    using System.Xml.Serialization;

    public class Project
    {
        [XmlAttribute]
        public ProjectVersion Version
        {
            get;
            set;
        }

        public DeviceDescriptor Device
        {
            get;
            set;
        }

        public List<Mode> Modes
        {
            get;
            private set;
        }

        public Project()
        {
            Device = new DeviceDescriptor();
            Modes = new List<Mode>();
        }

        public static List<DeviceDescriptor> VirtualDevices { get; set; }
        public static List<DeviceDescriptor> SupportedDevices { get; set; }

        static Project()
        {
            // Each name is parsed by DeviceDescriptor, so the pixel count and the HD, Lite and
            // Tech flags come from the text, with Long counting as Lite. No two entries share all
            // four values, and FindNearestModel relies on that.
            VirtualDevices = new List<DeviceDescriptor>() {
                new DeviceDescriptor("VirtualPoi 32 Lite")  { StickLength = 230, CordLength = 410 }, new DeviceDescriptor("VirtualPoi 32 Tech")  { StickLength = 170, CordLength = 470 },
                new DeviceDescriptor("VirtualPoi 48 Lite")  { StickLength = 230, CordLength = 410 }, new DeviceDescriptor("VirtualPoi 80 HD Tech") { StickLength = 170, CordLength = 470 },
                new DeviceDescriptor("VirtualPoi 80 Long")  { StickLength = 400, CordLength = 240 }, new DeviceDescriptor("VirtualPoi 104 HD")     { StickLength = 230, CordLength = 410 },
                new DeviceDescriptor("VirtualPoi 144 HD")   { StickLength = 310, CordLength = 410 }, new DeviceDescriptor("VirtualPoi 200 HD")     { StickLength = 420, CordLength = 220 },
                new DeviceDescriptor("VirtualPoi 256 HD")   { StickLength = 550, CordLength = 220 },

                new DeviceDescriptor("VirtualPoi 32")    { StickLength = 160, CordLength = 480 },      new DeviceDescriptor("VirtualPoi 48")    { StickLength = 340, CordLength = 300 },
                new DeviceDescriptor("VirtualPoi 48 HD") { StickLength = 137, CordLength = 503 },      new DeviceDescriptor("VirtualPoi 80")    { StickLength = 400, CordLength = 240 },
                new DeviceDescriptor("VirtualPoi 80 HD") { StickLength = 230, CordLength = 410 },      new DeviceDescriptor("VirtualPoi 160 HD") { StickLength = 450, CordLength = 190 }
            };

            SupportedDevices = new List<DeviceDescriptor>() {
                new DeviceDescriptor("iPixel 32 v1"),           new DeviceDescriptor("iPixel 48 v1"),     new DeviceDescriptor("iPixel 48 HD v1"),
                new DeviceDescriptor("iPixel 48 HD v2"),        new DeviceDescriptor("iPixel 80 v1"),     new DeviceDescriptor("iPixel 80 v2"),
                new DeviceDescriptor("iPixel 80 HD v2"),        new DeviceDescriptor("iPixel 160 HD v1"), new DeviceDescriptor("iPixel 160 HD v2"),
                new DeviceDescriptor("iPixelRemote")
            };
        }
        
        /// <summary>
        /// Matches on HD, Lite, Tech and pixel count only, ignoring the colour flags. For example,
        /// iPixel 80 HD v2 finds VirtualPoi 80 HD, and iPixelRemote, left at 80 pixels with no
        /// flags, finds VirtualPoi 80. SingleOrDefault returns null when nothing matches.
        /// </summary>
        public static DeviceDescriptor FindNearestModel(string model)
        {
            var targetDevice = new DeviceDescriptor(model);

            return VirtualDevices
                .Where(u =>
                    targetDevice.IsHD == u.IsHD &&
                    targetDevice.IsLite == u.IsLite &&
                    targetDevice.IsTech == u.IsTech &&
                    targetDevice.PixelsCount == u.PixelsCount)
                .SingleOrDefault();
        }

        public static void FillDeviceProperies(DeviceDescriptor device)
        {
            var nearestDevice = FindNearestModel(device.Model);

            // A model with no virtual match keeps its lengths.
            if (nearestDevice == null)
                return;
            device.CordLength = nearestDevice.CordLength;
            device.StickLength = nearestDevice.StickLength;
        }

        public void Upgrade()
        {
            // The empty project is built only for its mode count of 90.
            var emptyProject = BuildEmptyProject();
        
            if(Version > ProjectVersion.V3)
                throw new Exception("Unsupported project version");
            if(Version == ProjectVersion.V1)
            {
                if(Modes.Count != 31)
                    throw new Exception("Bad V1 format");


                // Inserting nine sequences after the first mode gives 40 modes and moves the old
                // modes 2 to 31 down by nine places. Appending 90 − 10 − 30 = 50 singles then
                // fills the list to 90.
                for (int i = 0; i < (11 - 2); i++)
                {
                    Modes.Insert(1, new SequenceMode());
                }

                for (int i = 0; i < emptyProject.Modes.Count - 10 - 30; i++)
                {
                    Modes.Insert(Modes.Count, new SingleMode());
                }

                for (int i = 0; i < Modes.Count; i++)
                    Modes[i].ModeId = i + 1;

                var sequence = Modes[0] as SequenceMode;
                var keyFrames = sequence.KeyFrames;

                // Ids were renumbered by position, so a key frame that pointed at old mode 2 must
                // now point at 11, where that mode moved.
                for (int i = 0; i < keyFrames.Count; i++)
                {
                    keyFrames[i].ModeId += 9;
                }
            }

            if (Version == ProjectVersion.V2)
            {
                // upgrading from v2 format

                if (Modes.Count != 80)
                    throw new Exception("Bad V2 format");

                // Appending 90 − 10 − 70 = 10 singles reaches 90. Existing modes keep their
                // positions, so key frames need no shift.
                for (int i = 0; i < emptyProject.Modes.Count - 10 - 70; i++)
                {
                    Modes.Insert(Modes.Count, new SingleMode());
                }

                for (int i = 0; i < Modes.Count; i++)
                    Modes[i].ModeId = i + 1;
            }
            else if (Version == ProjectVersion.V3)
            {
                // A V3 project is only checked for the full count of 90 here.
                if (Modes.Count != emptyProject.Modes.Count)
                    throw new Exception("Bad project format");
            }

            // Every key frame must name a single mode, or the sequence cannot be shown.
            if (Modes.OfType<SequenceMode>().SelectMany(s => s.KeyFrames).Any(k => !Modes.OfType<SingleMode>().Any(m => m.ModeId == k.ModeId)))
                throw new Exception("Bad key frame");

            // Running Upgrade a second time only checks the count and key frames again.
            Version = ProjectVersion.V3;
        }

        /// <summary>
        /// Positions 0 to 9 hold sequences and positions 10 to 89 hold singles, with ModeId equal
        /// to position plus one; Upgrade's offsets assume this layout.
        /// </summary>
        public static Project BuildEmptyProject()
        {
            var project = new Project();
            project.Version = ProjectVersion.V3;

            for (int i = 0; i < 80 + 10; i++)
            {
                if (i < 10)
                    project.Modes.Add(new SequenceMode());
                else
                    project.Modes.Add(new SingleMode());
            }

            for (int i = 0; i < project.Modes.Count; i++)
                project.Modes[i].ModeId = i + 1;
                          
            return project;
        }
    }
}
