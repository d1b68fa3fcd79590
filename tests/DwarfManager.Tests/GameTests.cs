/*
 * Integration tests against a dwarfort process. xUnit creates a new class instance for each test,
 * so each test gets a fresh process from the constructor, and Dispose kills it. They cover reading
 * dwarves, committing labors and reading them back, the layout guesser, closing the locator
 * mid-search, an unknown checksum, and MainForm's group toggle. The process must be the only
 * dwarfort running, because the code attaches to the first one it finds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DwarfManager;
using DwarfManager.Data;
using DwarfManager.Table;
using DwarfManager.Util;
using Xunit;

namespace DwarfManager.Tests
{
    /// <summary>
    /// Each test runs against its own stand-in game (stubs/dwarfort), ended afterwards.
    /// </summary>
    public class GameTests : IDisposable
    {
        private Process game;

        public GameTests()
        {
            // With an empty argument the game reports a checksum that the configuration knows.
            this.game = StartGame("");
        }

        public void Dispose()
        {
            StopGame(this.game);
        }

        private static Process StartGame(string stamp)
        {
            // Fails at once with advice when another dwarfort process is already running.
            Assert.True(Process.GetProcessesByName("dwarfort").Length == 0, "A stand-in game (dwarfort) is already running: end it first, since the tests attach to the first dwarfort they find.");
            // Standard input and output are redirected so the test can wait for the ready output
            // and later ask for a fresh listing.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dwarfort"), stamp)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            Process game = Process.Start(info);
            // It lists its creatures, ending with a blank line, once its memory is laid out.
            while (game.StandardOutput.ReadLine() != "") { }
            return game;
        }

        private static void StopGame(Process game)
        {
            // The test waits for the exit so the next test's process check finds none.
            game.Kill();
            game.WaitForExit();
        }

        [Fact]
        public void UpdateReadsTheLivingDwarves()
        {
            DwarfFortressData data = new DwarfFortressData();
            data.Update();

            // Dwarves keep the order in which the game lists them.
            Assert.Equal(new[] { 1001, 1002, 1003, 1004 }, data.Dwarfs.Select(d => d.Id));
            Dwarf urist = data.Dwarfs[0];
            Assert.Equal("Urist Seeker Kogandatan", urist.Name);
            Assert.Equal("Kogandatan", urist.LastName);
            // ToString shows the custom name, while ProfessionDescription stays the standard one.
            Assert.Equal("Tester", urist.Profession.ToString());
            Assert.Equal("Miner", urist.Profession.ProfessionDescription.Name);
            Assert.Equal(1200, urist.Strength);
            Assert.Equal(new[] { "Adept Masonry", "Competent Mechanics", "Great Mining" }, urist.Skills.Skills.Select(s => s.ToString()));
            // Labor indices 0 to 101, one for each of the dwarf's 102 labor bytes, that are
            // Enabled.
            Assert.Equal(new[] { 0, 2, 3, 9, 12, 13 }, Enumerable.Range(0, 102).Where(i => urist.Labors[i] == LaborState.Enabled));
            // With no nickname, the name has two parts.
            Assert.Equal("Lokum Zuglarablel", data.Dwarfs[3].Name);
            Assert.Equal("Carpenter", data.Dwarfs[3].Profession.ToString());
        }

        [Fact]
        public void CommittedLaborIsReadBack()
        {
            DwarfFortressData data = new DwarfFortressData();
            int modifications = -1;
            data.NumberModificationsChanged += count => modifications = count;
            data.Update();
            Dwarf bomrek = data.Dwarfs[1];
            bomrek.Labors[2] = LaborState.Enabled;
            bomrek.Labors[0] = LaborState.Disabled;
            data.MarkDirty(bomrek);
            // Marking the same dwarf twice counts once.
            data.MarkDirty(bomrek);
            Assert.Equal(1, modifications);

            data.Commit();
            // Commit reports the count as 0 through the event.
            Assert.Equal(0, modifications);
            // A fresh Update rereads the game's memory, so the change is seen as the game now
            // holds it.
            data.Update();

            Assert.Equal(new[] { 1, 2, 6 }, Enumerable.Range(0, 102).Where(i => data.Dwarfs[1].Labors[i] == LaborState.Enabled));
            // An empty input line makes the game print its creatures again. Lines are skipped up
            // to Bomrek's (1002), which must list the committed labors.
            this.game.StandardInput.WriteLine();
            string line;
            while (!(line = this.game.StandardOutput.ReadLine()).StartsWith("1002")) { }
            Assert.EndsWith("labors: 1 2 6", line);
        }

        [Fact]
        public void GuessAllReportsTheLayoutsValues()
        {
            List<KeyValuePair<string, int>> reported = new List<KeyValuePair<string, int>>();
            GuessMemoryLayout guess = new GuessMemoryLayout(new ProgressMonitor());
            // Only the corrected value is kept for each key.
            guess.ValueIdentified += (type, key, value, corrected) => reported.Add(new KeyValuePair<string, int>(key, corrected));
            guess.GuessAll();

            MemoryLayout layout = Configuration.Instance.GetMemoryLayout(0x4A7D3C21);
            layout.Initialize(0);
            string[] keys = { "CreatureVector", "LanguageVector", "TranslationsVector", "DwarvenRaceIndex", "Creature.CustomProfession", "Creature.SkillVector", "Creature.Labors", "Translation.WordTable" };
            foreach (string key in keys)
            {
                // Every report for a key must equal the layout's value; Distinct collapses
                // repeats, so any conflicting report fails the test.
                Assert.Equal(new[] { layout[key] }, reported.Where(r => r.Key == key).Select(r => r.Value).Distinct());
            }
            // The checksum is reported as a value too.
            Assert.Contains(new KeyValuePair<string, int>("CheckSum", 0x4A7D3C21), reported);
        }

        [Fact]
        public void ClosingTheLocatorEndsItsSearch()
        {
            MemoryLocatorForm form = new MemoryLocatorForm();
            form.Show();
            form.Controls.OfType<Button>().Single(b => b.Text == "Run").PerformClick();
            FieldInfo workerField = typeof(MemoryLocatorForm).GetField("worker", BindingFlags.NonPublic | BindingFlags.Instance);
            Thread worker = (Thread)workerField.GetValue(form);
            // Close is pressed while the worker may still be searching.
            form.Controls.OfType<Button>().Single(b => b.Text == "Close").PerformClick();
            // Messages are pumped for up to 500 × 10 ms so the form can finish closing and the
            // worker can stop.
            for (int i = 0; i < 500 && worker.IsAlive; i++) { Application.DoEvents(); Thread.Sleep(10); }

            Assert.True(form.IsDisposed);
            Assert.False(worker.IsAlive);
            // The search ended by itself, not by an exception that would end the program.
            Assert.Null(workerField.GetValue(form));
        }

        [Fact]
        public void UnknownVersionNamesItsCheckSum()
        {
            StopGame(this.game);
            // The game is restarted with a checksum that has no layout in the configuration.
            this.game = StartGame("0x1234ABCD");

            Exception error = Assert.Throws<Exception>(() => new DwarfFortressData().Update());
            // The message gives the checksum in lowercase hex.
            Assert.Contains("0x1234abcd", error.Message);
        }

        [Fact]
        public void MainFormTogglesAGroupsLabor()
        {
            using (MainForm form = new MainForm())
            {
                LaborTable table = form.Controls.OfType<LaborTable>().Single();
                // Groups follow Profession's sort order, with the custom Tester group last.
                Assert.Equal(new[] { "Miner", "Carpenter", "Tester" }, table.Items.Select(i => ((ProfessionDwarfList)i.Tag).Profession.ToString()));
                TableItem miners = table.Items[0];
                Assert.Equal(new[] { 1002, 1003 }, miners.Children.Select(i => ((Dwarf)i.Tag).Id));

                // Wood Hauling (labor 2) of the first row: the name column is 200 wide, then 20 a labor.
                MethodInfo onMouseClick = typeof(Control).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance);
                // OnMouseClick is protected, so it is invoked by reflection. (250 − 200) / 20 =
                // 2.5 falls in the third labor column.
                onMouseClick.Invoke(table, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 250, 90, 0) });

                TableDefinition definition = Configuration.Instance.TableLayout.Tables[0];
                // The column is found by labor Id rather than by an assumed position.
                int column = table.Columns.First(c => ((LaborDescription)c.Tag).Id == 2).Index;
                Assert.All(miners.Children, child => Assert.Equal(LaborState.Enabled, ((Dwarf)child.Tag).Labors[2]));
                Assert.All(miners.Children, child => Assert.Equal(TableLayout.GetColor(definition.DwarfLaborEnabledColor), ((SolidBrush)child.Cells[column].Brush).Color));
                // The group row uses ProfessionLaborEnabledColor, not the color of the dwarf rows.
                Assert.Equal(TableLayout.GetColor(definition.ProfessionLaborEnabledColor), ((SolidBrush)miners.Cells[column].Brush).Color);
                ToolStripItem commit = form.Controls.OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).First(i => i.Text.StartsWith("Commit"));
                // Only dwarves whose labor changed are marked dirty, so a count of 2 means both
                // miners changed.
                Assert.Equal("Commit (2)", commit.Text);
            }
        }
    }
}
