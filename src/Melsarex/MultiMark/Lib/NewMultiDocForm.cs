/*
 * Dialog that collects the width, height, stretch mode and background colour for a new document.
 * The caller reads the public properties after the dialog closes with OK. Stretch mode starts
 * checked, so the size boxes start disabled, and toggling it enables or disables them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Melsarex.MultiMark.Lib {
    public partial class NewMultiDocForm : Form {
            /// <summary>
            /// The designer limits the value to 64..2000 with no decimals, so the int cast loses
            /// nothing.
            /// </summary>
            public int SelectedWidth {
                get { return (int)numericWidth.Value; }
            }                    

            public int SelectedHeight {
                get { return (int)numericHeight.Value; }
            }

            public bool StretchModeOn {
                get { return cbStretchMode.Checked; }
            }
                                    
            /// <summary>
            /// Falls back to White when nothing is selected. Every item is a Color added by
            /// AddBackgroundColors, so the cast holds.
            /// </summary>
            public Color DocumentBackgroundColor {
                get {
                    if (comboBackgroundColor.SelectedIndex < 0) { return Color.White; }
                    return (Color)comboBackgroundColor.SelectedItem;
                }
            }

                                                
            private void AddBackgroundColors() {                      
                comboBackgroundColor.Items.Add(Color.White);
                comboBackgroundColor.Items.Add(Color.Black);
                comboBackgroundColor.Items.Add(Color.Gray);
                comboBackgroundColor.Items.Add(Color.Transparent);
                comboBackgroundColor.SelectedIndex = 0;
            }
                  
        public NewMultiDocForm() {
            InitializeComponent();
            Text = "New document - ";            
            AddBackgroundColors();
        }

        /// <summary>
        /// buttonOK has no DialogResult in the designer, so the result is set and the form closed
        /// here. Cancel relies on its designer DialogResult.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.OK;
            Close();                
        }

        private void buttonCancel_Click(object sender, EventArgs e) {            
            DialogResult = DialogResult.Cancel;
        }
                
        private void cbStretchMode_CheckedChanged(object sender, EventArgs e) {
            numericWidth.Enabled = !cbStretchMode.Checked;
            numericHeight.Enabled = !cbStretchMode.Checked;
        }


    }
}
