/*
 * Turns an embedded tab-separated pattern resource into XML files in a destination folder, one per
 * qualifying line. process runs on the dialog's worker thread. It splits the resource into lines
 * and classifies each pattern code by letter into task, behavior and menu. It then hands each line
 * to createFile and posts progress to the dialog's UI thread with BeginInvoke. createFile reads
 * two start digits, trims the code and decides whether a file is written. writeXml then walks the
 * remaining characters and emits one event per recognised character, taking its time from the same
 * position.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Xml;


namespace XMLBuilder
{
    public class ValnorexParser
    {
        /// <summary>
        /// Read to the end and closed by the first process call, so process works once per
        /// instance.
        /// </summary>
        private StringReader reader;
        private string directory;
        private string hands;

        /// <summary>
        /// Per-behavior counts of lines that are both marking menu and alternation task,
        /// incremented in process.
        /// </summary>
        private int alternation_once_m = 0;
        private int alternation_so_m = 0;
        private int alternation_sb_m = 0;
        private int alternation_per_m = 0;

        /// <summary>
        /// Creates destDir if it is missing and loads the whole pattern resource into a reader.
        /// </summary>
        public ValnorexParser(string numHands, string destDir)
        {
            directory = destDir;
            if(!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            
            reader = new StringReader(Properties.Resources.ValnorexPatterns);
            hands = numHands;
        }

        public delegate void processData(ProgressDialog dialog);

        public void process(ProgressDialog dialog)
        {
            string str = reader.ReadToEnd();
            reader.Close();
            
            // The split is on '\n' only, so each line may keep a trailing '\r'.
            string[] patternStrs = str.Split('\n');
            // The maximum counts every line, blank ones included, because the loop increments once
            // per line. The bar ends exactly at Maximum.
            dialog.BeginInvoke(new MethodInvoker(delegate
            {
                dialog.ProgressBar.Minimum = 0;
                dialog.ProgressBar.Maximum = patternStrs.Length;
            }));
            // Declared outside the loop, so a line whose code has none of a group's letters keeps
            // the previous line's value.
            string task = null, menu = null, behavior = null;
            int[] times = null;
            string userID = null;
            int index = 0;
            bool outlier = false;
            foreach (string line in patternStrs)
            {
                if (line != null && !line.Equals(""))
                {
                    // Column 0 is the pattern code and column 1 yields the user id from its first
                    // run of digits. Columns 2 onward are integer times, so times[i] is temp[i+2].
                    // A 6-column line gives 4 times.
                    string[] temp = line.Split('\t');
                    userID = new Regex("[0-9]+").Match(temp[1]).Value;                   
                    times = new int[temp.Length-2];
                    for(int i = 0, j = 2; i < times.Length; i++, j++)
                    {
                        temp[j].Replace("\r","");
                        // int.Parse with the default style accepts trailing whitespace, so a '\r'
                        // left on the last column still parses.
                        times[i] = int.Parse(temp[j]);                        
                    }

                    string patternStr = temp[0];

                    // The first matching letter wins. A code containing both "g" and "o" becomes
                    // springonce.
                    if(patternStr.Contains("g"))
                        behavior = "springonce";
                    else if(patternStr.Contains("o"))
                        behavior = "once";
                    else if(patternStr.Contains("p"))
                        behavior = "persists";
                    else if(patternStr.Contains("b"))
                        behavior = "springboard";                    
                    
                    if (patternStr.Contains("a"))
                            task = "alternation";
                    else if( patternStr.Contains("i"))
                            task = "baseline";
                    else if ( patternStr.Contains("n"))
                            task = "repetition";                                        
                      
                    if (patternStr.Contains("m"))
                            menu = "marking";
                    else if(patternStr.Contains("l"))
                            menu = "lagoon";

                    if (menu.Equals("marking") && task.Equals("alternation"))
                    { 
                        if (behavior.Equals("springboard"))
                        {
                            alternation_sb_m++;
                        }
                        else if (behavior.Equals("once"))
                        {
                            alternation_once_m++;
                        }
                        else if (behavior.Equals("persists"))
                        {
                            alternation_per_m++;
                        }
                        else if (behavior.Equals("springonce"))
                        {                           
                            alternation_so_m++;
                        }
                    }

                   // index counts non-empty lines and names the file. It advances even when
                   // createFile writes nothing, so file numbers can have gaps.
                   createFile(patternStr, index, task, menu,behavior, times, outlier, userID);                    
                    index++;                   
                }   
                // Posted for every line, blank or not, to match the Maximum set above.
                dialog.BeginInvoke(new MethodInvoker(delegate
                {
                    dialog.ProgressBar.Increment(1);
                }));
            }

            // Because the dialog's thread is still set, clicking the renamed "OK" button closes
            // the dialog.
            dialog.BeginInvoke(new MethodInvoker(delegate
            {
                dialog.LabelText = "Complete";
                dialog.cancel.Text = "OK";
            }));
        }

        private void createFile(string patternStr, int index,  string task, string menu, string behavior, int[] times, bool outlier, string userID)
        {
            string dest = directory;
            int mouseStart = 0;
            int controlStart = 0;
            // The first digit in the code and the one after it are the control and mouse start
            // intensities. Everything from three characters before that digit onward is dropped,
            // so the first digit must be at index 3 or later.
            Regex regex = new Regex("[0-9]");            
            Match match = regex.Match(patternStr);
            int dLoc = match.Index;
                                                
            controlStart = int.Parse(patternStr.Substring(dLoc,1));
            mouseStart = int.Parse(patternStr.Substring(dLoc+1,1));                                
            patternStr = patternStr.Remove(dLoc-3);
                              
            // For example, with the first digit at index 10, index 10 gives control and index 11
            // gives mouse. Remove(7) keeps indices 0–6, and a file is written only if the first
            // 'f' is at index 6, the last kept character. Other lines are skipped silently.
            if (patternStr.IndexOf("f") == dLoc - 4)
            {
                dest = dest + Path.DirectorySeparatorChar + "valnorex" + index + ".xml";            
                writeXml(patternStr, menu, task, behavior, times, dest, mouseStart, controlStart, outlier, userID);                
            }
        }
                
        private void writeXml(string patternStr, string menuType, string task, string behavior, int[] times, string fileDest, int mouseStart, int controlStart, bool outlier, string userID) 
        {            
            // If the name is taken, the last path segment gets menu+task+behavior as a prefix. For
            // example, valnorex3.xml becomes markingalternationoncevalnorex3.xml, and the path is
            // rejoined with the separator.
            if (File.Exists(fileDest))
            {
                string[] temp = fileDest.Split(Path.DirectorySeparatorChar);
                temp[temp.Length-1] = temp[temp.Length-1].Insert(0, menuType+task+behavior);
                fileDest = temp[0];
                for (int i = 1; i < temp.Length; i++)
                {
                    fileDest = fileDest + Path.DirectorySeparatorChar + temp[i];
                }
            }

            XmlTextWriter writer = new XmlTextWriter(fileDest, Encoding.ASCII);
            writer.Indentation = 4;
            writer.Formatting = Formatting.Indented;
            
            char[] seq = patternStr.ToCharArray();
            
            // Five nested elements are opened: command_diagram, category, then elements named
            // after task, behavior and menu. Together with user, that makes the six closed at the
            // end.
            writer.WriteStartElement("command_diagram");
            writer.WriteStartElement("category");
            writer.WriteStartElement(task);
            writer.WriteStartElement(behavior);
            writer.WriteStartElement(menuType);
            
            writer.WriteStartElement("devices");
            writer.WriteStartElement("mouse");
            writer.WriteAttributeString("primary", true.ToString());
            writer.WriteAttributeString("hand", "dominant");
            writer.WriteAttributeString("color", "DarkMagenta");
            // The mouse intensity is written one above the parsed digit, while control is written
            // as parsed. Digits "12" give control 1 and mouse 3.
            mouseStart++;
            writer.WriteAttributeString("start_intensity", mouseStart.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("control");
            writer.WriteAttributeString("hand", "non_dominant");
            writer.WriteAttributeString("color", "Blue");
            writer.WriteAttributeString("start_intensity", controlStart.ToString());
            writer.WriteEndElement();
            
            writer.WriteEndElement();

            // user stays open, and every event in the loop below is written inside it.
            writer.WriteStartElement("user");
            writer.WriteAttributeString("id", userID);            

            //assuming we're using a mouse when doing tasks
            string scope = "task";
            
            // Each character uses times[n] from its own position in the trimmed code. Characters
            // without a case still use up a position.
            for (int n = 0; n < seq.Length; n++)
            {                                                
                //start interactions
                switch (seq[n])
                {
                    // 's' opens interactions. 'f' closes whatever element is innermost, so each
                    // 'f' pairs with an earlier 's'.
                    case 's':  
                        writer.WriteStartElement("interactions");
                        break;
                    case 'f': 
                        writer.WriteEndElement();
                        break;
                    // In lagoon menus, a 't' or 'w' before the next 'd' or 'f' switches scope to
                    // "command" for this press. Scope then stays "command" until a 'u' resets it
                    // to "task".
                    case 'd':
                        int j = n+1;
                        bool check = false;
                        if (menuType.Equals("lagoon"))
                        {
                            for (; seq[j] != 'd' && seq[j] != 'f'; j++)
                            {
                                if (seq[j] == 't' || seq[j] == 'w')
                                    check = true;
                            }
                        }

                        if (check)
                            scope = "command";

                        // Mouse press and release ('d' and 'u') give +1 and -1. Control ('c' and
                        // 'v') gives +2 and -2, always with task scope.
                        writeTensionChange(writer, "tension_change", times[n], "mouse", scope, 1);
                        break;
                    case 'c':
                        writeTensionChange(writer, "tension_change", times[n], "control", "task", 2);
                        break;
                    case 'u':
                        writeTensionChange(writer, "tension_change", times[n], "mouse", scope, -1);
                        scope = "task";
                        break;
                    case 'v':
                        writeTensionChange(writer, "tension_change", times[n], "control", "task", -2);
                        break;
                    case 'w':
                        // 'w' and 't' both add a Marking command at the same time as their special
                        // event. Only 'w' is flagged as an error.
                        writeSpecialEvent(writer, times[n], "Wrong Mode", true, "mouse");
                        writeCommand(writer, times[n], CommandType.Marking, "mouse");
                        break;
                    case 'r':
                        writeSpecialEvent(writer, times[n], "Didn't contain Centre", true, "mouse");
                        break;
                    case 't':
                        writeSpecialEvent(writer, times[n], "Mode Selected", false, "mouse");
                        writeCommand(writer, times[n], CommandType.Marking, "mouse");
                        break;
                    case 'k':
                        writeSpecialEvent(writer, times[n], "Show Menu", false, "mouse");
                        break;
                    case 'y':
                        writeSpecialEvent(writer, times[n], "Start Clicked", false, "mouse");
                        break;
                    case 'x':
                        writeSpecialEvent(writer, times[n], "Trial Start", false, "mouse");
                        break;
                }                
            }                  
            // These six ends close user, menu, behavior, task, category and command_diagram, in
            // that order.
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.Flush();
            writer.Close();            
        }

        /// <summary>
        /// Writes one two_hand_event element with a time and both device names.
        /// </summary>
        private void writeTwoHandEvent(XmlTextWriter writer, int time, string dominant, string nonDominant)
        {
            writer.WriteStartElement("two_hand_event");
            writer.WriteAttributeString("time", time.ToString());
            writer.WriteAttributeString("dominant_device", dominant);
            writer.WriteAttributeString("non_dominant_device", nonDominant);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The element name comes from incOrDec; callers in process pass "tension_change". The
        /// value is signed.
        /// </summary>
        private void writeTensionChange(XmlTextWriter writer, string incOrDec, int time, string device, string scope, int value)
        {           
            writer.WriteStartElement(incOrDec);
            writer.WriteAttributeString("time", time.ToString());
            writer.WriteAttributeString("scope", scope);
            writer.WriteAttributeString("value", value.ToString());
            writer.WriteAttributeString("device", device);
            writer.WriteEndElement();
        }        

        /// <summary>
        /// error is written as the bool's ToString text, "True" or "False".
        /// </summary>
        private void writeSpecialEvent(XmlTextWriter writer, int time, string text, bool error, string device)
        {
            writer.WriteStartElement("special_event");
            writer.WriteAttributeString("time", time.ToString());
            writer.WriteAttributeString("text", text);
            writer.WriteAttributeString("error", error.ToString());
            writer.WriteAttributeString("device", device);
            writer.WriteEndElement();
        }

        /// <summary>
        /// The type is written as the enum member name, for example "Marking".
        /// </summary>
        private void writeCommand(XmlTextWriter writer, int time, CommandType type, string device)
        {
            writer.WriteStartElement("command_event");
            writer.WriteAttributeString("type", type.ToString());
            writer.WriteAttributeString("time", time.ToString());
            writer.WriteAttributeString("device", device);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Rounds each time to the nearest multiple of 50 into a new array, leaving the input
        /// untouched. A remainder of 25 rounds up. 124 has remainder 24 and becomes 100, while 125
        /// has remainder 25 and becomes 150.
        /// </summary>
        private int[] roundTimes(int[] times)
        {
            int i;
            int[] temp = new int[times.Length];
            for (int j = 0; j < times.Length; j++)                                  
            {
                i = times[j] % 50;
                if (i < 25)
                    temp[j] = times[j] - i;
                else
                    temp[j] = times[j] + (50-i);                
            }
            return temp;
        }

        /// <summary>
        /// Writes 21 entries with x values 0, 5, …, 100 and y values from data[0..20], so data
        /// needs at least 21 elements.
        /// </summary>
        private void processSpeedData(float[]data, XmlTextWriter writer, string device)
        {            
            writer.WriteStartElement("max_speed_distribution");            
            writer.WriteAttributeString("device", device);            
            
            for (int i = 0; i < 21; i++)
            {                
                string x = "" + (i*5);
                writer.WriteStartElement("data_entry");
                writer.WriteAttributeString("x_value", x);
                writer.WriteAttributeString("y_value", data[i].ToString());
                writer.WriteEndElement();
            }     
            writer.WriteEndElement();
        }        
    }

    /// <summary>
    /// Member names appear verbatim in command_event type attributes.
    /// </summary>
    public enum CommandType { Marking, Pointing, Gesture, Mental, Visual, Homing, Crossing, TimeOut }
}
