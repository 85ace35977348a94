/*
 * Tests run the parser end to end. Each test makes a fresh random temp folder, runs a
 * ValnorexParser built from "2" and that folder behind a shown ProgressDialog, and reads back the
 * XML files it writes. The first test starts the work through the dialog's button, waits on the
 * file system and then pumps Windows messages until the label reads Complete. The other tests call
 * process directly with the dialog. Between them they check each diagram's nesting codes,
 * per-device intensities and user id, the ordered events of two diagrams, and that a second run
 * into the same folder adds files beside the first ones.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace XMLBuilder.Tests
{
    public class ValnorexParserTests
    {
        /// <summary>
        /// Only builds a random path under the temp folder and does not create it, so no test can
        /// see files left by another.
        /// </summary>
        private static string newFolder()
        {
            return Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        }

        /// <summary>
        /// The dialog is shown before process so the parser reports to a live form, and it is
        /// disposed afterwards; the work runs on the test thread instead of through the button.
        /// </summary>
        private static void run(string folder)
        {
            ValnorexParser parser = new ValnorexParser("2", folder);
            using (ProgressDialog dialog = new ProgressDialog(parser))
            {
                dialog.Show();
                parser.process(dialog);
            }
        }

        /// <summary>
        /// Turns each child of every interactions element into "name attr=value ..." in document
        /// order, so a whole event sequence compares as one string array.
        /// </summary>
        private static string[] events(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectNodes("//interactions/*").Cast<XmlElement>()
                .Select(e => e.Name + " " + string.Join(" ", e.Attributes.Cast<XmlAttribute>().Select(a => a.Name + "=" + a.Value)))
                .ToArray();
        }

        [Fact]
        public void StartWritesTheDiagramsAndOkCloses()
        {
            string folder = newFolder();
            ProgressDialog dialog = new ProgressDialog(new ValnorexParser("2", folder));
            dialog.Show();
            // Before any run, clicking the button starts processing; the same button later reads
            // OK and closes the dialog.
            dialog.cancel.PerformClick();
            DateTime end = DateTime.Now.AddSeconds(30);
            // the diagrams are written while the dialog's own thread only waits
            while (!File.Exists(Path.Combine(folder, "valnorex3.xml")) && DateTime.Now < end)
                Thread.Sleep(10);
            // Both loops share one 30-second deadline, so a hang ends in failed assertions instead
            // of blocking the test run.
            while (dialog.LabelText != "Complete" && DateTime.Now < end)
                Application.DoEvents();

            Assert.Equal("Complete", dialog.LabelText);
            // Exactly four diagrams numbered from 0, and nothing else in the folder.
            Assert.Equal(new[] { "valnorex0.xml", "valnorex1.xml", "valnorex2.xml", "valnorex3.xml" },
                Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray());
            Assert.Equal("OK", dialog.cancel.Text);
            dialog.cancel.PerformClick();
            // A click on OK disposes the form rather than just hiding it.
            Assert.True(dialog.IsDisposed);
        }

        [Fact]
        public void CodesGiveTheNestingDevicesAndUser()
        {
            string folder = newFolder();
            run(folder);

            // Each row holds the three element names nested under category, then the mouse and
            // control start_intensity values and the user id, all compared as attribute strings.
            string[][] expected =
            {
                new[] { "alternation", "springonce", "marking", "6", "4", "3" },
                new[] { "repetition", "once", "lagoon", "2", "2", "12" },
                new[] { "baseline", "persists", "lagoon", "4", "0", "7" },
                new[] { "baseline", "springboard", "marking", "1", "1", "5" },
            };
            for (int i = 0; i < expected.Length; i++)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(Path.Combine(folder, "valnorex" + i + ".xml"));
                // For example, row 1 gives /command_diagram/category/repetition/once/lagoon.
                string codes = "/command_diagram/category/" + expected[i][0] + "/" + expected[i][1] + "/" + expected[i][2];
                Assert.Equal(expected[i][3], doc.SelectSingleNode(codes + "/devices/mouse/@start_intensity").Value);
                Assert.Equal(expected[i][4], doc.SelectSingleNode(codes + "/devices/control/@start_intensity").Value);
                Assert.Equal(expected[i][5], doc.SelectSingleNode(codes + "/user/@id").Value);
            }
        }

        [Fact]
        public void EventsAreWrittenWithTheTimeAtTheirPlace()
        {
            string folder = newFolder();
            run(folder);

            // The command_event shares time 1250 with the special event just before it, and each
            // positive tension_change is later undone by the matching negative value on the same
            // device.
            Assert.Equal(new[]
            {
                "special_event time=150 text=Trial Start error=False device=mouse",
                "special_event time=320 text=Start Clicked error=False device=mouse",
                "special_event time=410 text=Show Menu error=False device=mouse",
                "tension_change time=900 scope=task value=1 device=mouse",
                "special_event time=1250 text=Mode Selected error=False device=mouse",
                "command_event type=Marking time=1250 device=mouse",
                "tension_change time=1400 scope=task value=-1 device=mouse",
                "tension_change time=1600 scope=task value=2 device=control",
                "tension_change time=1750 scope=task value=-2 device=control",
            }, events(Path.Combine(folder, "valnorex0.xml")));
        }

        [Fact]
        public void LagoonPressBeforeAModeIsCommandScopeUpToItsRelease()
        {
            string folder = newFolder();
            run(folder);

            // The press at 230 keeps command scope until its release at 640, and later presses are
            // task scoped; both error events carry error=True.
            Assert.Equal(new[]
            {
                "special_event time=100 text=Trial Start error=False device=mouse",
                "tension_change time=230 scope=command value=1 device=mouse",
                "special_event time=370 text=Show Menu error=False device=mouse",
                "special_event time=520 text=Wrong Mode error=True device=mouse",
                "command_event type=Marking time=520 device=mouse",
                "tension_change time=640 scope=command value=-1 device=mouse",
                "special_event time=810 text=Didn't contain Centre error=True device=mouse",
                "tension_change time=960 scope=task value=1 device=mouse",
                "tension_change time=1080 scope=task value=2 device=control",
                "tension_change time=1190 scope=task value=-2 device=control",
                "tension_change time=1330 scope=task value=-1 device=mouse",
            }, events(Path.Combine(folder, "valnorex1.xml")));
        }

        [Fact]
        public void SecondRunKeepsTheFirstFilesAndNamesItsOwnByCodes()
        {
            string folder = newFolder();
            run(folder);
            string first = File.ReadAllText(Path.Combine(folder, "valnorex0.xml"));
            run(folder);

            // valnorex0 must be unchanged after the second run; the new files carry the three
            // codes as a prefix, e.g. marking, alternation, springonce for diagram 0, giving 4 + 4
            // = 8 files.
            Assert.Equal(first, File.ReadAllText(Path.Combine(folder, "valnorex0.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "markingalternationspringoncevalnorex0.xml")));
            Assert.True(File.Exists(Path.Combine(folder, "lagoonbaselinepersistsvalnorex2.xml")));
            Assert.Equal(8, Directory.GetFiles(folder).Length);
        }
    }
}
