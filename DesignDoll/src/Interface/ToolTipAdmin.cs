/*
 * Loads tooltip texts once from the embedded Shift-JIS resource Interface.Properties.ToolTip.txt
 * into a dictionary keyed by number. It then returns the Japanese or English text for a requested
 * number. The resource is read line by line: a "No:" line starts a new entry, while "Jp:" and
 * "En:" choose which text the following lines are appended to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;

namespace Interface
{
    public class ToolTipAdmin
    {
        public class ToolTipNode
        {
            public string Jp;
            public string En;

            public ToolTipNode(string jp, string en)
            {
                Jp = jp.TrimEnd('\n');
                En = en.TrimEnd('\n');
            }
        }

        /// <summary>
        /// Null until the first GetToolTip call fills it; later calls only look entries up.
        /// </summary>
        private static Dictionary<int, ToolTipNode> ToolTipList;

        public string this[int i]
        {
            get
            {
                return GetToolTip(i);
            }
        }

        public static string GetToolTip(int index)
        {
            if (ToolTipList == null)
            {
                ToolTipList = new Dictionary<int, ToolTipNode>();

                Assembly myAssembly = Assembly.GetExecutingAssembly();
                using (StreamReader r = new StreamReader(myAssembly.GetManifestResourceStream("Interface.Properties.ToolTip.txt"), Encoding.GetEncoding("shift_jis")))
                {
                    int no = -1;
                    int readFlg = -1;
                    string Jp = "";
                    string En = "";

                    while (r.Peek() >= 0)
                    {
                        string line = r.ReadLine();
                        // Full-width spaces become ordinary spaces before trailing spaces are
                        // trimmed, so a line of only full-width spaces ends up empty.
                        line = line.Replace('　', ' ');
                        line = line.TrimEnd(' ');
                        // Only the first three characters pick the case; anything after "Jp:" or
                        // "En:" on the same line is ignored, and blank lines are kept as empty
                        // text lines.
                        switch (line.Substring(0, Math.Min(line.Length, 3)))
                        {
                            case "No:":
                                // The entry read so far is stored when the next number appears; a
                                // repeated number makes Dictionary.Add throw.
                                if (no != -1)
                                {
                                    ToolTipList.Add(no, new ToolTipNode(Jp, En));
                                    Jp = "";
                                    En = "";
                                }

                                // int.Parse accepts leading spaces, so "No: 128" gives 128.
                                no = int.Parse(line.Substring(3, line.Length - 3));
                                readFlg = 0;
                                break;
                            case "Jp:":
                                readFlg = 1;
                                break;
                            case "En:":
                                readFlg = 2;
                                break;
                            default:
                                if (readFlg == 1)
                                {
                                    Jp += line + "\n";
                                }
                                else if (readFlg == 2)
                                {
                                    En += line + "\n";
                                }
                                break;
                        }
                    }
                    // The last entry has no following "No:" line and is stored here; an empty
                    // resource would store key -1 with empty texts.
                    ToolTipList.Add(no, new ToolTipNode(Jp, En));
                }
            }

            // Japanese is used for a ja-JP install or when ToolTipDebugMode is on. Empty text
            // gives null, and a number not in the resource throws KeyNotFoundException.
            if (Interface.Properties.Resources.InstallCulture == "ja-JP" || Properties.Settings.Default.ToolTipDebugMode)
            {
                if (ToolTipList[index].Jp == "") return null;
                return ToolTipList[index].Jp;
            }
            else
            {
                if (ToolTipList[index].En == "") return null;
                return ToolTipList[index].En;
            }
        }
    }
}
