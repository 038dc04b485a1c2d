/*
 * Extends a table tab page so that set-value actions in a view definition become fixed numeric
 * values. These values are merged into the set list and queued alongside each batch of received
 * data. For the "ProductionConfig" export type, the page also gets a Save button that writes the
 * queued values to a .cfg file. BuildView fills the appended values, so it must run before data
 * arrives for them to be included.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CustomControls;
using Calvoro.CB.SDT.Utils;
using Calvoro.CBIB.Public;
using static Calvoro.CB.SDT.Utils.ExtOBConfigParser;

namespace Calvoro.CB.SDT.GUI.BaseTabPage {
	public class ExtendedTableTabPage : TableTabPageAdv {
		private IContainer components;
		/// <summary>
		/// Rebuilt from scratch on every data-ready event, so Save writes only the latest batch.
		/// The queue is empty until the first batch arrives.
		/// </summary>
		private Queue<DataMap> collectedData = new Queue<DataMap>();
		/// <summary>
		/// Keys are data names, prefixed with the device name and a dot for non-global views.
		/// </summary>
		private Dictionary<string, uint> setAppend = new Dictionary<string, uint>();

		public ExtendedTableTabPage() {
			InitializeComponent();
		}

		protected override void handleDataReady(Dictionary<string, ulong> datamap) {
			base.handleDataReady(datamap);
			collectedData.Clear();
			foreach (KeyValuePair<string, ulong> data in datamap) {
				if (data.Key.Contains("_errorCode")) {
					SDTLoggerBase.Debug(String.Format("ExtendedTableTabPage dataready: {0} {1}", data.Key, data.Value));
				}

				// Each key is turned into an address string using ParameterDataType before
				// queuing.
				collectedData.Enqueue(new DataMap(CalvoroAsyncDataInterface.GetAddressStringFromParam(ParameterDataType, data.Key), data.Value));
			}

			// Appended set values follow the received data, so each one is saved even if it never
			// arrived in the batch.
			foreach (KeyValuePair<string, uint> kvp in setAppend) {
				collectedData.Enqueue(new DataMap(CalvoroAsyncDataInterface.GetAddressStringFromParam(ParameterDataType, kvp.Key), (ulong)kvp.Value));
			}
		}

		protected override Dictionary<string, object> getSetList() {
			Dictionary<string, object> original = new Dictionary<string, object>(base.getSetList());
			foreach (KeyValuePair<string, uint> kvp in setAppend) {
				// A set-value entry overrides any base entry with the same key.
				if (!original.ContainsKey(kvp.Key)) {
					original.Add(kvp.Key, kvp.Value);
				} else {
					original[kvp.Key] = kvp.Value;
				}
			}

			return original;
		}

		public override void BuildView(Utils.View view) {
			base.BuildView(view);
			if (view.SetValueActions != null && view.SetValueActions.Length != 0) {
				foreach (Utils.ViewSetValueAction action in view.SetValueActions) {
					if (!string.IsNullOrEmpty(action.Value)) {
						uint tmp = 0;
						bool hex = false;
						// For example, "0x1F" drops its first two characters and parses "1F" as
						// hex, giving 31, while "42" parses as decimal 42. If parsing fails, the
						// action is skipped.
						if (action.Value.ToLower().Contains("0x")) {
							try {
								tmp = uint.Parse(action.Value.Substring(2), System.Globalization.NumberStyles.HexNumber);
								hex = true;
							} catch (Exception) {
								hex = false;
							}
						} else {
							hex = uint.TryParse(action.Value, out tmp);
						}
						if (hex && !string.IsNullOrEmpty(action.Data)) {
							if (view.ViewIsGlobal) {
								// Dictionary.Add throws if two actions share the same key.
								setAppend.Add(action.Data, tmp);
							} else {
								setAppend.Add(DeviceName + "." + action.Data, tmp);
							}
						}
					}
				}
			}

			if (!string.IsNullOrEmpty(view.ExportFileType)) {
				if (view.ExportFileType == "ProductionConfig") {
					const int offset = 49;
					// The label and button are placed 10 pixels below the panel's previous bottom
					// edge, and the panel grows by 49 pixels to hold them.
					int start = panel.Height + 10;
					panel.Height += offset;
					Label l = new Label() {
						BackColor = GlobalUI.ControlConstants.WindowColor,
						Location = new Point(5, start),
						AutoSize = true,
						Text = "Click to save file for later download"
					};

					CustomButton b = new CustomButton() {
						BackColor = GlobalUI.ControlConstants.ButtonColor,
						CornerRadius = 10,
						Location = new Point(306, start),
						Text = "Save"
					};
					b.Click += handleSaveFile;
					panel.Controls.Add(l);
					panel.Controls.Add(b);
				}
			}
		}

		private void handleSaveFile(object sender, EventArgs e) {
			FileDialog fileDialog = new SaveFileDialog();
			fileDialog.DefaultExt = ".cfg";
			fileDialog.Filter = "Calvoro configuration format (*.cfg)|*.cfg";
			// The dialog opens in DevicePath/DeviceName/Views/Validate/RegisterSetups.
			fileDialog.InitialDirectory = DevicePath + Path.DirectorySeparatorChar + DeviceName + Path.DirectorySeparatorChar +
				"Views" + Path.DirectorySeparatorChar + "Validate" + Path.DirectorySeparatorChar + "RegisterSetups";
			DialogResult result = fileDialog.ShowDialog();

			if (result == DialogResult.OK) {
				StreamWriter sw = new StreamWriter(fileDialog.FileName, false);
				SaveFile(collectedData, ref sw);
				sw.Dispose();
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
	}
}
