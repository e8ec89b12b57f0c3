/*
 * Checks the project layout of ten sequence modes followed by eighty picture modes, with IDs 1 to
 * 90. Also checks how Upgrade brings V1 and V2 projects to that layout and rejects bad ones, and
 * how a model finds its nearest virtual model for stick and cord lengths.
 */
using System;
using System.Linq;
using Tornevel.PixelPoi.Models;
using Xunit;

namespace PixelPoi.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void EmptyProjectHoldsTenSequencesThenEightyPicturesNumberedFromOne()
        {
            var project = Project.BuildEmptyProject();

            Assert.Equal(ProjectVersion.V3, project.Version);
            Assert.Equal(Enumerable.Range(1, 90), project.Modes.Select(m => m.ModeId));
            Assert.All(project.Modes.Take(10), m => Assert.IsType<SequenceMode>(m));
            Assert.All(project.Modes.Skip(10), m => Assert.IsType<SingleMode>(m));
        }

        [Fact]
        public void UpgradeFromV1AddsNineSequencesAndFiftyPicturesAndShiftsKeyFrames()
        {
            // The V1 project here is one sequence followed by 30 pictures with IDs 2 to 31.
            var project = new Project { Version = ProjectVersion.V1 };
            var sequence = new SequenceMode();
            sequence.KeyFrames.Add(new SequenceModeKeyFrame { ModeId = 2, Duration = 1 });
            sequence.KeyFrames.Add(new SequenceModeKeyFrame { ModeId = 31, Duration = 2 });
            project.Modes.Add(sequence);
            for (int i = 0; i < 30; i++)
                project.Modes.Add(new SingleMode { ModeId = i + 2 });

            project.Upgrade();

            Assert.Equal(ProjectVersion.V3, project.Version);
            Assert.Equal(Enumerable.Range(1, 90), project.Modes.Select(m => m.ModeId));
            // The old sequence object is kept as the first mode, not replaced.
            Assert.Same(sequence, project.Modes[0]);
            Assert.All(project.Modes.Take(10), m => Assert.IsType<SequenceMode>(m));
            Assert.All(project.Modes.Skip(10), m => Assert.IsType<SingleMode>(m));
            // Nine sequences go in after the first one, so picture IDs move up by 9: 2 becomes 11
            // and 31 becomes 40.
            Assert.Equal(new[] { 11, 40 }, sequence.KeyFrames.Select(k => k.ModeId));
        }

        [Fact]
        public void UpgradeFromV2AddsTenPictures()
        {
            var project = new Project { Version = ProjectVersion.V2 };
            // Ten sequences and seventy pictures, none with a ModeId set, so Upgrade must number
            // them all.
            for (int i = 0; i < 80; i++)
                project.Modes.Add(i < 10 ? (Mode)new SequenceMode() : new SingleMode());

            project.Upgrade();

            Assert.Equal(ProjectVersion.V3, project.Version);
            Assert.Equal(Enumerable.Range(1, 90), project.Modes.Select(m => m.ModeId));
            Assert.All(project.Modes.Skip(10), m => Assert.IsType<SingleMode>(m));
        }

        [Fact]
        public void UpgradeRejectsWrongCountsAndUnknownVersions()
        {
            var v1 = Project.BuildEmptyProject();
            // Ninety modes labelled V1 do not fit the V1 layout.
            v1.Version = ProjectVersion.V1;
            var v3 = Project.BuildEmptyProject();
            // A V3 project with 89 modes fails the count check, so Upgrade validates current
            // projects too.
            v3.Modes.RemoveAt(89);
            var future = Project.BuildEmptyProject();
            // A value outside the versions Upgrade handles.
            future.Version = (ProjectVersion)3;
            var dangling = Project.BuildEmptyProject();
            ((SequenceMode)dangling.Modes[0]).KeyFrames.Add(new SequenceModeKeyFrame { ModeId = 2, Duration = 1 });

            Assert.Equal("Bad V1 format", Assert.Throws<Exception>(() => v1.Upgrade()).Message);
            Assert.Equal("Bad project format", Assert.Throws<Exception>(() => v3.Upgrade()).Message);
            Assert.Equal("Unsupported project version", Assert.Throws<Exception>(() => future.Upgrade()).Message);
            // Mode 2 is a sequence, so the key frame names no picture.
            Assert.Equal("Bad key frame", Assert.Throws<Exception>(() => dangling.Upgrade()).Message);
        }

        [Fact]
        public void NearestVirtualModelGivesTheStickAndCordLengths()
        {
            var device = new DeviceDescriptor("iPixel 144 HD v2") { PortName = "COM3" };
            var unmatched = new DeviceDescriptor("iPixel 64 3.1.2") { StickLength = 123 };

            // FillDeviceProperies copies lengths from the nearest virtual model, and leaves a
            // preset length alone when no model matches.
            Project.FillDeviceProperies(device);
            Project.FillDeviceProperies(unmatched);

            Assert.Equal("VirtualPoi 80 HD", Project.FindNearestModel("iPixel 80 HD 3.1.12").Model);
            Assert.Equal("VirtualPoi 80 Long", Project.FindNearestModel("iPixel 80 Long 3.1.2").Model);
            // No virtual model matches a plain 64-pixel model, so the result is null.
            Assert.Null(Project.FindNearestModel("iPixel 64 3.1.2"));
            Assert.Equal(310, device.StickLength);
            Assert.Equal(410, device.CordLength);
            // Only the lengths change; the device's own model name stays.
            Assert.Equal("iPixel 144 HD v2", device.Model);
            Assert.Equal(123, unmatched.StickLength);
        }
    }
}
