/*
 * Lets the user pick a PEM file, a key number from 0 to 4, an access level and a system-control
 * flag, and exposes the choices as properties for the caller to read after the dialog closes.
 * InitValues fills the controls from stored settings and splits the top bit of the access level
 * byte into the system-control flag. Event handlers keep the properties in step with the controls,
 * and the Save click folds the flag back into the top bit.
 */
using System;
using System.Windows.Forms;

namespace Calvoro.CB.SDT.GUI
{
    public partial class LocalAuthSettingsForm : Form
    {
        /// <summary>
        /// Access level values each fit in the low seven bits, leaving bit 7 for the system-control
        /// flag.
        /// </summary>
        private const byte PUBLIC = 0;
        private const byte CARE_READ = 1;
        private const byte SERVICE_DATA_READ = 7;
        private const byte SERVICE_DATA_RW = 15;
        private const byte CALVORO_DATA = 63;

        public uint KeyNumber { get; internal set; }
        public string PEMFileName { get; internal set; }
        public byte AccessLevel { get; internal set; }
        public bool SystemControl { get; internal set; }

        public LocalAuthSettingsForm()
        {
            InitializeComponent();
        }

        private void LoadPemFile() 
        {
            KeyNumber = 0;
            AccessLevel = 0;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            openFileDialog.DefaultExt = ".pem";
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                LoadPemFile();
                pemFileTextBox.Text = openFileDialog.FileName;
                PEMFileName = pemFileTextBox.Text;
            }
        }

        /// <summary>
        /// Shared by all five radio buttons; it reads every button rather than the sender, so
        /// whichever is checked decides AccessLevel.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {

            if (radioButtonPublic.Checked)
            {
                AccessLevel = PUBLIC;
            }
            if (radioButtonCareRead.Checked)
            {
                AccessLevel = CARE_READ;
            }
            if (radioButtonServiceDataRead.Checked)
            {
                AccessLevel = SERVICE_DATA_READ;
            }
            if (radioButtonServiceDataRW.Checked)
            {
                AccessLevel = SERVICE_DATA_RW;
            }
            if (radioButtonCalvoroData.Checked)
            {
                AccessLevel = CALVORO_DATA;
            }
        }

        private void checkBoxSystemControl_CheckedChanged(object sender, EventArgs e)
        {
            SystemControl = checkBoxSystemControl.Checked;
        }

        private void comboBoxKeyNumbers_SelectedIndexChanged(object sender, EventArgs e)
        {
            KeyNumber = (uint)comboBoxKeyNumbers.SelectedIndex;
        }

        internal void InitValues(string fullPEMFileName, uint localAuthorizationKeyNumber, byte localAuthorizationAccessLevel) 
        {

            PEMFileName = fullPEMFileName;
            pemFileTextBox.Text = fullPEMFileName;

            KeyNumber = localAuthorizationKeyNumber;
            // The key number must be 0 to 4, or setting SelectedIndex throws
            // ArgumentOutOfRangeException.
            comboBoxKeyNumbers.SelectedIndex = (int)KeyNumber;

            // Extract system control flag
            if (localAuthorizationAccessLevel >= 128)
            {
                SystemControl = true;
                checkBoxSystemControl.Checked = true;
                // For 143 (0x8F) this clears bit 7 and leaves 15, so Service data R/W is checked
                // below.
                AccessLevel = (byte)(localAuthorizationAccessLevel & 0x7F);
            }
            else
            {
                SystemControl = false;
                AccessLevel = localAuthorizationAccessLevel;
            }

            // Checking a button raises radioButton_CheckedChanged, which sets the same
            // AccessLevel; a value matching no case checks no button here.
            switch (AccessLevel)
            {
                case PUBLIC:
                    radioButtonPublic.Checked = true;
                    break;
                case CARE_READ:
                    radioButtonCareRead.Checked = true;
                    break;
                case SERVICE_DATA_READ:
                    radioButtonServiceDataRead.Checked = true;
                    break;
                case SERVICE_DATA_RW:
                    radioButtonServiceDataRW.Checked = true;
                    break;
                case CALVORO_DATA:
                    radioButtonCalvoroData.Checked = true;
                    break;
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            if (SystemControl)
            {
                // Restores bit 7 so the caller gets the combined byte, for example 15 | 0x80 =
                // 143.
                AccessLevel = (byte)(AccessLevel | 0x80);
            }

            PEMFileName = pemFileTextBox.Text;
        }
    }
}
