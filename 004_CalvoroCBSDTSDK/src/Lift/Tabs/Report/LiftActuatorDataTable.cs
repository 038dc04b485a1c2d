/*
 * Builds a report table of lift actuator values, reusing the base actuator table and supplying
 * only how each row's text boxes are made. Each enabled actuator gets a text box in the next free
 * column of the shared panel, with the base class's key and validation handlers and its own error
 * provider stored under the box's name.
 */
using Calvoro.CB.SDT.SDK.Controls;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Lift.Tabs.Report
{
    internal class LiftActuatorDataTable : ActuatorDataTable<LiftDataValueType>
    {
        public LiftActuatorDataTable(bool[] actuators, List<string> textList, List<IconTableParams> tableIcons, List<LiftDataValueType> values, string iconPath, bool[] isSumm) 
            : base(actuators, textList, tableIcons, values, iconPath, isSumm)
        {
        }

        protected override void AddTextBoxesRow(bool[] actuators, int row, LiftDataValueType dataType, bool isSum)
        {
            int col = 0;
            for (int i = 0; i < actuators.Length; i++)
            {
                // In a sum row only the first enabled actuator gets a box. For example, with
                // actuators {true, false, true}, index 0 fills column 0, index 1 is skipped, and
                // index 2 meets column 1 and returns.
                if (isSum && (col == 1))
                {
                    if (actuators[i])
                        return;
                }

                if (actuators[i])
                {
                    // The name uses the 1-based actuator index rather than the column, so it stays
                    // tied to its actuator when earlier ones are disabled.
                    TextBox textBox = new()
                    {
                        BorderStyle = BorderStyle.FixedSingle,
                        Margin = new Padding(5, 10, 15, 10),
                        TextAlign = HorizontalAlignment.Center,
                        Font = GlobalUI.FontsManager.Lato9,
                        Name = string.Format(TextBoxNameFormat, dataType.ToString(), i + 1),
                        Tag = dataType,
                    };
                    textBox.KeyPress += textBox_KeyPressed;
                    textBox.Validating += TextBox_Validating;

                    actuatorPanel.Controls.Add(textBox, col, row);

                    ErrorProvider errorProvider = new();
                    errorProvider.SetIconAlignment(textBox, ErrorIconAlignment.MiddleRight);
                    errorProvider.SetIconPadding(textBox, 2);
                    errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
                    errorProviders.Add(textBox.Name, errorProvider);

                    col++;
                }
            }
        }
    }
}
