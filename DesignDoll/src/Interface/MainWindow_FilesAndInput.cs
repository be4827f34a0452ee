/*
 * Routes files and text dropped on the window, sets up per-user application data folders, wraps
 * binary save and load, tracks window resizing, and handles the light pad and keyboard shortcuts.
 * A dropped file is routed by its extension to twd loading, OBJ import, a sketch texture or a
 * background image, with most routes asking first in a yes/no dialog. Dropped text is searched for
 * a code starting with "DA", which is stored in Download.DAnumber. GetAppDataFilePath builds
 * folders under the roaming AppData path, moves in data from a legacy folder and writes embedded
 * default resources, and CheckDefaultFile uses it to seed setting files. UsingWriteStream and
 * UsingReadStream wrap BinaryFormatter with an XNA surrogate selector, and preset extraction uses
 * both to rewrite stored file names.
 */
using DesignDoll;
using Interface.Properties;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace Interface
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Only the first dropped file counts, and its lower-cased extension picks the action. Text
		/// data is examined only when the drop carries no file list.
		/// </summary>
		private void LayoutRoot_Drop(object sender, DragEventArgs e)
		{
			string[] droppedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (droppedFiles != null && droppedFiles.Length != 0)
			{
				string filePath = droppedFiles[0];
				string extension = Path.GetExtension(filePath).ToLower();
				if (extension != null)
				{
					if (!(extension == ".twd"))
					{
						if (!(extension == ".obj"))
						{
							// An extension outside this image list ends the handler with no
							// message.
							if (extension != ".bmp" && !(extension == ".gif") && !(extension == ".jpg") && !(extension == ".jpeg") && !(extension == ".png") && !(extension == ".tif") && !(extension == ".ico") && !(extension == ".wmp"))
							{
								return;
							}
							// When property window 6 is selected, the image goes straight to the
							// sketch texture with no confirmation dialog.
							if (PropertyWindowAdmin.SelectPropertyWindow == 6)
							{
								PropertyWindow_Sketch.TextureDrop(filePath);
								return;
							}
							// The hit test checks whether the drop point lies on CameraViewBorder.
							// If the custom camera expander is open and the drop lands there,
							// ReadImage gets false; every other image drop passes true.
							if (window.CustomCameraExpander.IsExpanded && VisualTreeHelper.HitTest(this.CameraViewBorder, e.GetPosition(this.CameraViewBorder)) != null)
							{
								MyMessageBoxYesNo.Resulut myMessageBoxResult = MyMessageBoxYesNo.Show(this, string.Format(global::Interface.Properties.Resources.message_importFile, extension));
								if (myMessageBoxResult == MyMessageBoxYesNo.Resulut.YES)
								{
									BackGroundTexture.ReadImage(false, filePath);
									return;
								}
								return;
							}
							else
							{
								MyMessageBoxYesNo.Resulut myMessageBoxResult2 = MyMessageBoxYesNo.Show(this, string.Format(global::Interface.Properties.Resources.message_importFile, extension));
								if (myMessageBoxResult2 == MyMessageBoxYesNo.Resulut.YES)
								{
									BackGroundTexture.ReadImage(true, filePath);
									return;
								}
								return;
							}
						}
						else
						{
							MyMessageBoxYesNo.Resulut myMessageBoxResult3 = MyMessageBoxYesNo.Show(this, string.Format(global::Interface.Properties.Resources.message_importFile, extension));
							if (myMessageBoxResult3 == MyMessageBoxYesNo.Resulut.YES)
							{
								PropertyWindow_Import.ObjFileDropAction(filePath);
								return;
							}
							return;
						}
					}
					else
					{
						MyMessageBoxYesNo.Resulut myMessageBoxResult4 = MyMessageBoxYesNo.Show(this, string.Format(global::Interface.Properties.Resources.message_importFile, extension));
						if (myMessageBoxResult4 == MyMessageBoxYesNo.Resulut.YES)
						{
							Twd.ReadTwd(true, filePath, true, true);
							return;
						}
						return;
					}
				}
				// Reached only when the extension is null, since every matched extension has
				// already returned. So a file drop never falls through to the text handling below.
				return;
			}
			if (e.Data.GetDataPresent(DataFormats.Text))
			{
				string droppedText = e.Data.GetData(DataFormats.Text) as string;
				if (droppedText == "")
				{
					return;
				}
				// Text of 2 to 29 characters that starts with "DA" is taken as it stands, e.g.
				// "DA1234" sets DAnumber to "DA1234".
				if (droppedText.Length < 30 && droppedText.Length > 1 && droppedText[0] == 'D' && droppedText[1] == 'A')
				{
					Download.DAnumber = droppedText;
					return;
				}
				// For the portfolio-items address, the first "da" followed by digits is taken. Its
				// prefix is then upper-cased, so "...da4521..." yields "DA4521".
				if (droppedText.Contains("http://gallery.example/works/portfolio-items/"))
				{
					Match match = new Regex("da\\d+").Match(droppedText);
					if (match.Success)
					{
						Download.DAnumber = match.Value.Replace("da", "DA");
						return;
					}
				}
				else if (droppedText.Contains("http://gallery.example/works/wp-content/uploads/png/"))
				{
					// The upload-path address already holds the code in capitals, so the match is
					// stored unchanged.
					Match match2 = new Regex("DA\\d+").Match(droppedText);
					if (match2.Success)
					{
						Download.DAnumber = match2.Value;
						return;
					}
				}
			}
		}

		/// <summary>
		/// File lists and text both get the Copy effect, which lets Drop fire for them; other data
		/// shows the no-drop cursor.
		/// </summary>
		private void LayoutRoot_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.GetData(DataFormats.FileDrop) != null)
			{
				e.Effects = DragDropEffects.Copy;
			}
			else if (e.Data.GetDataPresent(DataFormats.Text))
			{
				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Writes the embedded default layout (setting.lst) and key settings (setting.kst) only
		/// when they are absent, so edited files are kept. The final effect lookup runs for its
		/// side effects, creating the effect folder and writing default .nef files; its returned
		/// path is discarded.
		/// </summary>
		public static void CheckDefaultFile()
		{
			string appDataFilePath = GetAppDataFilePath(GetAppDataFilePathType.layout);
			string path = appDataFilePath + "\\setting.lst";
			if (!File.Exists(path))
			{
				using (MemoryStream memoryStream = new MemoryStream(Resource_Default.Properties.Resources.layoutSetting))
				{
					byte[] buffer = new byte[memoryStream.Length];
					memoryStream.Read(buffer, 0, (int)memoryStream.Length);
					using (FileStream fileStream = File.Create(path))
					{
						fileStream.Write(buffer, 0, (int)memoryStream.Length);
					}
				}
			}
			appDataFilePath = GetAppDataFilePath(GetAppDataFilePathType.keyconfig);
			path = appDataFilePath + "\\setting.kst";
			if (!File.Exists(path))
			{
				using (MemoryStream memoryStream2 = new MemoryStream(Resource_Default.Properties.Resources.keySetting))
				{
					byte[] buffer = new byte[memoryStream2.Length];
					memoryStream2.Read(buffer, 0, (int)memoryStream2.Length);
					using (FileStream fileStream2 = File.Create(path))
					{
						fileStream2.Write(buffer, 0, (int)memoryStream2.Length);
					}
				}
			}
			appDataFilePath = GetAppDataFilePath(GetAppDataFilePathType.effect);
		}

		/// <summary>
		/// Returns AppData\CompanyName\ProductName\subfolder; layout, for example, gives
		/// ...\ProductName\layout. Only effect, layout and keyconfig have a legacy folder to
		/// migrate from: it sits under CompanyName with a fixed folder name.
		/// </summary>
		public static string GetAppDataFilePath(GetAppDataFilePathType type)
		{
			string folder = "";
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string appFolder = string.Format("{0}\\{1}\\{2}", folderPath, System.Windows.Forms.Application.CompanyName, System.Windows.Forms.Application.ProductName);
			string oldFolder = "";
			switch (type)
			{
			case GetAppDataFilePathType.effect:
				folder = appFolder + "\\effect";
				oldFolder = string.Format("{0}\\{1}\\{2}", folderPath, System.Windows.Forms.Application.CompanyName, "デザインドール\\effect");
				break;
			case GetAppDataFilePathType.layout:
				folder = appFolder + "\\layout";
				oldFolder = string.Format("{0}\\{1}\\{2}", folderPath, System.Windows.Forms.Application.CompanyName, "デザインドール\\layout");
				break;
			case GetAppDataFilePathType.keyconfig:
				folder = appFolder + "\\keyconfig";
				oldFolder = string.Format("{0}\\{1}\\{2}", folderPath, System.Windows.Forms.Application.CompanyName, "デザインドール\\keyconfig");
				break;
			case GetAppDataFilePathType.start:
				folder = appFolder + "\\start";
				break;
			case GetAppDataFilePathType.handLibrary:
				folder = appFolder + "\\handLibrary";
				break;
			case GetAppDataFilePathType.footLibrary:
				folder = appFolder + "\\footLibrary";
				break;
			case GetAppDataFilePathType.bugReport:
				folder = appFolder + "\\bugReport";
				break;
			}
			if (!Directory.Exists(appFolder))
			{
				Directory.CreateDirectory(appFolder);
			}
			// Migration and default seeding happen only while the subfolder does not exist yet.
			// After the first call only the effect check further below runs again.
			if (!Directory.Exists(folder))
			{
				if (oldFolder != "" && Directory.Exists(oldFolder))
				{
					// A failed migration is ignored. The folder is then created empty below and
					// filled with defaults.
					try
					{
						MainWindow.CopyDirectory(oldFolder, folder);
					}
					catch
					{
					}
				}
				if (!Directory.Exists(folder))
				{
					Directory.CreateDirectory(folder);
				}
				// File.Create overwrites, so these default effects replace any same-named files
				// just copied from the legacy folder.
				if (type == GetAppDataFilePathType.effect)
				{
					try
					{
						string[] effectNames = new string[]
						{
							"Bronze",
							"Glass",
							"Gold",
							"mat1",
							"mat2",
							"mat3",
							"Metal1",
							"Metal2",
							"Metal3",
							"Metal4",
							"Plastic1",
							"Plastic2",
							"Simple",
							"Skin1",
							"Skin2",
							"Skin3",
							"Skin4",
							"Skin5",
							"Skin6",
							"Skin7",
							"Skin8"
						};
						foreach (string str in effectNames)
						{
							// Each name is looked up in Resource_Default as a byte array and
							// written out as name.nef.
							using (MemoryStream memoryStream = new MemoryStream((byte[])global::Resource_Default.Properties.Resources.ResourceManager.GetObject(str)))
							{
								byte[] buffer = new byte[memoryStream.Length];
								memoryStream.Read(buffer, 0, (int)memoryStream.Length);
								using (FileStream fileStream = File.Create(folder + "\\" + str + ".nef"))
								{
									fileStream.Write(buffer, 0, (int)memoryStream.Length);
								}
							}
						}
					}
					catch
					{
					}
				}
				else if (type == GetAppDataFilePathType.handLibrary)
				{
					try
					{
						// j runs from 1 to 18, giving HandPreset1.hld to HandPreset18.hld.
						for (int j = 1; j < 19; j++)
						{
							string presetName = "HandPreset" + j;
							string presetPath = folder + "\\" + presetName + ".hld";
							using (MemoryStream memoryStream2 = new MemoryStream((byte[])global::Resource_Default.Properties.Resources.ResourceManager.GetObject(presetName)))
							{
								byte[] buffer = new byte[memoryStream2.Length];
								memoryStream2.Read(buffer, 0, (int)memoryStream2.Length);
								using (FileStream fileStream2 = File.Create(presetPath))
								{
									fileStream2.Write(buffer, 0, (int)memoryStream2.Length);
								}
							}
							// Each extracted preset is read back, its fileName set to its own file
							// name, and saved again. If the read fails the node stays null and the
							// file is left as extracted.
							HandLibraryNode handLibraryNode = null;
							MainWindow.UsingReadStream<HandLibraryNode>(presetPath, ref handLibraryNode);
							if (handLibraryNode != null)
							{
								handLibraryNode.fileName = presetName + ".hld";
								MainWindow.UsingWriteStream(handLibraryNode, presetPath);
							}
						}
					}
					catch
					{
					}
				}
				else if (type == GetAppDataFilePathType.footLibrary)
				{
					try
					{
						// k runs from 1 to 5, giving FootPreset1.fld to FootPreset5.fld.
						for (int k = 1; k < 6; k++)
						{
							string presetName = "FootPreset" + k;
							string presetPath = folder + "\\" + presetName + ".fld";
							using (MemoryStream memoryStream3 = new MemoryStream((byte[])global::Resource_Default.Properties.Resources.ResourceManager.GetObject(presetName)))
							{
								byte[] buffer = new byte[memoryStream3.Length];
								memoryStream3.Read(buffer, 0, (int)memoryStream3.Length);
								using (FileStream fileStream3 = File.Create(presetPath))
								{
									fileStream3.Write(buffer, 0, (int)memoryStream3.Length);
								}
							}
							FootLibraryNode footLibraryNode = null;
							MainWindow.UsingReadStream<FootLibraryNode>(presetPath, ref footLibraryNode);
							if (footLibraryNode != null)
							{
								footLibraryNode.fileName = presetName + ".fld";
								MainWindow.UsingWriteStream(footLibraryNode, presetPath);
							}
						}
					}
					catch
					{
					}
				}
			}
			// Runs on every effect lookup, even for an existing folder. It restores the three
			// underscore-named effect files only when missing and leaves existing ones untouched.
			if (type == GetAppDataFilePathType.effect)
			{
				try
				{
					foreach (string effectName in new string[]
					{
						"_effect",
						"_HandLibraryEffect",
						"_FootLibraryEffect"
					})
					{
						if (!File.Exists(folder + "\\" + effectName + ".nef"))
						{
							using (MemoryStream memoryStream4 = new MemoryStream((byte[])global::Resource_Default.Properties.Resources.ResourceManager.GetObject(effectName)))
							{
								byte[] buffer = new byte[memoryStream4.Length];
								memoryStream4.Read(buffer, 0, (int)memoryStream4.Length);
								using (FileStream fileStream4 = File.Create(folder + "\\" + effectName + ".nef"))
								{
									fileStream4.Write(buffer, 0, (int)memoryStream4.Length);
								}
							}
						}
					}
				}
				catch
				{
				}
			}
			return folder;
		}

		/// <summary>
		/// Copies recursively and overwrites existing files. A newly created destination directory
		/// takes the source directory's attributes.
		/// </summary>
		public static void CopyDirectory(string sourceDirName, string destDirName)
		{
			if (!Directory.Exists(destDirName))
			{
				Directory.CreateDirectory(destDirName);
				File.SetAttributes(destDirName, File.GetAttributes(sourceDirName));
			}
			// A separator is appended so names concatenate correctly: destination "C:\a" becomes
			// "C:\a\", and file x.nef copies to "C:\a\x.nef".
			if (destDirName[destDirName.Length - 1] != Path.DirectorySeparatorChar)
			{
				destDirName += Path.DirectorySeparatorChar;
			}
			string[] files = Directory.GetFiles(sourceDirName);
			foreach (string text in files)
			{
				File.Copy(text, destDirName + Path.GetFileName(text), true);
			}
			foreach (string text2 in Directory.GetDirectories(sourceDirName))
			{
				MainWindow.CopyDirectory(text2, destDirName + Path.GetFileName(text2));
			}
		}

		/// <summary>
		/// Creates or truncates the file at path and serializes the object graph, using
		/// XnaSurrogateSelector for XNA types.
		/// </summary>
		public static MainWindow.WriteStreamInfo UsingWriteStream(object writeObject, string path)
		{
			FileStream fileStream = null;
			WriteStreamInfo result;
			try
			{
				fileStream = new FileStream(path, FileMode.Create);
				new BinaryFormatter { SurrogateSelector = new XnaSurrogateSelector() }.Serialize(fileStream, writeObject);
				fileStream.Close();
			}
			catch (UnauthorizedAccessException)
			{
				// An access-denied error shows the administrator message and returns its own code.
				// Any other failure closes the stream and returns Error.
				MyMessageBox.Show(window, global::Interface.Properties.Resources.message_administratorError, false);
				return WriteStreamInfo.UnauthorizedAccessException;
			}
			catch
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
				result = WriteStreamInfo.Error;
				return result;
			}
			result = WriteStreamInfo.Success;
			return result;
		}

		/// <summary>
		/// TwdNode requests are handed to TwdThumbnail.UsingReadStream. setObject is assigned only
		/// after deserialization and the cast succeed, so any failure returns false and leaves it
		/// unchanged.
		/// </summary>
		public static bool UsingReadStream<T>(string path, ref T setObject)
		{
			if (typeof(T) == typeof(TwdNode))
			{
				return TwdThumbnail.UsingReadStream<T>(path, ref setObject);
			}
			FileStream fileStream = null;
			try
			{
				fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
				setObject = (T)new BinaryFormatter
				{
					// MyDeserializationBinder controls type resolution, and the surrogate selector
					// matches the one used when writing.
					Binder = new MainWindow.MyDeserializationBinder(), SurrogateSelector = new XnaSurrogateSelector()
				}.Deserialize(fileStream);
			}
			catch
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
				return false;
			}
			fileStream.Close();
			return true;
		}

		/// <summary>
		/// Message 561 sets ResizingFlg and 562 clears it. handled is never set, so every message
		/// continues to normal processing.
		/// </summary>
		private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
		{
			switch (msg)
			{
			case 561:
				MainWindow.ResizingFlg = true;
				break;
			case 562:
				MainWindow.ResizingFlg = false;
				break;
			}
			return IntPtr.Zero;
		}

		private void AtelierBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			UC_TextBox uc_TextBox = sender as UC_TextBox;
			if (uc_TextBox == null)
			{
				return;
			}
			// Only clipboard text of 2 to 30 characters starting with "DA" is pasted. This upper
			// bound is one more than the dropped-text check allows.
			string text = Clipboard.GetText();
			if (text.Length < 2 || text.Length > 30 || text[0] != 'D' || text[1] != 'A')
			{
				return;
			}
			uc_TextBox.MainTextBox.Text = text;
		}

		private void HandToolButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The hand and foot tool handlers only forward to the static handlers of their
			// property windows.
			PropertyWindow_Hand.HandToolButtonDown(sender, e);
		}

		private void HandToolMouseMove(object sender, MouseEventArgs e)
		{
			PropertyWindow_Hand.HandToolMouseMove(sender, e);
		}

		private void HandToolButtonUp(object sender, MouseButtonEventArgs e)
		{
			PropertyWindow_Hand.HandToolButtonUp(sender, e);
		}

		private void HandSliderButtonDown(object sender, MouseButtonEventArgs e)
		{
			PropertyWindow_Hand.HandSliderButtonDown(sender, e);
		}

		private void FootToolButtonDown(object sender, MouseButtonEventArgs e)
		{
			PropertyWindow_Foot.FootToolButtonDown(sender, e);
		}

		private void FootToolMouseMove(object sender, MouseEventArgs e)
		{
			PropertyWindow_Foot.FootToolMouseMove(sender, e);
		}

		private void FootToolButtonUp(object sender, MouseButtonEventArgs e)
		{
			PropertyWindow_Foot.FootToolButtonUp(sender, e);
		}

		private void FootSliderButtonDown(object sender, MouseButtonEventArgs e)
		{
			PropertyWindow_Foot.FootSliderButtonDown(sender, e);
		}

		private void LightPositionBorder_PreviewMouseMove(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
			{
				return;
			}
			// The position is shifted so the pad centre is the origin. Points beyond the radius
			// are pulled to the rim: with radius 50, a mouse at (130,50) becomes (80,0), length
			// 80, clamped to (50,0).
			Point position = e.GetPosition(this.LightCanvas);
			position.X -= this.LightCanvas_Radius;
			position.Y -= this.LightCanvas_Radius;
			Microsoft.Xna.Framework.Vector2 value = new Microsoft.Xna.Framework.Vector2((float)position.X, (float)position.Y);
			if (value.Length() > this.LightCanvas_Radius)
			{
				value = Microsoft.Xna.Framework.Vector2.Normalize(value) * (float)this.LightCanvas_Radius;
				position.X = (double)value.X;
				position.Y = (double)value.Y;
			}
			Canvas.SetLeft(this.Light1PositionEffect, position.X);
			Canvas.SetTop(this.Light1PositionEffect, position.Y);
			this.SetMainLightDir(position.X, position.Y);
			// The mouse is captured on the first pressed move, so dragging keeps updating after
			// the pointer leaves the border.
			if (!this.LightPositionBorder.IsMouseCaptured)
			{
				this.LightPositionBorder.CaptureMouse();
			}
		}

		private void LightPositionBorder_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// The light direction is written to Settings on each move but saved to disk only here,
			// when the button is released.
			Settings.Default.Save();
			this.LightPositionBorder.ReleaseMouseCapture();
		}

		/// <summary>
		/// y is 1 minus the distance from the centre over the radius. The centre gives (0,1,0), and
		/// the rim gives a horizontal direction, e.g. radius 50 with x=30 and z=40 gives
		/// (0.6,0,0.8). LightReverseFlg flips the sign of y.
		/// </summary>
		private void SetMainLightDir(double x, double z)
		{
			float num = 1f - (float)(Math.Sqrt(x * x + z * z) / (double)this.LightCanvas_Radius);
			if (MainWindow.window.LightReverseFlg)
			{
				num *= -1f;
			}
			Settings.Default.MainLightDir = Microsoft.Xna.Framework.Vector3.Normalize(new Microsoft.Xna.Framework.Vector3((float)(x / (double)this.LightCanvas_Radius), num, (float)(z / (double)this.LightCanvas_Radius)));
		}

		/// <summary>
		/// Nothing happens when the shortcut list is empty or a plain TextBox has focus; the check
		/// compares exact types, so subclasses are not skipped. Otherwise the key-up is marked
		/// handled even if no shortcut matches.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
			base.OnKeyUp(e);
			if (KeyConfig.shortCutList != null && KeyConfig.shortCutList.Count != 0)
			{
				if (Keyboard.FocusedElement != null && Keyboard.FocusedElement.GetType() == typeof(TextBox))
				{
					return;
				}
				e.Handled = true;
				bool flag = false;
				ModifierKeys modifierKeys = Keyboard.Modifiers;
				Key key = e.Key;
				Key systemKey = e.SystemKey;
				foreach (KeyValuePair<string, MyShortCutKey> keyValuePair in KeyConfig.shortCutList)
				{
					MyKeyPair keys = keyValuePair.Value.Keys;
					// Each shortcut has two optional bindings, each enabled by its own flag. The
					// first match runs its command. A second match shows the conflict message for
					// 3000 ms and stops, so at most one command runs per key-up.
					if ((keys.flg1 && keys.key1.Check(key, systemKey, modifierKeys)) || (keys.flg2 && keys.key2.Check(key, systemKey, modifierKeys)))
					{
						if (flag)
						{
							TitleText.SetBlinkText(global::Interface.Properties.Resources.message_shortcutKeyConflict, 3000);
							break;
						}
						keyValuePair.Value.command.Execute();
						flag = true;
					}
				}
				// Escape counts whether it arrives as a normal or a system key. It turns the
				// silhouette off and leaves topmost mode.
				if (Key.Escape == ((e.Key == Key.System) ? e.SystemKey : e.Key))
				{
					EffectAdmin.SetSilhouetteFlg(false);
					if (base.Topmost)
					{
						ChangeTopMost(false);
					}
				}
			}
		}

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			// The mouse-button swap setting is re-read on each activation, so a change made in the
			// system settings takes effect when the window returns.
			MainWindow.SystemParametersSwapButtons = SystemParameters.SwapButtons;
		}
	}
}
