/*
 * Builds the labor table's columns from the first table definition in the configuration, connects
 * the game data's events to the status label and the Commit button, and shows the data through a
 * TableViewer whose content provider groups dwarves by profession. Refresh runs data.Update and
 * then viewer.Update. A click on a toggle labor changes Labors only on the in-memory Dwarf
 * objects, marks them dirty and redraws the table, so nothing reaches the game until Commit. The
 * Disconnected and modification-count handlers re-post themselves with BeginInvoke when they are
 * called off the UI thread.
 */
using System;
using System.Windows.Forms;
using DwarfManager.Data;
using DwarfManager.Table;
using DwarfManager.Util;

namespace DwarfManager
{
    /// <summary>
    /// Shows the dwarves grouped by profession with their labors and skills. A click on a labor
    /// cell toggles that labor for the dwarf or the whole group; Commit writes the changed
    /// dwarves back into the game.
    /// </summary>
    public partial class MainForm : Form
    {
        private DwarfFortressData data;
        private TableViewer viewer;

        public MainForm()
        {
            InitializeComponent();

            // Only the first table definition is used, and its colors apply to the whole table.
            TableDefinition table = Configuration.Instance.TableLayout.Tables[0];
            this.laborTable.GridColor = TableLayout.GetColor(table.GridColor);
            this.laborTable.ForeColor = TableLayout.GetColor(table.ForegroundColor);
            this.laborTable.CircleColor = TableLayout.GetColor(table.DwarfSkillIndicatorColor);
            foreach (ColumnDefinition definition in table.Columns)
            {
                // Text starts as null and is filled from the labor or skill below. Tag keeps that
                // description so the click handler can tell labor columns from skill columns.
                TableColumn column = new TableColumn(null, definition.Width);
                // A non-negative LaborId makes this a labor column. Otherwise the column shows the
                // skill named by SkillId.
                if (definition.LaborId >= 0)
                {
                    LaborDescription labor = Array.Find(Configuration.Instance.Labors, l => l.Id == definition.LaborId);
                    column.Tag = labor;
                    column.Text = labor.Name;
                }
                else
                {
                    SkillDescription skill = Configuration.Instance.GetSkillDescription(definition.SkillId);
                    column.Tag = skill;
                    column.Text = skill.Name;
                }
                column.DrawTilted = true;
                // A column's own BackgroundColor wins, and the table's color applies only where
                // the column's is null.
                column.Background = TableLayout.GetBrush(definition.BackgroundColor ?? table.BackgroundColor);
                this.laborTable.Columns.Add(column);
            }

            this.data = new DwarfFortressData();
            // These handlers are attached before RefreshDwarfs, so the first Update's Connected
            // event already reaches the status label.
            this.data.Connected += data_Connected;
            this.data.Disconnected += data_Disconnected;
            this.data.NumberModificationsChanged += data_NumberModificationsChanged;

            // The providers are set before RefreshDwarfs, because its viewer.Update reads elements
            // through them.
            this.viewer = new TableViewer(this.laborTable);
            this.viewer.LabelProvider = new ProfessionDwarfListLabelProvider(table);
            this.viewer.ContentProvider = new ProfessionDwarfListContentProvider(this.data);
            this.laborTable.ItemClick += laborTable_ItemClick;

            // The first load runs inside the constructor, so an error box can appear before the
            // form itself is shown.
            this.RefreshDwarfs();
        }

        private void RefreshDwarfs()
        {
            try
            {
                this.data.Update();
            }
            catch (Exception e)
            {
                // For example a game version without a layout, whose checksum the message names.
                this.statusLabel.Text = e.Message;
                // The error goes to the status label and to a modal box.
                MessageBox.Show(e.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // This runs after a failure too, so the table shows whatever the data object currently
            // holds.
            this.viewer.Update();
        }

        private void data_Connected(DwarfFortressAccess access)
        {
            this.statusLabel.Text = "Connected to " + access.Version;
        }

        private void data_Disconnected()
        {
            // Process.Exited arrives on another thread.
            if (this.InvokeRequired) { this.BeginInvoke(new Action(this.data_Disconnected)); return; }
            this.statusLabel.Text = "Not connected";
            // The table is redrawn from the data after the game goes away.
            this.viewer.Update();
        }

        private void data_NumberModificationsChanged(int count)
        {
            // The call is re-posted with the same count, so the button is only touched on the UI
            // thread.
            if (this.InvokeRequired) { this.BeginInvoke(new Action<int>(this.data_NumberModificationsChanged), count); return; }
            this.buttonCommit.Text = "Commit (" + count + ")";
            // Commit is enabled only while changes are pending; a count of 0 disables it.
            this.buttonCommit.Enabled = count > 0;
        }

        /// <summary>
        /// On a dwarf's row the labor goes Enabled to Disabled and back. On a group's row every
        /// dwarf gets Enabled, or Disabled where the group already is Enabled.
        /// </summary>
        private void laborTable_ItemClick(object item, TableColumn column, MouseEventArgs e)
        {
            LaborDescription labor = column.Tag as LaborDescription;
            // Skill columns carry a SkillDescription, so the cast yields null and the click is
            // ignored, as it is for labors that are not of the Toggle type.
            if (labor == null || labor.Type != LaborType.Toggle) { return; }

            Dwarf dwarf = item as Dwarf;
            // A row's content is either a Dwarf (a child row) or a ProfessionDwarfList (a group
            // row).
            ProfessionDwarfList list = item as ProfessionDwarfList;
            if (dwarf != null)
            {
                // Any state other than Enabled becomes Enabled, and Enabled becomes Disabled.
                dwarf.Labors[labor.Id] = dwarf.Labors[labor.Id] == LaborState.Enabled ? LaborState.Disabled : LaborState.Enabled;
                this.data.MarkDirty(dwarf);
            }
            else if (list != null)
            {
                // The group's merged state decides one target for all members. For example, with
                // one of two miners enabled the group is Mixed, so both become Enabled.
                LaborState state = list.Labors[labor.Id] == LaborState.Enabled ? LaborState.Disabled : LaborState.Enabled;
                foreach (Dwarf member in list.Dwarfs)
                {
                    // Only members whose state actually changes are marked dirty, so the Commit
                    // count counts real changes.
                    if (member.Labors[labor.Id] != state)
                    {
                        member.Labors[labor.Id] = state;
                        this.data.MarkDirty(member);
                    }
                }
            }
            // Redrawing rebuilds the rows, so the group's merged state and the cell colors follow
            // the change.
            this.viewer.Update();
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            this.RefreshDwarfs();
        }

        private void buttonCommit_Click(object sender, EventArgs e)
        {
            // The button's count is reset through the NumberModificationsChanged event, not here.
            this.data.Commit();
        }

        private void buttonMemoryLocator_Click(object sender, EventArgs e)
        {
            // The locator window is modeless and owned by this form.
            new MemoryLocatorForm().Show(this);
        }
    }
}
