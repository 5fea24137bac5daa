/*
 * Builds the toolbar and the settings dialog that go with a painter. PainterToolStrip reads the
 * painter's Dimension and adds controls in layers. Every painter gets a settings button; dimension
 * 1 adds zoom, fit and flip controls; dimension 2 adds rotation and aspect-ratio boxes; the
 * settings button goes last. Each control's handler calls straight into the painter, cast to the
 * matching manager type. The zoom and aspect handlers write the value the painter returns back
 * into their box. SettingsForm shows one settings object in a property grid, which edits that
 * object directly, and lets callers subscribe to each property change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace MeXCore
{
	/// <summary>
	/// A toolbar whose item set depends on the painter's dimension. It keeps no reference to the
	/// painter except through the closures in its handlers.
	/// </summary>
	public class PainterToolStrip : ToolStrip
	{
        /// <summary>
        /// Levels are cumulative: a painter of Dimension 2 gets the 0D, 1D and 2D items, so it must
        /// be castable to Manager1D and Manager2D, or the cast throws InvalidCastException. Items
        /// appear in the order the init methods add them.
        /// </summary>
        public PainterToolStrip(Painter painter)
		{
            init0D(painter);
            if (painter.Dimension >= 1)
                init1D((Manager1D)painter);
            if (painter.Dimension >= 2)
            {
                init2D((Manager2D)painter);
                // This runs after init2D because that method creates these boxes and fills them
                // with 2 and 1. Here those defaults are replaced with the painter's current aspect
                // values.
                this.aspectXTextBox.Text = ((DrawPreferences2D)painter.DrawPrefs).AspectX.ToString();
                this.aspectYTextBox.Text = ((DrawPreferences2D)painter.DrawPrefs).AspectY.ToString();
            }
            if (painter.Dimension >= 3)
                init3D((Manager3D)painter);
            // The settings button is created in init0D but added only here, so it ends up after
            // all dimension-specific items.
            this.Items.Add(this.sessionSettingsButton);

			this.Dock = DockStyle.Top;
			this.Location = new System.Drawing.Point(0, 0);
			this.Name = "painterToolStrip";
			this.Size = new System.Drawing.Size(333, 25);
			this.Text = "painterToolStrip";
            this.Visible = true;
            this.Enabled = true;
        }

        /// <summary>
        /// Only creates and wires the settings button; the constructor adds it to Items at the end.
        /// </summary>
        private void init0D(Manager0D p) 
        {
			this.sessionSettingsButton = new ToolStripButton();
			this.sessionSettingsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.sessionSettingsButton.Image = global::MeXCore.Properties.Resources.sessionSettingsButton_Image;
			this.sessionSettingsButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.sessionSettingsButton.Name = "sessionSettingsButton";
			this.sessionSettingsButton.Size = new System.Drawing.Size(23, 22);
			this.sessionSettingsButton.Text = "Preferences";
			this.sessionSettingsButton.Click += new System.EventHandler(delegate(object o, EventArgs e) { p.editSettings(); });   
        }

        /// <summary>
        /// Builds the zoom, fit and flip controls. The two zoom buttons and the percent box all
        /// show the zoom the painter reports back, not the one requested.
        /// </summary>
        private void init1D(Manager1D p)
        {
            this.zoomInButton = new ToolStripButton();
            this.zoomOutButton = new ToolStripButton();
            this.zoomPctComboBox = new ToolStripComboBox();
            this.flipHorizontalButton = new ToolStripButton();
            this.flipVerticalButton = new ToolStripButton();
            this.fitToScreenButton = new ToolStripButton();

            this.zoomInButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.zoomInButton.Image = global::MeXCore.Properties.Resources.zoomInButton_Image;
            this.zoomInButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomInButton.Name = "zoomInButton";
            this.zoomInButton.Size = new System.Drawing.Size(23, 22);
            this.zoomInButton.Text = "Zoom in";
            // zoomInOneUnit returns the new zoom factor. Multiplying by 100 and casting to int
            // truncates, so 1.257 shows as 125%.
            this.zoomInButton.Click += new System.EventHandler(delegate(object o, EventArgs e) { this.zoomPctComboBox.Text = ((int)(p.zoomInOneUnit() * 100)).ToString() + '%'; });
            // 
            // zoomOutButton
            // 
            this.zoomOutButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.zoomOutButton.Image = global::MeXCore.Properties.Resources.zoomOutButton_Image;
            this.zoomOutButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.zoomOutButton.Name = "zoomOutButton";
            this.zoomOutButton.Size = new System.Drawing.Size(23, 22);
            this.zoomOutButton.Text = "Zoom out";
            this.zoomOutButton.Click += new System.EventHandler(delegate(object o, EventArgs e) { this.zoomPctComboBox.Text = ((int)(p.zoomOutOneUnit() * 100)).ToString() + '%'; });
            // 
            // zoomPctComboBox
            // 
            this.zoomPctComboBox.DropDownWidth = 50;
            // These are presets for the drop-down list; the only zoom handler attached to this box
            // is the Enter-key one below.
            this.zoomPctComboBox.Items.AddRange(new object[] {
            "50%",
            "75%",
            "100%",
            "125%",
            "150%"});
            this.zoomPctComboBox.Name = "zoomPctComboBox";
            this.zoomPctComboBox.Size = new System.Drawing.Size(75, 25);
            this.zoomPctComboBox.Text = "100%";
            // On Enter, the text is normalized to end in '%', the digits before it are parsed, and
            // the result is applied as a factor. For example, "80" becomes "80%", parses to 80,
            // and zoomByValue(0.8) is called; the box then shows whatever factor the painter
            // returned. Empty text or non-integer text such as "80.5" fails TryParse and returns
            // early, leaving the appended '%' in the box.
            this.zoomPctComboBox.KeyDown += new System.Windows.Forms.KeyEventHandler(delegate(object sender, KeyEventArgs e)
                {
                    if (e.KeyCode == Keys.Enter)
                    {
                        if (this.zoomPctComboBox.Text.Length == 0 || this.zoomPctComboBox.Text[this.zoomPctComboBox.Text.Length-1] != '%')
                        {
                            this.zoomPctComboBox.Text += '%';
                        }
                        int typedPct;
                        // Only the part before the final '%' is parsed; the step above guarantees
                        // that the last character is '%'.
                        if (!int.TryParse(this.zoomPctComboBox.Text.Substring(0, this.zoomPctComboBox.Text.Length - 1), out typedPct))
                            return;
                        double pct = typedPct / 100.0;
                        this.zoomPctComboBox.Text = ((int)(p.zoomByValue(pct) * 100)).ToString() + '%';
                    }
                });
            // 
            // flipHorizontalButton
            // 
            this.flipHorizontalButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.flipHorizontalButton.Image = global::MeXCore.Properties.Resources.flipHorizontalButton_Image;
            this.flipHorizontalButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.flipHorizontalButton.Name = "flipHorizontalButton";
            this.flipHorizontalButton.Size = new System.Drawing.Size(23, 22);
            this.flipHorizontalButton.Text = "Flip horizontally";
            this.flipHorizontalButton.Click += new System.EventHandler(delegate(object sender, EventArgs e) { p.flipHorizontal(); });
            // 
            // flipVerticalButton
            // 
            this.flipVerticalButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.flipVerticalButton.Image = global::MeXCore.Properties.Resources.flipVerticalButton_Image;
            this.flipVerticalButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.flipVerticalButton.Name = "flipVerticalButton";
            this.flipVerticalButton.Size = new System.Drawing.Size(23, 22);
            this.flipVerticalButton.Text = "Flip vertically";
            this.flipVerticalButton.Click += new System.EventHandler(delegate(object sender, EventArgs e) { p.flipVertical(); });
            // 
            // fitToScreenButton
            // 
            this.fitToScreenButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.fitToScreenButton.Image = global::MeXCore.Properties.Resources.fitToScreenButton_Image;
            this.fitToScreenButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.fitToScreenButton.Name = "fitToScreenButton";
            this.fitToScreenButton.Size = new System.Drawing.Size(23, 22);
            this.fitToScreenButton.Text = "Fit to screen";
            this.fitToScreenButton.Click += new System.EventHandler(delegate(object sender, EventArgs e) { p.fitToScreen(); });

            // The percent box sits between the two zoom buttons, and fit-to-screen comes before
            // the flips regardless of creation order.
            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.zoomInButton,
            this.zoomOutButton,
            this.zoomPctComboBox,
            this.fitToScreenButton,
            this.flipHorizontalButton,
            this.flipVerticalButton});
        }

        /// <summary>
        /// Builds the two rotation buttons and an X : Y aspect pair, with the labels "X " and ": Y
        /// " placed around the two boxes.
        /// </summary>
        private void init2D(Manager2D p) 
        {
            this.rotateCCWButton = new ToolStripButton();
            this.rotateCWButton = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.toolStripLabel1 = new ToolStripLabel();
            this.aspectXTextBox = new ToolStripTextBox();
            this.toolStripLabel3 = new ToolStripLabel();
            this.aspectYTextBox = new ToolStripTextBox();
            
            // 
            // rotateCCWButton
            // 
            this.rotateCCWButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.rotateCCWButton.Image = global::MeXCore.Properties.Resources.rotateCCWButton_Image;
            this.rotateCCWButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.rotateCCWButton.Name = "rotateCCWButton";
            this.rotateCCWButton.Size = new System.Drawing.Size(23, 22);
            this.rotateCCWButton.Text = "Rotate counter-clockwise";
            this.rotateCCWButton.Click += new System.EventHandler(delegate(object s, EventArgs e) { p.rotateCCWOneUnit(); });
            // 
            // rotateCWButton
            // 
            this.rotateCWButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.rotateCWButton.Image = global::MeXCore.Properties.Resources.rotateCWButton_Image;
            this.rotateCWButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.rotateCWButton.Name = "rotateCWButton";
            this.rotateCWButton.Size = new System.Drawing.Size(23, 22);
            this.rotateCWButton.Text = "Rotate clockwise";
            this.rotateCWButton.Click += new System.EventHandler(delegate(object s, EventArgs e) { p.rotateCWOneUnit(); });

            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // toolStripLabel1
            // 
            this.toolStripLabel1.Name = "toolStripLabel1";
            this.toolStripLabel1.Size = new System.Drawing.Size(16, 22);
            this.toolStripLabel1.Text = "X ";
            // 
            // aspectXTextBox
            // 
            this.aspectXTextBox.Name = "aspectXTextBox";
            this.aspectXTextBox.Size = new System.Drawing.Size(40, 25);
            this.aspectXTextBox.Text = "2";
            // Enter applies the typed X aspect and shows the value setAspectX returns. A parse or
            // setter exception is swallowed, so the typed text stays as it is.
            this.aspectXTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(delegate(object sender, KeyEventArgs e)
                {
                    if (e.KeyCode == Keys.Enter)
                    {
                        try
                        {
                            double val = double.Parse(this.aspectXTextBox.Text);
                            this.aspectXTextBox.Text = p.setAspectX(val).ToString();
                        }
                        catch (Exception) {}
                    }
                });
            // Leaving the box applies the value the same way. On failure, focus is returned to the
            // box so the user can correct the text.
            this.aspectXTextBox.Leave += new System.EventHandler(delegate(object sender, EventArgs e)
            {
                try
                {
                    double val = double.Parse(this.aspectXTextBox.Text);
                    this.aspectXTextBox.Text = p.setAspectX(val).ToString();
                }
                catch (Exception)
                {
                    this.aspectXTextBox.Focus();
                }
            });
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(23, 22);
            this.toolStripLabel3.Text = ": Y ";
            // 
            // aspectYTextBox
            // 
            this.aspectYTextBox.Name = "aspectYTextBox";
            this.aspectYTextBox.Size = new System.Drawing.Size(40, 25);
            this.aspectYTextBox.Text = "1";
            // Same Enter and Leave pattern as the X box, routed to setAspectY.
            this.aspectYTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    try
                    {
                        double val = double.Parse(this.aspectYTextBox.Text);
                        this.aspectYTextBox.Text = p.setAspectY(val).ToString();
                    }
                    catch (Exception) { }
                }
            });
            this.aspectYTextBox.Leave += new System.EventHandler(delegate(object sender, EventArgs e)
            {
                try
                {
                    double val = double.Parse(this.aspectYTextBox.Text);
                    this.aspectYTextBox.Text = p.setAspectY(val).ToString();
                }
                catch (Exception)
                {
                    this.aspectYTextBox.Focus();
                }
            });

            this.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.rotateCCWButton,
            this.rotateCWButton,
            this.toolStripSeparator2,
            this.toolStripLabel1,
            this.aspectXTextBox,
            this.toolStripLabel3,
            this.aspectYTextBox});
        }

        /// <summary>
        /// Adds no items, so a 3D painter gets the same strip as a 2D one.
        /// </summary>
        private void init3D(Manager3D p) 
        {
		 }

        public void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Each item field is assigned only by the init method for its level, so fields above the
        /// painter's dimension stay null.
        /// </summary>
        private ToolStripButton rotateCCWButton;
        private ToolStripButton rotateCWButton;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripLabel toolStripLabel1;
        private ToolStripTextBox aspectXTextBox;
        private ToolStripLabel toolStripLabel3;
        private ToolStripTextBox aspectYTextBox;
        private ToolStripButton zoomInButton;
        private ToolStripButton zoomOutButton;
        private ToolStripComboBox zoomPctComboBox;
        private ToolStripButton flipHorizontalButton;
        private ToolStripButton flipVerticalButton;
        private ToolStripButton fitToScreenButton;
        private ToolStripButton sessionSettingsButton;
    }


	public partial class SettingsForm : Form
	{
        /// <summary>
        /// The object under edit; the same instance is handed to the property grid.
        /// </summary>
        private Object settings;

		/// <summary>
		/// The grid edits the given object in place, so changes take effect as they are made,
		/// whether or not OK is pressed.
		/// </summary>
		public SettingsForm(object settings)
		{
			InitializeComponent();
                        
            this.settings = settings;
            this.deviceSettingsPropertyGrid.SelectedObject = settings;
		}

        public delegate void PropValChangedListener(object s, PropertyValueChangedEventArgs e);

        /// <summary>
        /// Unsubscribing first means that registering the same listener instance twice leaves a
        /// single subscription. Two delegates built from pvcl.Invoke compare equal because they
        /// share the same target and method.
        /// </summary>
        public void  addPropertyValueChangedListener(PropValChangedListener pvcl)
        {
            this.deviceSettingsPropertyGrid.PropertyValueChanged -= 
                new System.Windows.Forms.PropertyValueChangedEventHandler(pvcl.Invoke);             
            this.deviceSettingsPropertyGrid.PropertyValueChanged += 
                new System.Windows.Forms.PropertyValueChangedEventHandler(pvcl.Invoke);
        }

        private void listViewFromStrings(Dictionary<String, String> data)
        {
        }

        private Dictionary<String, String> stringsFromListView()
        {
            return null;
        }

        /// <summary>
        /// Setting DialogResult closes the form when it was opened with ShowDialog, and the caller
        /// receives OK.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void settingsListView_DoubleClick(object sender, EventArgs e)
        {
        }
	}
}
