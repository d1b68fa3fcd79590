/*
 * Tests the data and utility classes without a running game. They cover layout lookup by checksum
 * with fallback to a Base layout, hex and decimal parsing, byte conversion, profession equality,
 * byte-pattern parsing, label-state merging, nested progress, the locator without a game, and
 * intro-text expansion. Several read Configuration.xml through Configuration.Instance, so their
 * expected checksums, keys and profession Ids depend on that file.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DwarfManager;
using DwarfManager.Data;
using DwarfManager.Util;
using Xunit;

// Parallel WinForms tests crash libgdiplus under Mono.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DwarfManager.Tests
{
    public class DataTests
    {
        [Fact]
        public void LayoutFoundByCheckSumFindsKeysThroughItsBase()
        {
            // An unknown checksum yields null, not an exception.
            Assert.Null(Configuration.Instance.GetMemoryLayout(0x12345678));
            MemoryLayout layout = Configuration.Instance.GetMemoryLayout(0x4A7D3C21);
            layout.Initialize(0x00010000);

            // These keys may come from this layout or from its Base.
            Assert.Equal(0x00810000, layout["CreatureVector"]);
            Assert.Equal(0xD0, layout["Creature.Labors"]);
            // A key found in neither the layout nor its Base throws, and the message names the
            // key.
            Exception error = Assert.Throws<Exception>(() => layout["Creature.Height"]);
            Assert.Contains("Creature.Height", error.Message);
        }

        /// <summary>
        /// Both properties go through MemoryLayout.ParseNumber. "0x" means hex, and 0xFFFFFFFF
        /// wraps to -1 as a 32-bit int. Text that cannot be parsed, hex or decimal, gives 0 instead
        /// of throwing.
        /// </summary>
        [Theory]
        [InlineData("0x1A", 26)]
        [InlineData("0xFFFFFFFF", -1)]
        [InlineData("26", 26)]
        [InlineData("0xZZ", 0)]
        [InlineData("twelve", 0)]
        public void CheckSumAndValueReadHexAndDecimal(string text, int expected)
        {
            Assert.Equal(expected, new MemoryLayout { CheckSum = text }.NumericCheckSum);
            Assert.Equal(expected, new MemoryLayoutValue { Value = text }.NumericValue);
        }

        [Fact]
        public void Int64FromBytesReadsAllEightBytes()
        {
            // Little-endian: the first byte, 0xEF, is the lowest.
            Assert.Equal(0x0123456789ABCDEFL, BytesHelper.Int64FromBytes(new byte[] { 0xEF, 0xCD, 0xAB, 0x89, 0x67, 0x45, 0x23, 0x01 }));
        }

        [Fact]
        public void CustomAndStandardProfessionDifferBothWays()
        {
            // An empty custom name stands for the standard profession.
            Profession miner = new Profession { ProfessionDescription = Configuration.Instance.GetProfessionDescription(0), CustomProfessionName = "" };
            Profession tester = new Profession { ProfessionDescription = miner.ProfessionDescription, CustomProfessionName = "Tester" };

            // Equality is checked in both directions, since a custom profession and a standard one
            // must differ either way round.
            Assert.False(tester.Equals(miner));
            Assert.False(miner.Equals(tester));
            // Equal custom names make professions equal, even with different descriptions (Ids 0
            // and 2).
            Assert.True(tester.Equals(new Profession { ProfessionDescription = Configuration.Instance.GetProfessionDescription(2), CustomProfessionName = "Tester" }));
        }

        [Fact]
        public void MatcherPatternTakesWildcardsAndSkipsComments()
        {
            // A "//" comment runs to the end of its line, and the digits "4 3" still form the one
            // byte 0x43, so the pattern is 41, XX, 43 and its Length is 3.
            Matcher matcher = new Matcher("41 XX // 42 is a comment\n 4 3");
            byte[] bytes = { 0x00, 0x41, 0x99, 0x43 };

            Assert.Equal(3, matcher.Length);
            Assert.Equal("41 XX 43 ", matcher.ToString());
            // From index 1 the bytes 41 99 43 match. From index 0 the first byte, 00, fails. With
            // the end at 3, only two bytes remain after index 1, so that match fails too.
            Assert.True(matcher.Matches(ref bytes, 1, bytes.Length));
            Assert.False(matcher.Matches(ref bytes, 0, bytes.Length));
            Assert.False(matcher.Matches(ref bytes, 1, 3));
        }

        [Fact]
        public void MergeTurnsDifferingStatesMixed()
        {
            // The group starts Unknown, so its first merge copies the dwarf's states.
            Labors group = new Labors(LaborState.Unknown);
            Labors first = new Labors(LaborState.Disabled);
            first[0] = LaborState.Enabled;
            first[1] = LaborState.Enabled;
            Labors second = new Labors(LaborState.Disabled);
            second[0] = LaborState.Enabled;

            group.Merge(first);
            Assert.Equal(LaborState.Enabled, group[1]);
            // Labor 0 is Enabled in both, so it stays Enabled. Labor 1 differs, so it becomes
            // Mixed. Labor 2 is Disabled in both.
            group.Merge(second);
            Assert.Equal(LaborState.Enabled, group[0]);
            Assert.Equal(LaborState.Mixed, group[1]);
            Assert.Equal(LaborState.Disabled, group[2]);
            // Mixed stays Mixed even when merged again with a list it once matched.
            group.Merge(first);
            Assert.Equal(LaborState.Mixed, group[1]);
        }

        [Fact]
        public void NestedProgressStaysWithinTheRun()
        {
            ProgressMonitor monitor = new ProgressMonitor();
            float progress = -1;
            string task = null;
            monitor.ProgressChanged += value => progress = value;
            monitor.TaskChanged += name => task = name;

            // "All" has 2 steps, and each inner task fills one of them. A task with no work adds
            // nothing, so progress stays at or below 0.
            monitor.StartTask("All", 2);
            monitor.StartTask("", 0);
            monitor.Step(1);
            Assert.True(progress <= 0);
            monitor.EndTask();
            monitor.StartTask("", 4);
            // The unnamed inner task reports the name of the nearest named task around it.
            Assert.Equal("All", task);
            monitor.Step(2);
            // (0 + 2/4) / 2 = 0.25.
            Assert.Equal(0.25f, progress);
            monitor.Step(5);
            // Done is 7 of 4, capped at 1, so (0 + 1) / 2 = 0.5.
            Assert.Equal(0.5f, progress);
            monitor.EndTask();
            monitor.Step();
            monitor.StartTask("Second", 1);
            Assert.Equal("Second", task);
            monitor.EndTask();
            monitor.Step();
            monitor.Step();
            // All's Done is 3 of 2, capped at 1.
            Assert.Equal(1f, progress);
            monitor.EndTask();
            // Ending the outermost task sends nothing, so the last value stays.
            Assert.Equal(1f, progress);
        }

        [Fact]
        public void LocatorRunWithoutAGameSaysSo()
        {
            using (MemoryLocatorForm form = new MemoryLocatorForm())
            {
                form.Show();
                form.Controls.OfType<Button>().Single(b => b.Text == "Run").PerformClick();
                // The worker thread is read by reflection. The loop pumps messages for up to 500 ×
                // 10 ms so the worker's posted UI updates can run.
                Thread worker = (Thread)typeof(MemoryLocatorForm).GetField("worker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                for (int i = 0; i < 500 && worker.IsAlive; i++) { Application.DoEvents(); Thread.Sleep(10); }

                Assert.False(worker.IsAlive);
                // With no dwarfort process, the worker ends and the form reports it in a label.
                Assert.Contains(form.Controls.OfType<Label>(), label => label.Text == "The game is not running.");
            }
        }

        [Fact]
        public void IntroTextFillsPlaceholdersAndBreaksLines()
        {
            MemoryLocatorConfiguration config = new MemoryLocatorConfiguration
            {
                IntroText = "Nickname\n   a dwarf {CreatureNick}.\\n Then   run.",
                CreatureNick = "Seeker"
            };

            // The expected text shows the rules: runs of whitespace, real newlines included,
            // collapse to one space; a literal backslash-n becomes a line break and the space
            // after it is dropped; {CreatureNick} is replaced by the CreatureNick value.
            Assert.Equal("Nickname a dwarf Seeker.\nThen run.", config.ExpandedIntroText);
        }
    }
}
