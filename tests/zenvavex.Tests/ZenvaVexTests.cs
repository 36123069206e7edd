/*
 * Drives the ZenvaVex form end to end. It reads private fields and methods by reflection, clicks
 * buttons, and answers modal dialogs with a polling Windows Forms timer armed before the click
 * that blocks. Tests run one at a time because they share the open-forms list and the PDF output
 * folder. Printing is checked by waiting for a new PDF and reading its text back page by page.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zenvavex.Tests
{
    public class ZenvaVexTests
    {
        /// <summary>
        /// Includes Static so the same flags find the private static Main as well as instance
        /// members.
        /// </summary>
        const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        static T Field<T>(object o, string name)
        {
            // GetField returns null for an unknown name, so a renamed field fails here with a
            // NullReferenceException.
            return (T)o.GetType().GetField(name, Private).GetValue(o);
        }

        static Control Find(Control c, Func<Control, bool> match)
        {
            // Searches depth-first, parent before children, and returns null when nothing in the
            // tree matches.
            if (match(c)) return c;
            foreach (Control child in c.Controls)
            {
                Control found = Find(child, match);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Acts on the first open form that matches, once it shows.</summary>
        static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
            // Ticks run on the UI thread only while a message loop pumps, such as inside
            // ShowDialog or Application.Run. With no match the timer keeps polling.
            t.Interval = 300;
            t.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(match);
                if (f == null) return;
                // Stopped before act, because act may block in a nested message loop during which
                // further ticks would run it again.
                t.Stop();
                act(f);
            };
            t.Start();
        }

        static void AnswerDialog(string button)
        {
            // Picks the first modal open form and clicks the button whose text matches exactly.
            // The cast throws if no button matches.
            WhenShown(f => f.Modal, d => ((Button)Find(d, c => c is Button && c.Text == button)).PerformClick());
        }

        static ZenvaVex Open(string dir)
        {
            ZenvaVex form = new ZenvaVex();
            form.Show();
            Field<FolderBrowserDialog>(form, "folderBrowserDialog1").SelectedPath = dir;
            // Armed first because the click below blocks in the modal dialog until the timer
            // answers it.
            AnswerDialog("OK");
            Field<Button>(form, "button1").PerformClick();
            return form;
        }

        static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void MainOpensTheForm()
        {
            string text = null;
            Icon icon = null;
            string[] controls = null;
            // Registered before Main runs, since Main blocks in the form's message loop. Closing
            // the form from the tick lets Main return.
            WhenShown(f => f is ZenvaVex, shown =>
            {
                text = shown.Text;
                icon = shown.Icon;
                // Each control becomes its type name, a space and its text, so the list box with
                // empty text shows as "CheckedListBox ".
                controls = shown.Controls.Cast<Control>().Select(c => c.GetType().Name + " " + c.Text).ToArray();
                shown.Close();
            });
            typeof(ZenvaVex).Assembly.GetType("zenvavex.Program").GetMethod("Main", Private).Invoke(null, null);
            Assert.Equal("ZenvaVexer", text);
            Assert.Equal(16, icon.Width);
            Assert.Contains("CheckedListBox ", controls);
            foreach (string button in new[] { "Pick directory", "Check All", "Clear All", "Print..." })
                Assert.Contains("Button " + button, controls);
        }

        [Fact]
        public void PickDirectoryListsPuzzlesCheckedAndCancelKeepsTheList()
        {
            string dir = NewDir();
            PuzFile.Write(dir, "a.puz", "A");
            PuzFile.Write(dir, "b.puz", "B");
            File.WriteAllText(Path.Combine(dir, "notes.txt"), "not a puzzle");
            using (ZenvaVex form = Open(dir))
            {
                CheckedListBox list = Field<CheckedListBox>(form, "checkedListBox1");
                Assert.Equal(new[] { "a.puz", "b.puz" },
                    list.Items.Cast<FileInfo>().Select(f => f.Name).OrderBy(n => n));
                Assert.Equal(2, list.CheckedItems.Count);

                PuzFile.Write(dir, "c.puz", "C");
                // c.puz is added before a cancelled pick, so a list still holding two items shows
                // that Cancel keeps the earlier listing.
                AnswerDialog("Cancel");
                Field<Button>(form, "button1").PerformClick();
                Assert.Equal(2, list.Items.Count);
            }
        }

        [Fact]
        public void CheckAllAndClearAll()
        {
            string dir = NewDir();
            PuzFile.Write(dir, "a.puz", "A");
            PuzFile.Write(dir, "b.puz", "B");
            using (ZenvaVex form = Open(dir))
            {
                CheckedListBox list = Field<CheckedListBox>(form, "checkedListBox1");
                Field<Button>(form, "button4").PerformClick();
                Assert.Empty(list.CheckedItems);
                list.SetItemChecked(1, true);
                Field<Button>(form, "button3").PerformClick();
                Assert.Equal(2, list.CheckedItems.Count);
            }
        }

        [Fact]
        public void PrintsCheckedPuzzlesTwoToALandscapePage()
        {
            string dir = NewDir();
            foreach (string title in new[] { "Mini One", "Mini Two", "Mini Skip", "Mini Three" })
                PuzFile.Write(dir, title + ".puz", title);
            // New PDFs are looked for under $HOME/PDF. Files already there are recorded so earlier
            // output is not taken for this run's.
            string pdfs = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(pdfs);
            string[] before = Directory.GetFiles(pdfs, "*.pdf");
            string[] printed;
            using (ZenvaVex form = Open(dir))
            {
                CheckedListBox list = Field<CheckedListBox>(form, "checkedListBox1");
                list.SetItemChecked(list.Items.Cast<FileInfo>().ToList().FindIndex(f => f.Name == "Mini Skip.puz"), false);
                printed = list.CheckedItems.Cast<FileInfo>().Select(f => Path.GetFileNameWithoutExtension(f.Name)).ToArray();
                AnswerDialog("OK");
                Field<Button>(form, "button2").PerformClick();
            }

            string pdf = null;
            // Polls for up to 60 seconds: 120 tries, half a second apart.
            for (int i = 0; i < 120 && pdf == null; ++i)
            {
                Thread.Sleep(500);
                pdf = Directory.GetFiles(pdfs, "*.pdf").Except(before).FirstOrDefault();
            }
            Assert.NotNull(pdf);
            // cups-pdf may still be writing the file: wait until its size holds.
            long size = -1;
            for (int i = 0; i < 30; ++i)
            {
                Thread.Sleep(1000);
                long now = new FileInfo(pdf).Length;
                if (now > 0 && now == size) break;
                size = now;
            }
            Process p = Process.Start(new ProcessStartInfo("pdftotext", "-layout \"" + pdf + "\" -")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // pdftotext ends each page with a form feed, so the trailing one is trimmed first to
            // keep the split from yielding an empty last page.
            string[] pages = p.StandardOutput.ReadToEnd().TrimEnd('\f').Split('\f');
            p.WaitForExit();

            Assert.Equal(2, pages.Length);
            // Titles are used as a regex. The first two titles share a line on page one, and the
            // third title and the clues fill page two.
            Assert.Matches(printed[0] + " +" + printed[1], pages[0]);
            Assert.Contains(printed[2], pages[1]);
            Assert.DoesNotContain("Mini Skip", string.Concat(pages));
            foreach (string clue in new[] { "ACROSS", "1 Pet", "3 Bend", "DOWN", "1 Taxi", "2 Tug" })
                Assert.Contains(clue, pages[1]);
        }

        [Fact]
        public void WrapsCluesToTheColumnAndMovesOnPastTheFoot()
        {
            MethodInfo printClue = typeof(ZenvaVex).GetMethod("PrintClue", Private);
            using (ZenvaVex form = new ZenvaVex())
            using (Bitmap b = new Bitmap(200, 200))
            using (Graphics g = Graphics.FromImage(b))
            {
                Func<int, string, int> print = (y, clue) =>
                {
                    // The arguments are graphics, y, an int and the clue. y is passed by
                    // reference, and Invoke writes its new value back into args[1].
                    object[] args = { g, y, 1, clue };
                    printClue.Invoke(form, args);
                    return (int)args[1];
                };
                // From y 0, a one-line clue ends at 15 and each further line adds 11. Leading
                // spaces still fit on one line.
                Assert.Equal(4 + 11, print(0, "  Pet"));
                Assert.True(print(0, "A clue that runs on far past the width of one narrow column") > 4 + 2 * 11);
                // A single word wider than the column is not broken, so it takes one line, and a
                // following word wraps to a second.
                Assert.Equal(4 + 11, print(0, "Pneumonoultramicroscopicsilicovolcanoconiosis"));
                Assert.Equal(4 + 2 * 11, print(0, "Pneumonoultramicroscopicsilicovolcanoconiosis x"));

                // Starting at 700, past the column foot, the clue moves on: y comes back as 352
                // and the private x is 120.
                Assert.Equal(16 * 22, print(700, "Pet"));
                Assert.Equal(120, Field<int>(form, "x"));
            }
        }
    }
}
