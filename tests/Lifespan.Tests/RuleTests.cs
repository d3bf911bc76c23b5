/*
 * Tests the rules under the jobs directly, without the window: Json reading and writing, Collector
 * building facts from a machine description, and MachineInfo naming makers and models and spotting
 * virtual machines. The Collector test sets LIFESPAN_MACHINE for the whole process, first to the
 * desktop description and then to a path with no file, so later code in the same process reads the
 * last one set.
 */
using System;
using System.IO;
using System.Linq;
using LanmeLio.Kit;
using Xunit;

namespace LanmeLio.Lifespan.Tests
{
    // The rules the jobs rest on that the program's self-test leaves out.
    public class RuleTests
    {
        [Fact]
        public void JsonRefusesBrokenTextAndKeepsWhatItWrites()
        {
            // Store reads only a FormatException as "unreadable, start empty".
            Assert.Throws<FormatException>(() => Json.Parse("not json"));
            Assert.Throws<FormatException>(() => Json.Parse("{ \"checks\": [ 1, }"));

            // JsonObject keeps the order in which keys were added, so "b" is written before "a",
            // and the indented form puts each key on its own line, two spaces in.
            var o = new JsonObject { { "b", "say \"hi\"\n" }, { "a", 1.5 }, { "n", (int?)null }, { "list", new object[] { true } } };
            string text = Json.Serialize(o, true);
            Assert.True(text.IndexOf("\"b\"", StringComparison.Ordinal) < text.IndexOf("\"a\"", StringComparison.Ordinal), text);
            Assert.Contains("\n  \"a\": 1.5", text);
            object back = Json.Parse(text);
            Assert.Equal("say \"hi\"\n", Json.Str(back, "b"));
            Assert.Equal(1.5, Json.Num(back, "a"));
            // A stored null reads back as a null number, the same as a missing key.
            Assert.Null(Json.Num(back, "n"));
            Assert.True((bool)Json.Arr(back, "list").Single());
            // Missing keys and other types read as absent, not as errors.
            Assert.Null(Json.Str(back, "a"));
            Assert.False(Json.Bool(back, "missing"));
            Assert.Empty(Json.Arr(null, "checks"));
        }

        [Fact]
        public void CollectorReadsTheStandInsRowsAndLeavesWhatFailsUnknown()
        {
            Environment.SetEnvironmentVariable("LIFESPAN_MACHINE", Started.Machine("desktop"));
            // The flag controls crash reading: false leaves both Tried and Read false, while true
            // marks Tried even when nothing could be read.
            PcFacts f = Collector.Collect(false);
            Assert.False(f.IsLaptop);
            Assert.Empty(f.Batteries);
            Assert.True(f.SystemDrive.IsHdd);
            Assert.Equal(8, f.Memory.TotalGb);
            Assert.Equal(2, f.Memory.Slots);
            Assert.Equal("dimm", f.Memory.Form);
            Assert.Equal(2, f.TpmVersion);
            Assert.True(f.Crashes.Tried == false && f.Crashes.Read == false);

            // Without a description every WMI source fails: the facts stay unknown and the check still returns.
            Environment.SetEnvironmentVariable("LIFESPAN_MACHINE", Path.Combine(Started.TempDir(), "none.json"));
            f = Collector.Collect(true);
            Assert.Null(f.Machine.Manufacturer);
            Assert.Empty(f.Drives);
            Assert.False(f.TpmKnown);
            Assert.True(f.Crashes.Tried);
            // With every fact unknown, Assess still returns, with the verdict NotEnoughData.
            Assert.Equal(Verdict.NotEnoughData, LifeModel.Assess(f, new UserInput()).Verdict);
        }

        [Fact]
        public void MachineNamesAndVirtualMachines()
        {
            // DisplayName prefers the readable ProductVersion over the code-like Model and turns
            // the upper-case maker into "Lenovo"; without ProductVersion, FriendlyModel falls back
            // to Family.
            var lenovo = new MachineInfo { Manufacturer = "LENOVO", Model = "20W000Q4US", ProductVersion = "ThinkPad T14 Gen 2" };
            Assert.Equal("Lenovo ThinkPad T14 Gen 2", lenovo.DisplayName);
            lenovo.ProductVersion = null;
            lenovo.Family = "ThinkPad T14 Gen 2";
            Assert.Equal("ThinkPad T14 Gen 2", lenovo.FriendlyModel);

            // A model that already starts with the maker isn't given the maker twice.
            var hp = new MachineInfo { Manufacturer = "HP", Model = "HP EliteBook 840 G8" };
            Assert.Equal("HP EliteBook 840 G8", hp.DisplayName);
            // Placeholder firmware strings count as no maker and no name at all, so DisplayName is
            // null.
            var blank = new MachineInfo { Manufacturer = "To be filled by O.E.M.", Model = "System Product Name" };
            Assert.Null(blank.Maker);
            Assert.Null(blank.DisplayName);
            Assert.Equal("ASUS", new MachineInfo { Manufacturer = "ASUSTeK COMPUTER INC." }.Maker);

            // Virtual machines are spotted by maker and model together: the same maker with a
            // Surface model is a real machine.
            Assert.True(new MachineInfo { Manufacturer = "VMware, Inc.", Model = "VMware7,1" }.IsVirtualMachine);
            Assert.True(new MachineInfo { Manufacturer = "Microsoft Corporation", Model = "Virtual Machine" }.IsVirtualMachine);
            Assert.False(new MachineInfo { Manufacturer = "Microsoft Corporation", Model = "Surface Laptop 5" }.IsVirtualMachine);
        }
    }
}
