using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.Drawing;
using System.Timers;

namespace MAPJESTER
{
    partial class Locations : NewForm
    {
        public ListBox ExitListBox {
            get { 
                return exitsListBox; 
            }
            set { 
                exitsListBox = value; 
            }
        }

        private void InitializeExitPack()
        {
            Updating = true;

            exitPackNum.Value = location.ExitPackIndex;

            int exitPackPos = location.ExitPackIndex + 0xB0000;

            // An exit pack is read once, so its edits stay while other locations are shown.
            if (!exitPacks.ContainsKey(exitPackPos))
                exitPacks[exitPackPos] = new ExitPack(exitPackPos, tilemap, soliditySet);
            ExitPack = exitPacks[exitPackPos];

            exitsEnterEvent.Value = ExitPack.Entrance;
            exitsUpperBits.Value = ExitPack.UpperBits;

            exitsListBox.Items.Clear();
            for (int i = 0; i < ExitPack.Count; i++)
            {
                exitsListBox.Items.Add("EXIT #" + i);
            }
            if (ExitPack.Count > 0)
            {
                exitsListBox.SelectedIndex = 0;
                RefreshExits();
            }
            else
            {
                groupBoxExitProp.Enabled = false;
            }

            Updating = false;
        }

        void RefreshExits()
        {
            Updating = true;

            groupBoxExitProp.Enabled = true;

            ExitPack.CurrentExit = exitsListBox.SelectedIndex;
            ExitPack.SelectedExit = exitsListBox.SelectedIndex;

            RefreshDestination();

            exitExitField.Checked = ExitPack.ExitField;
            exitFunction.Value = ExitPack.Function;
            exitD15.Checked = ExitPack.D15;
            Updating = false;
        }

        void RefreshDestination()
        {
            exitsDestIndex.Value = ExitPack.Number;

            if (ExitPack.ExitField)
            {
                groupBoxDest.Enabled = true;
                labelDest.Text = "Dest. Index";
                exitsDestination.SelectedIndex = ExitPack.Destination;
                exitsDestX.Value = ExitPack.DstX;
                exitsDestY.Value = ExitPack.DstY;
                exitsDestF.SelectedIndex = ExitPack.DstF;
            }
            else
            {
                groupBoxDest.Enabled = false;
                labelDest.Text = "Event #";
            }
        }

        private void exitsListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            Updating = true;
            RefreshExits();
            picture.Invalidate();
            Updating = false;
        }

        private void exitsEnterEvent_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            ExitPack.Entrance = (int)exitsEnterEvent.Value;
        }

        private void exitsUpperBits_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            ExitPack.UpperBits = (int)exitsUpperBits.Value;
        }

        private void exitsDestIndex_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            Updating = true;
            ExitPack.Number = (int)exitsDestIndex.Value;
            RefreshDestination();
            picture.Invalidate();
            Updating = false;
        }

        private void exitsDestination_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            ExitPack.Destination = exitsDestination.SelectedIndex;
            picture.Invalidate();
        }

        private void exitsDestX_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            ExitPack.DstX = (byte)exitsDestX.Value;
        }

        private void exitsDestY_ValueChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            ExitPack.DstY = (byte)exitsDestY.Value;
        }

        private void exitsDestF_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Updating)
                return;

            ExitPack.DstF = (byte)exitsDestF.SelectedIndex;
        }

        private delegate void Function();

        private void exitFunction_ValueChanged(object sender, System.EventArgs e)
        {
            if (Updating)
                return;

            ExitPack.Function = (int)exitFunction.Value;
        }

        private void exitExitField_CheckedChanged(object sender, System.EventArgs e)
        {
            exitExitField.ForeColor = exitExitField.Checked ? System.Drawing.Color.Black : System.Drawing.Color.Gray;
            if (Updating)
                return;

            Updating = true;
            ExitPack.ExitField = exitExitField.Checked;
            RefreshDestination();
            picture.Invalidate();
            Updating = false;
        }

        private void exitD15_CheckedChanged(object sender, System.EventArgs e)
        {
            exitD15.ForeColor = exitD15.Checked ? System.Drawing.Color.Black : System.Drawing.Color.Gray;

            if (Updating)
                return;

            ExitPack.D15 = exitD15.Checked;
        }
    }
}
