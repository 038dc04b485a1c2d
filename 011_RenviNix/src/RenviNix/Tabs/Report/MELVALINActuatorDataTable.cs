/*
 * Lays out a grid of per-actuator value text boxes. Each text entry in the constructor list
 * becomes one labelled row, except that the three error-count value types fold into a single
 * "Actuator Errors" row. `Initialize` builds the grid once: the actuator images, the label and
 * text-box rows, the icons and a trailing spacer. `UpdateErrors` later finds an actuator's error
 * text box by the same formatted name `AddActuatorErrorRow` gave it, and writes the sum of the
 * three counts into it. `Dispose` detaches the text-box handlers before disposing the child
 * controls.
 */
using System.Linq;
using GlobalUI;
using Calvoro.CB.SDT.SDK.Controls;

namespace RenviNix.Tabs.Report
{
    internal class MELVALINActuatorDataTable : ActuatorDataTable<MELVALINDataValueType>
    {
        public MELVALINActuatorDataTable(int actuators, List<string> textList, List<IconTableParams> tableIcons, List<MELVALINDataValueType> values, string iconPath)
            : base(actuators, textList, tableIcons, values, iconPath)
        {

        }

        public virtual void UpdateErrorsStatus(uint actNum, uint state)
        {
            // This is a bit test against the mask 0x30, not an equality test. A state of 0x10,
            // 0x20 or 0x31 adds the icon, while 0x0F or 0 removes it.
            if ((state & 0x30) != 0) AddErrorIcon(actNum);
            else RemoveErrorIcon(actNum);
        }

        public override void UpdateErrors(uint actNum, Dictionary<MELVALINDataValueType, double> values)
        {
            // A count that is absent from the dictionary adds nothing. For example, counts 2, 5
            // and a missing third show "7", and a dictionary with none of the three keys shows
            // "0".
            var sum = 0d;

            if (values.ContainsKey(MELVALINDataValueType.ActuatorError1Count)) sum += values[MELVALINDataValueType.ActuatorError1Count];
            if (values.ContainsKey(MELVALINDataValueType.ActuatorError2Count)) sum += values[MELVALINDataValueType.ActuatorError2Count];
            if (values.ContainsKey(MELVALINDataValueType.ActuatorError3Count)) sum += values[MELVALINDataValueType.ActuatorError3Count];

            // This must produce the same name `AddActuatorErrorRow` builds from ac + 1, so actNum
            // is the 1-based actuator number.
            string textboxName = string.Format(TextBoxNameFormat, "ActuatorErrorCount", actNum);

            // The recursive search is needed because the error text boxes are added to
            // `actuatorPanel`, not directly to `tablePanel`.
            var textbox = tablePanel.Controls.Find(textboxName, true).FirstOrDefault() as TextBox;
            // No match means the text list had no error entries or this actuator is not enabled,
            // and the call then changes nothing.
            if (textbox != null)
            {
                textbox.Font = FontsManager.Lato9;
                textbox.Text = sum.ToString();
            }
        }

        protected override void Initialize(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, bool[] valueActuatorsSum)
        {
            // Allows 7 pixels per character of the longest text. An empty `textList` makes `Max`
            // throw.
            int actColumnWidth = textList.Select(text => text.Length).Max() * 7;
            // With all three error types present, they fold into one row, so the rows come to
            // exactly Count - 2. For example, 10 texts give 8 rows.
            int population = textList.Count - 2;
            tablePanel = InitTablePanel(actColumnWidth, population);
            actuatorPanel = AddScrollableTable(population, tablePanel);
            tablePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, actColumnWidth));

            AddActuatorsImages(actuators);

            // Only the first error type reached emits the row. The later error types are skipped
            // without advancing i.
            var thatWasErrors = false;
            // i counts emitted rows and index counts list entries, so the two drift apart after
            // the fold. Labels go at row i + 1.
            int i = 0;
            int index = -1;
            foreach (string text in textList)
            {
                // valueTypeList and textList are walked together by index.
                index++;
                var valueType = valueTypeList[index];
                if (valueType == MELVALINDataValueType.ActuatorError1Count ||
                    valueType == MELVALINDataValueType.ActuatorError2Count ||
                    valueType == MELVALINDataValueType.ActuatorError3Count)
                {
                    if (thatWasErrors) continue;
                    AddLabel(i + 1, "Actuator Errors");
                    AddActuatorErrorRow(actuators, i + 1);
                    thatWasErrors = true;
                    i++;
                    continue;
                }
                AddLabel(i + 1, text);

                // `valueActuatorsSum` is indexed by list entry, not by row, so it must line up
                // with `textList`.
                AddTextBoxesRow(actuators, i + 1, valueType, valueActuatorsSum[index] == true);
                i++;
            }
            AddIcons(tableIcons);

            tablePanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));

            // Puts a 1×1 picture box in column 1 of the row after the last emitted row.
            tablePanel.Controls.Add(new PictureBox() { Size = new Size(1, 1) }, 1, i + 1);
            tablePanel.SetColumnSpan(actuatorPanel, actuatorCount);
            tablePanel.SetRowSpan(actuatorPanel, population + 2);

            Controls.Add(tablePanel);

        }

        /// <summary>
        /// Disabled actuators are skipped without using a column, so column and actuator number can
        /// differ. With actuators {true, false, true}, columns 0 and 1 hold the boxes named for
        /// actuators 1 and 3.
        /// </summary>
        void AddActuatorErrorRow(bool[] actuators, int row)
        {
            int column = 0;
            for (var ac = 0; ac < actuators.Length; ac++)
            {
                if (!actuators[ac]) continue;

                var textbox = new TextBox();
                textbox.BorderStyle = BorderStyle.FixedSingle;
                textbox.Margin = new Padding(5, 10, 15, 10);
                textbox.TextAlign = HorizontalAlignment.Center;
                textbox.Font = FontsManager.Lato9;
                textbox.Name = string.Format(TextBoxNameFormat, "ActuatorErrorCount", ac + 1);
                // The tag uses the combined `ActuatorErrorCount` type rather than any of the three
                // counts it sums.
                textbox.Tag = MELVALINDataValueType.ActuatorErrorCount;
                textbox.KeyPress += new KeyPressEventHandler(textBox_KeyPressed);
                textbox.Validating += new System.ComponentModel.CancelEventHandler(TextBox_Validating);
                actuatorPanel.Controls.Add(textbox, column, row);
                column++;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (actuatorPanel != null)
                {
                    // Iterates over a copy because disposing a child control removes it from its
                    // parent's `Controls`, which would break a live enumeration.
                    foreach (var element in new System.Collections.ArrayList(actuatorPanel.Controls))
                    {
                        var control = element as Control;
                        if (control is TextBox)
                        {
                            (control as TextBox).KeyPress -= new KeyPressEventHandler(textBox_KeyPressed);
                            (control as TextBox).Validating -= new System.ComponentModel.CancelEventHandler(TextBox_Validating);
                        }
                        control.Dispose();
                    }
                    actuatorPanel.Controls.Clear();
                }

                // The same copy-then-dispose pattern is used for the view's own children, and the
                // collection is cleared afterwards.
                foreach (var element in new System.Collections.ArrayList(Controls))
                {
                    var control = element as Control;
                    control.Dispose();
                }
                Controls.Clear();
            }
            base.Dispose(disposing);
        }
    }
}
