/*
 * Shows a handset faceplate image ("foil") with LED indicator controls laid over it. The user can
 * pick the image from a combo of built-in types and up to two user-added types, or load a new
 * image file. The constructor sorts the types, fills the combo and selects the handset's type,
 * which loads the image and resizes the control; only after that are the LEDs created. Every
 * selection change reloads the image, puts the LEDs back at the positions stored in Handset,
 * raises FoilSizeChanged and stores the type name in Handset. Edit mode attaches drag handlers to
 * the LEDs; save writes their pixel positions into Handset and raises Save, while cancel restores
 * the stored positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using GlobalUI;

namespace Calvoro.CB.SDT.SDK.Controls
{
    public class FoilControl : UserControl
    {
        private const int MaxComboBoxWidth = 120;
        /// <summary>
        /// Sentinel entry that is always the last item in the combo; choosing it opens the file
        /// dialog instead of loading a type.
        /// </summary>
        private const string NewFoilItem = "NEW FOIL";
        private const string ImageFileNotSpecified = "The image file is not specified";
        /// <summary>
        /// Capacity of the user-type queue; when it is full, adding a type drops the oldest one, so
        /// the queue stays ordered oldest first.
        /// </summary>
        private const int MaxUserTypeCount = 2;
        private const string EditText = "edit";
        private const string SaveText = "save";

        /// <summary>
        /// Keyed by each LED's OpenbusLedOnData bit mask, which UpdateIndicators tests against the
        /// input word; two LEDs with the same mask would make Add throw.
        /// </summary>
        private Dictionary<uint, LedControl> ledControls = null;
        /// <summary>
        /// Drag state: movedLed is set on mouse down, and startPoint is the grab point in that
        /// LED's own coordinates.
        /// </summary>
        private LedControl movedLed = null;
        private Point startPoint;
        private string imgPath;
        private List<HandheldControlType> types = new List<HandheldControlType>();
        private Label errorLabel = new Label();
        private Queue<HandheldControlType> userItems = new Queue<HandheldControlType>();

        private System.ComponentModel.IContainer components = null;
        private Label nameLabel;
        private PictureBox pictureBox;
        private ComboBox comboBox;
        private Panel bottomPanel;
        private OpenFileDialog openFileDialog;
        private Label editLabel;
        private Label cancelLabel;

        public string FoilName
        {
            get
            {
                return this.nameLabel.Text;
            }
            set
            {
                this.nameLabel.Text = value;
            }
        }

        public event EventHandler FoilSizeChanged;

        public event EventHandler Save;

        public event EventHandler<CustomEventArgs<HandheldControlType>> NewTypeAdded;

        public Handset Handset { get; private set; }

        public FoilControl(Handset handset, List<HandheldControlType> controlTypes, string imagePath)
        {
            InitializeComponent();

            this.imgPath = imagePath;
            this.Handset = handset;

            this.pictureBox.AutoSize = true;

            this.FoilName = handset.Name;

            this.nameLabel.Font = GlobalUI.FontsManager.Lato8;
            this.nameLabel.UseCompatibleTextRendering = true;

            this.cancelLabel.Hide();
            
            foreach (HandheldControlType type in controlTypes)
            {
                if (type.UserType)
                {
                    this.userItems.Enqueue(type);
                }
                else
                {
                    this.types.Add(type);
                }
            }

            FillComboBox();

            // Setting the selection raises comboBox_SelectedIndexChanged right away, so the image
            // loads before AddLeds has created any LED controls.
            if (handset.TypeName != string.Empty)
            {
                this.comboBox.SelectedItem = handset.TypeName;
            }
            else
            {
                SelectFirstTypeItem();
            }

            // LED positions are clamped against the picture box size as it stands after the image
            // has loaded.
            AddLeds(handset.Leds, handset.LocationType, handset.StartPoint, handset.LedDistance, handset.LedsVisible);
        }

        public void UpdateIndicators(uint input)
        {
            foreach (var led in this.ledControls)
            {
                // Each LED reacts to its own bits: input 0x05 makes the LEDs keyed 0x01 and 0x04
                // Active and sets the one keyed 0x02 to Normal.
                if ((input & led.Key) != 0)
                {
                    led.Value.Status = LedStatus.Active;
                }
                else
                {
                    led.Value.Status = LedStatus.Normal;
                }
            }
        }
        
        public List<HandheldControlType> GetNewFoils()
        {
            return this.userItems.ToList();
        }

        public void AddNewFoil(HandheldControlType handheldControlType)
        {
            // With two user types stored, adding a third keeps the newer of the two and appends
            // the new one.
            if (this.userItems.Count == MaxUserTypeCount)
            {
                this.userItems.Dequeue();
            }

            this.userItems.Enqueue(handheldControlType);
            UpdateComboItems();
        }

        private void AddLeds(List<Led> leds, LocationType locationType, Point startPoint, Size ledDistance, bool ledsVisible)
        {
            this.ledControls = new Dictionary<uint, LedControl>();

            foreach (Led led in leds)
            {                
                LedControl ledContr = new LedControl();
                
                // Largest top-left coordinates that still keep the whole LED inside the picture
                // box.
                int maxX = this.pictureBox.Width - ledContr.Width;
                int maxY = this.pictureBox.Height - ledContr.Height;

                if (locationType == LocationType.LedDistance)
                {
                    // In LedDistance mode the stored location is a grid index; for example X=2
                    // with spacing 30 and start 10 gives 70, which is then clamped to maxX.
                    int x = FixPosition((led.Location.X * ledDistance.Width) + startPoint.X, maxX);
                    int y = FixPosition((led.Location.Y * ledDistance.Height) + startPoint.Y, maxY);
                    ledContr.Location = new Point(x, y);
                }
                else
                {
                    ledContr.Location = new Point(FixPosition(led.Location.X, maxX), FixPosition(led.Location.Y, maxY));
                }
                                                            
                ledContr.BackColor = Color.Transparent;
                ledContr.ActiveOnly = !ledsVisible;

                this.pictureBox.Controls.Add(ledContr);
                this.ledControls.Add(led.OpenbusLedOnData, ledContr);
            }
        }

        private void RestoreLedLocations()
        {
            // The constructor's first selection reaches this method before AddLeds has created the
            // dictionary, so there is nothing to move yet.
            if (this.ledControls == null)
            {
                return;
            }

            foreach (Led led in this.Handset.Leds)
            {
                // The indexer assumes that Handset.Leds still holds the same masks that AddLeds
                // used.
                LedControl ledContr = this.ledControls[led.OpenbusLedOnData];
                int maxX = this.pictureBox.Width - ledContr.Width;
                int maxY = this.pictureBox.Height - ledContr.Height;

                if (this.Handset.LocationType == LocationType.LedDistance)
                {
                    int x = FixPosition((led.Location.X * this.Handset.LedDistance.Width) + this.Handset.StartPoint.X, maxX);
                    int y = FixPosition((led.Location.Y * this.Handset.LedDistance.Height) + this.Handset.StartPoint.Y, maxY);
                    ledContr.Location = new Point(x, y);
                }
                else
                {
                    ledContr.Location = new Point(FixPosition(led.Location.X, maxX), FixPosition(led.Location.Y, maxY));
                }
            }
        }

        /// <summary>
        /// Built-in types go first, so a combo index smaller than types.Count maps straight into
        /// types; user types follow and NEW FOIL comes last.
        /// </summary>
        private void FillComboBox()
        {
            foreach (HandheldControlType type in this.types)
            {
                this.comboBox.Items.Add(type.Name);
            }

            foreach (HandheldControlType type in this.userItems)
            {
                this.comboBox.Items.Add(type.Name);
            }
                        
            this.comboBox.Items.Add(NewFoilItem);
        }

        private void SelectFirstTypeItem()
        {
            if (this.types.Count > 0)
            {
                // Setting the index already raises comboBox_SelectedIndexChanged, which loads the
                // image and notifies listeners; the call below loads it again and then sizes the
                // combo.
                this.comboBox.SelectedIndex = 0;

                if (UpdateImage(this.types[0]))
                {
                    UpdateComboboxSize();
                }
            }
        }

        /// <summary>
        /// Returns false only when new Bitmap throws, which also covers a path that does not exist.
        /// An empty file name or an invalid path shows the error label and still returns true.
        /// </summary>
        private bool UpdateImage(HandheldControlType controlType)
        {
            bool isValid = true;

            // Clears the minimum size so the control can shrink when the new image is smaller than
            // the old one.
            this.MinimumSize = new Size(0, 0);
            
            FileInfo fileInfo = null;
            string fileName = controlType.PictureFile;

            if (fileName == string.Empty)
            {
                AddErrorMessage(ImageFileNotSpecified);
            }
            else
            {
                // A name that is not an existing path is joined to imgPath by plain concatenation,
                // so imgPath has to end with a path separator.
                if (!File.Exists(fileName))
                {
                    fileName = this.imgPath + fileName;
                }

                try
                {
                    fileInfo = new FileInfo(fileName);
                }
                catch (Exception ex)
                {
                    AddErrorMessage(ex.Message);
                }
            }

            if (fileInfo != null)
            {
                try
                {
                    this.pictureBox.Image = new Bitmap(fileName);

                    this.Width = this.pictureBox.Image.Width;
                    // Example: a 300 px image with the 20 px name label and the 44 px bottom panel
                    // gives a height of 364.
                    int height = this.pictureBox.Image.Height + this.nameLabel.Height + this.bottomPanel.Height;
                    this.Height = height;
                    this.MinimumSize = new System.Drawing.Size(0, height);

                    // Moves the LEDs back to the positions stored in Handset, which drops any
                    // unsaved drags, and clamps them to the new image size.
                    RestoreLedLocations();
                }
                catch
                {
                    MessageBox.Show("Wrong image format. Please select jpg, png, bmp or gif file");
                    isValid = false;
                }
            }

            return isValid;
        }

        private void UpdateComboboxSize()
        {
            // Example: at width 100 the combo is 100 wide at x=0; at width 200 it is 120 wide and
            // centered at x=40.
            if (Width < MaxComboBoxWidth)
            {
                comboBox.Width = Width;
                comboBox.Location = new Point(0, comboBox.Location.Y);
            }
            else
            {
                var offsetX = (Width - MaxComboBoxWidth) / 2;
                comboBox.Width = MaxComboBoxWidth;
                comboBox.Location = new Point(offsetX, comboBox.Location.Y);
            }
        }

        /// <summary>
        /// Replaces the image with a blank 10x25 bitmap and makes the control as wide as the error
        /// text.
        /// </summary>
        private void AddErrorMessage(string errorMessage)
        {
            this.errorLabel.Text = errorMessage;
            this.errorLabel.AutoSize = true;
            this.pictureBox.Controls.Add(this.errorLabel);
            
            //set bitmap image with 10 pixel width
            this.pictureBox.Image = new Bitmap(10, 25);

            this.Width = this.errorLabel.Width;
            int height = this.pictureBox.Image.Height + this.nameLabel.Height + this.bottomPanel.Height;
            this.Height = height;            
        }

        private void RemoveErrorMessage()
        {
            // The error label stays over the picture until a regular type is selected.
            if (this.pictureBox.Controls.Contains(this.errorLabel))
            {
                this.pictureBox.Controls.Remove(this.errorLabel);
            }
        }

        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Picking NEW FOIL opens the file dialog; a cancelled dialog reselects the previous
            // type.
            if (this.comboBox.SelectedItem.ToString() == NewFoilItem)
            {
                this.openFileDialog.Filter = "Image files (*.png, *.jpg, *.bmp, *.gif)|*.png; *.jpg; *.bmp; *.gif";

                if (this.openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    AddNewFoil(this.openFileDialog.FileName);
                }
                else
                {
                    this.comboBox.SelectedItem = this.Handset.TypeName;
                }
            }
            else
            {
                RemoveErrorMessage();

                HandheldControlType currentFoil;

                // This relies on the ordering set up in FillComboBox: built-in types are found by
                // index, user types by name.
                if (this.comboBox.SelectedIndex < types.Count)
                {
                    currentFoil = types[this.comboBox.SelectedIndex];
                }
                else
                {
                    currentFoil = this.userItems.SingleOrDefault(s => s.Name == this.comboBox.SelectedItem.ToString());
                }

                if (UpdateImage(currentFoil))
                {
                    UpdateComboboxSize();
                }
            }

            // Raised after every change, including the NEW FOIL path, whose nested reselection
            // raises it as well.
            OnFoilSizeChanged();
            
            this.Handset.TypeName = (string)this.comboBox.SelectedItem;
        }

        private void OnFoilSizeChanged()
        {
            // The handler is copied into a local first, so a subscriber that detaches between the
            // null check and the call cannot cause a null invocation.
            EventHandler handler = this.FoilSizeChanged;

            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void OnFoilSaved()
        {
            EventHandler handler = this.Save;

            if (handler != null)
            {
                handler(this, null);
            }
        }

        private void OnNewFoilAdded(HandheldControlType newFoilName)
        {
            EventHandler<CustomEventArgs<HandheldControlType>> handler = this.NewTypeAdded;

            if (handler != null)
            {
                CustomEventArgs<HandheldControlType> arg = new CustomEventArgs<HandheldControlType>(newFoilName);
                handler(this, arg);
            }
        }

        /// <summary>
        /// The oldest type is dequeued before the duplicate check, so only names still in the queue
        /// count as taken. A clash appends one underscore, for example "foil.png" becomes
        /// "foil.png_".
        /// </summary>
        private void AddNewFoil(string fileName)
        {
            if (userItems.Count == MaxUserTypeCount)
            {
                this.userItems.Dequeue();
            }

            string foilName = Path.GetFileName(fileName);

            //check whether the foil is not already exist in handheld control types
            if (this.userItems.SingleOrDefault(s => s.Name == foilName) != null)
            {
                foilName = foilName + "_";
            }

            HandheldControlType newType = new HandheldControlType();
            newType.PictureFile = fileName;
            newType.Name = foilName;
            newType.UserType = true;

            //add new foils to the config
            OnNewFoilAdded(newType);

            this.userItems.Enqueue(newType);
                                    
            UpdateComboItems();

            this.comboBox.SelectedItem = newType.Name;
        }

        private void UpdateComboItems()
        {
            this.comboBox.Items.Clear();
            FillComboBox();
        }

        private void edit_Click(object sender, EventArgs e)
        {
            // The label's text doubles as the mode flag: "edit" means edit mode is off, and "save"
            // means a click commits the changes.
            if (this.editLabel.Text == EditText)
            {
                ActivateEditMode();
            }
            else
            {
                DeactivateEditMode();
                // Edit mode is left first, then the dragged pixel positions are written into
                // Handset and saved.
                UpdateLedLocation();
            }
        }

        private void cancelLabel_Click(object sender, EventArgs e)
        {
            // The positions come from Handset, which still holds the last saved values, so every
            // drag since then is undone.
            RestoreLedLocations();
            DeactivateEditMode();
        }

        private void ActivateEditMode()
        {
            this.editLabel.ForeColor = System.Drawing.Color.Green;
            this.editLabel.Text = SaveText;
            this.cancelLabel.Show();

            foreach (LedControl contr in this.ledControls.Values)
            {
                contr.ActiveOnly = false;
                // DeactivateEditMode detaches these handlers with new delegates for the same
                // methods and target; delegate equality lets that removal match these.
                contr.MouseDown += new MouseEventHandler(ledContr_MouseDown);
                contr.MouseMove += new MouseEventHandler(ledContr_MouseMove);
                contr.Refresh();
            }
        }

        private void DeactivateEditMode()
        {
            this.editLabel.ForeColor = System.Drawing.Color.DarkGray;
            this.editLabel.Text = EditText;
            this.cancelLabel.Hide();

            foreach (LedControl contr in this.ledControls.Values)
            {
                // Returns to the handset's visibility setting: when LEDs are hidden, only active
                // ones are drawn.
                contr.ActiveOnly = !this.Handset.LedsVisible;
                contr.MouseDown -= new MouseEventHandler(ledContr_MouseDown);
                contr.MouseMove -= new MouseEventHandler(ledContr_MouseMove);
                contr.Refresh();
            }
        }

        private void ledContr_MouseDown(object sender, MouseEventArgs e)
        {
            LedControl ledContr = sender as LedControl;

            if (ledContr != null)
            {
                this.movedLed = ledContr;
                this.startPoint = e.Location;
            }
        }
        
        private void ledContr_MouseMove(object sender, MouseEventArgs e)         
        {
            if (this.movedLed != null && e.Button == MouseButtons.Left)
            {
                // Moves the LED by the cursor's offset from the grab point, so that point stays
                // under the pointer; each axis is clamped to keep the LED inside the picture.
                int newLocationX = this.movedLed.Left + (e.X - startPoint.X);
                int newLocationY = this.movedLed.Top + (e.Y - startPoint.Y);

                this.movedLed.Left = FixPosition(newLocationX, this.pictureBox.Width - this.movedLed.Width);
                this.movedLed.Top = FixPosition(newLocationY, this.pictureBox.Height - this.movedLed.Height);
            }
        }

        /// <summary>
        /// Clamps pos to the range from 0 to maxLocation: with a maximum of 100, -7 becomes 0 and
        /// 130 becomes 100.
        /// </summary>
        private int FixPosition(int pos, int maxLocation)
        {
            if (pos < 0)
            {
                pos = 0;
            }
            else if (pos > maxLocation)
            {
                pos = maxLocation;
            }

            return pos;
        }

        private void UpdateLedLocation()
        {
            // Switches Handset to absolute pixels and zeroes the grid spacing and start point, so
            // later restores use the saved coordinates exactly as stored.
            this.Handset.LocationType = LocationType.Pixels;
            this.Handset.LedDistance = new Size(0,0);
            this.Handset.StartPoint = new Point(0, 0);
            foreach (KeyValuePair<uint, LedControl> led in this.ledControls)
            {
                this.Handset.Leds.Find(l => l.OpenbusLedOnData == led.Key).Location = led.Value.Location;
            }

            //save all changes
            OnFoilSaved();
        }

        private void cancelsaveLabel_MouseHover(object sender, EventArgs e)
        {
            (sender as Control).ForeColor = Color.Green;
        }

        private void cancelsaveLabel_MouseLeave(object sender, EventArgs e)
        {
            (sender as Control).ForeColor = GlobalUI.ControlConstants.LabelDisabledTextColor;
        }

        protected override void Dispose(bool disposing)
        {
            // The designer-wired handlers are detached on every call, whether the control is being
            // disposed or finalized.
            this.comboBox.SelectedIndexChanged -= new System.EventHandler(this.comboBox_SelectedIndexChanged);
            this.cancelLabel.MouseLeave -= new System.EventHandler(this.cancelsaveLabel_MouseLeave);
            this.cancelLabel.Click -= new System.EventHandler(this.cancelLabel_Click);
            this.cancelLabel.MouseHover -= new System.EventHandler(this.cancelsaveLabel_MouseHover);
            this.editLabel.MouseLeave -= new System.EventHandler(this.cancelsaveLabel_MouseLeave);
            this.editLabel.Click -= new System.EventHandler(this.edit_Click);
            this.editLabel.MouseHover -= new System.EventHandler(this.cancelsaveLabel_MouseHover);

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.nameLabel = new Label();
            this.pictureBox = new PictureBox();
            this.comboBox = new ComboBox();
            this.bottomPanel = new Panel();
            this.cancelLabel = new Label();
            this.editLabel = new Label();
            this.openFileDialog = new OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.bottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // nameLabel
            // 
            this.nameLabel.Dock = DockStyle.Top;
            this.nameLabel.Location = new Point(0, 0);
            this.nameLabel.Name = "nameLabel";
            this.nameLabel.Size = new Size(152, 20);
            this.nameLabel.TabIndex = 0;
            this.nameLabel.Text = "Name";
            this.nameLabel.TextAlign = ContentAlignment.TopCenter;
            // 
            // pictureBox
            // 
            this.pictureBox.Dock = DockStyle.Fill;
            this.pictureBox.Location = new Point(0, 20);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Padding = new Padding(2);
            this.pictureBox.Size = new Size(152, 315);
            this.pictureBox.TabIndex = 1;
            this.pictureBox.TabStop = false;
            // 
            // comboBox
            // 
            this.comboBox.Anchor = AnchorStyles.None;
            this.comboBox.FormattingEnabled = true;
            this.comboBox.Location = new Point(15, 15);
            this.comboBox.Name = "comboBox";
            this.comboBox.Size = new Size(MaxComboBoxWidth, 21);
            this.comboBox.TabIndex = 2;
            this.comboBox.SelectedIndexChanged += new System.EventHandler(this.comboBox_SelectedIndexChanged);
            // 
            // bottomPanel
            // 
            this.bottomPanel.Controls.Add(this.cancelLabel);
            this.bottomPanel.Controls.Add(this.editLabel);
            this.bottomPanel.Controls.Add(this.comboBox);
            this.bottomPanel.Dock = DockStyle.Bottom;
            this.bottomPanel.Location = new Point(0, 335);
            this.bottomPanel.Name = "bottomPanel";
            this.bottomPanel.Size = new Size(152, 44);
            this.bottomPanel.TabIndex = 3;
            // 
            // cancelLabel
            // 
            this.cancelLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.cancelLabel.AutoSize = true;
            this.cancelLabel.BackColor = Color.Transparent;
            this.cancelLabel.ForeColor = GlobalUI.ControlConstants.LabelDisabledTextColor;
            this.cancelLabel.Location = new Point(85, 0);
            this.cancelLabel.Name = "cancelLabel";
            this.cancelLabel.Size = new Size(39, 13);
            this.cancelLabel.TabIndex = 4;
            this.cancelLabel.Text = "cancel";
            this.cancelLabel.MouseLeave += new System.EventHandler(this.cancelsaveLabel_MouseLeave);
            this.cancelLabel.Click += new System.EventHandler(this.cancelLabel_Click);
            this.cancelLabel.MouseHover += new System.EventHandler(this.cancelsaveLabel_MouseHover);
            // 
            // editLabel
            // 
            this.editLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.editLabel.AutoSize = true;
            this.editLabel.Font = GlobalUI.FontsManager.Lato9;
            this.editLabel.ForeColor = Color.DarkGray;
            this.editLabel.Location = new Point(127, 0);
            this.editLabel.Name = "editLabel";
            this.editLabel.Size = new Size(24, 13);
            this.editLabel.TabIndex = 3;
            this.editLabel.Text = EditText;
            this.editLabel.MouseLeave += new System.EventHandler(this.cancelsaveLabel_MouseLeave);
            this.editLabel.Click += new System.EventHandler(this.edit_Click);
            this.editLabel.MouseHover += new System.EventHandler(this.cancelsaveLabel_MouseHover);
            // 
            // openFileDialog
            // 
            this.openFileDialog.DefaultExt = "jpg; png; gif;";
            // 
            // FoilControl
            // 
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.bottomPanel);
            this.Controls.Add(this.nameLabel);
            this.Name = "FoilControl";
            this.Size = new Size(152, 379);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.bottomPanel.ResumeLayout(false);
            this.bottomPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
