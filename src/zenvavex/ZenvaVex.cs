/*
 * Windows Forms tool that lists the .puz files in a chosen folder and prints the checked ones two
 * per landscape page, each with title, author, grid and wrapped clue columns. Picking a folder
 * fills checkedListBox1 with FileInfo items. Print sets up a PrintDocument whose PrintPage handler
 * loads puzzles one at a time through puzParser, advancing puzzleIndex. The drawing methods share
 * the current puzzle in puz and a clue cursor in x and y, which PrintHeader resets before each
 * puzzle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using cyvonex;

namespace zenvavex
{
    public class ZenvaVex : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.CheckedListBox checkedListBox1;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.Button button4;
        private System.Windows.Forms.Label label1;

        cyvonex.puzParser puz;
        /// <summary>
        /// Next CheckedItems position to load; set to 0 before each print job and advanced by
        /// LoadNextPuzzle.
        /// </summary>
        int puzzleIndex;
        /// <summary>
        /// Horizontal offset derived from the paper width: a width of 850 gives 425 + 20 = 445, and
        /// the page handler adds colWidth + 3 to reach 568 for the right-hand puzzle.
        /// </summary>
        int halfPageWidth;
        /// <summary>
        /// Also sets where clues resume after a column break: 16 * 22 = 352, just below a grid of
        /// up to 16 rows.
        /// </summary>
        int cellSize = 22;
        /// <summary>
        /// The grid is drawn one clue column plus 5 units to the right of the first clue column.
        /// </summary>
        int colWidth = 120;
        /// <summary>
        /// Space left of the clue text for its number; text wraps within colWidth - clueNumberWidth
        /// = 103 units.
        /// </summary>
        int clueNumberWidth = 17;

        Font fontClueNumbers = new Font("Arial", 6.5f, FontStyle.Bold);
        Font fontClues = new Font("Georgia", 8);
        Brush brushB = new SolidBrush(Color.Black);
        Brush brushW = new SolidBrush(Color.White);
        Brush brushR = new SolidBrush(Color.Red);
        Pen pen = new Pen(Color.Black);
        Font fontSmallClueNumbers = new Font("Arial", 5.5f);
        Font fontTitle = new Font("Georgia", 14f, FontStyle.Bold);
        Font fontAuthor = new Font("Georgia", 10f, FontStyle.Regular);

        public ZenvaVex()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Replaces the list with the folder's top-level *.puz files as FileInfo items and
            // checks them all.
            if (folderBrowserDialog1.ShowDialog() != DialogResult.OK) return;
            checkedListBox1.Items.Clear();
            checkedListBox1.Items.AddRange(new DirectoryInfo(folderBrowserDialog1.SelectedPath).GetFiles("*.puz"));
            for (int i = 0; i < checkedListBox1.Items.Count; ++i)
            {
                checkedListBox1.SetItemChecked(i, true);
            }

        }

        /// <summary>
        /// Replaces puz with the puzzle read from filename; parser exceptions reach the caller.
        /// </summary>
        public void InitPuzzle(string filename)
        {
            puz = new cyvonex.puzParser(filename);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.PrintDialog d = new System.Windows.Forms.PrintDialog();
            d.PrinterSettings.MinimumPage = 1;
            // Two puzzles per page, so 5 checked files give (5 + 1) / 2 = 3 pages.
            d.PrinterSettings.MaximumPage = (checkedListBox1.CheckedItems.Count + 1) / 2;
            d.PrinterSettings.PrintRange = System.Drawing.Printing.PrintRange.AllPages;
            if (d.ShowDialog() != DialogResult.OK) return;

            System.Drawing.Printing.PrintDocument doc = new PrintDocument();

            doc.PrinterSettings = d.PrinterSettings;
            doc.DefaultPageSettings.Landscape = true;
            doc.DocumentName = "Puzzles";
            halfPageWidth = doc.DefaultPageSettings.PaperSize.Width / 2 + 20;
            doc.PrintPage += new PrintPageEventHandler(doc_PrintPage);
            // Restarting at 0 makes each job print from the first checked file.
            puzzleIndex = 0;
            doc.Print();
        }

        /// <summary>
        /// Items are the FileInfo objects added in button1_Click, so the cast holds; returns false
        /// once every checked file has been loaded.
        /// </summary>
        bool LoadNextPuzzle()
        {
            if (puzzleIndex >= checkedListBox1.CheckedItems.Count) return false;
            puz = new cyvonex.puzParser(((FileInfo)checkedListBox1.CheckedItems[puzzleIndex++]).FullName);
            return true;
        }

        /// <summary>
        /// Each page draws up to two puzzles. If the first load fails the page stays blank, and an
        /// early return leaves HasMorePages false, which ends the job. The second puzzle's origin
        /// is shifted right, and the later TranslateTransform(0, 40) adds to that shift.
        /// </summary>
        void doc_PrintPage(object sender, PrintPageEventArgs e)
        {
            Graphics g = e.Graphics;
            if (!LoadNextPuzzle()) return;

            PrintHeader(g);
            g.TranslateTransform(0, 40);
            PrintGrid(g);
            PrintClues(g);

            g.ResetTransform();
            g.TranslateTransform(halfPageWidth + colWidth + 3, 0);

            if (!LoadNextPuzzle()) return;

            PrintHeader(g);
            g.TranslateTransform(0, 40);
            PrintGrid(g);
            PrintClues(g);

            g.ResetTransform();
            e.HasMorePages = puzzleIndex < checkedListBox1.CheckedItems.Count;
        }

        /// <summary>
        /// Draws the trimmed title at y 0 and the author at y 18, then resets the clue cursor so
        /// the new puzzle's clues start at the top of the first column.
        /// </summary>
        void PrintHeader(Graphics g)
        {
            g.DrawString(this.puz.title.Trim(), fontTitle,
                brushB,
                0f, 0);
            g.DrawString(this.puz.author.Trim(), fontAuthor,
                brushB,
                0f, 18);
            this.x = 0;
            this.y = 0;
        }

        /// <summary>
        /// Clue cursor: y is the top of the next line and x is the left edge of the current clue
        /// column; PrintClue moves x right by colWidth once y passes 700.
        /// </summary>
        int y;
        int x;

        /// <summary>
        /// Numbers are counted over numberedSquare in row-major order, as PrintGrid does, so list
        /// numbers match the grid labels. A square that starts only a down entry still uses up a
        /// number in the across pass: if square 1 is across and down and square 2 is down only, the
        /// next across clue is 3. Notes, if present, come first as an unnumbered block (n = -1).
        /// </summary>
        void PrintClues(Graphics g)
        {
            if (puz.comments != null && puz.comments != "")
            {
                PrintClue(g, ref this.y, -1, puz.comments);
            }
            PrintClue(g, ref this.y, 0, "ACROSS");
            int n = 1;
            for (int i = 0; i < puz.Rows; ++i)
            {
                for (int j = 0; j < puz.Cols; ++j)
                {
                    if (puz.numberedSquareA(i, j))
                    {
                        PrintClue(g, ref this.y, n, puz.Clue("A", i, j));
                    }
                    if (puz.numberedSquare(i, j)) n++;
                }
            }

            PrintClue(g, ref this.y, 0, "DOWN");
            n = 1;
            for (int i = 0; i < puz.Rows; ++i)
            {
                for (int j = 0; j < puz.Cols; ++j)
                {
                    if (puz.numberedSquareD(i, j))
                    {
                        PrintClue(g, ref this.y, n, puz.Clue("D", i, j));
                    }
                    if (puz.numberedSquare(i, j)) n++;
                }
            }
        }

        /// <summary>
        /// n selects the form: 0 is a heading that takes 20 units of height, -1 is unnumbered
        /// wrapped text, and a positive n draws the number right-aligned 2 units before the text
        /// column.
        /// </summary>
        void PrintClue(Graphics g, ref int y, int n, string clue)
        {
            if (n == 0)
            {
                y += 4;
                g.DrawString(clue, fontClueNumbers, brushB,
                    clueNumberWidth + x,
                    y + 4);
                y += 16;
                return;
            }
            else
            {
                y += 4;
                if (n > 0)
                {
                    g.DrawString(n.ToString(), fontClueNumbers, brushB,
                        x + clueNumberWidth - 2 - g.MeasureString(n.ToString(), fontClueNumbers).Width,
                        y + 2);
                }
                while (clue != "")
                {

                    // Break lines at the last space available. 
                    // Break at the first space if unavailable. 
                    // Print the whole remainder if there is no space.

                    int breakpoint = clue.Length;
                    // Leading spaces left by the previous break are dropped before measuring.
                    if (clue[0] == ' ')
                    {
                        clue = clue.Substring(1);
                        continue;
                    }
                    // Shrinks the prefix to end at its last space until it fits; LastIndexOf gives
                    // -1 when no space remains, which stops the loop. If "Big cat" is too wide,
                    // breakpoint becomes 3, "Big" is drawn and " cat" is left.
                    while (breakpoint > 0 && g.MeasureString(
                        clue.Substring(0, breakpoint),
                        fontClues).Width > (colWidth - clueNumberWidth))
                            breakpoint = clue.Substring(0, breakpoint).LastIndexOf(' ');
                    if (breakpoint <= 0) breakpoint = clue.IndexOf(" ");
                    if (breakpoint <= 0) breakpoint = clue.Length;
                    g.DrawString(clue.Substring(0, breakpoint),
                        fontClues, brushB,
                        clueNumberWidth + x, y);
                    clue = clue.Substring(breakpoint);
                    // Each wrapped line takes 11 units.
                    y += 11;
                }
            }
            // Column break: the next column starts at 16 * cellSize = 352, beneath the grid that
            // occupies the top of the following columns. Headings return early and never reach
            // this check.
            if (y > 700)
            {
                x += colWidth;
                y = 16 * cellSize;
            }
        }

        /// <summary>
        /// The shift places the grid to the right of the first clue column and is undone at the end
        /// so PrintClues draws from the left. Black squares come from "." in the player grid, bit
        /// 0x80 of a square's flag adds a circle, and numbered squares are labelled in row-major
        /// order.
        /// </summary>
        void PrintGrid(Graphics g)
        {
            g.TranslateTransform(colWidth + 5, 0);

            int n = 0;
            for (int i = 0; i < puz.Rows; ++i)
            {
                for (int j = 0; j < puz.Cols; ++j)
                {
                    string c = puz.cell(i, j);
                    if ((c == null) || c == ".")
                    {
                        // The black fill is drawn one unit higher and one unit taller than the
                        // outlined squares.
                        g.FillRectangle(brushB,
                            2 + j * cellSize,
                            i * cellSize - 1,
                            cellSize,
                            cellSize + 1);
                    }
                    else
                    {
                        int s = puz.getSpecial(i, j);
                        if ((s & 0x80) != 0)
                        {
                            g.DrawEllipse(pen,
                                2 + j * cellSize,
                                i * cellSize,
                                cellSize - 1,
                                cellSize - 1);
                        }

                        g.DrawRectangle(pen,
                            2 + j * cellSize,
                            i * cellSize,
                            cellSize,
                            cellSize
                        );
                        if (puz.numberedSquare(i, j))
                        {
                            n++;
                            g.DrawString(n.ToString(), fontSmallClueNumbers, brushB,
                                2 + j * cellSize + 1,
                                i * cellSize + 1);
                        }
                    }
                }
            }
            g.TranslateTransform(-(colWidth + 5), 0);
                
        }


        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZenvaVex));
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.checkedListBox1 = new System.Windows.Forms.CheckedListBox();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.button3 = new System.Windows.Forms.Button();
            this.button4 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(13, 13);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(145, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "Pick directory";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(13, 261);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(146, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "Print...";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // checkedListBox1
            // 
            this.checkedListBox1.CheckOnClick = true;
            this.checkedListBox1.FormattingEnabled = true;
            this.checkedListBox1.Location = new System.Drawing.Point(14, 72);
            this.checkedListBox1.Name = "checkedListBox1";
            this.checkedListBox1.Size = new System.Drawing.Size(145, 184);
            this.checkedListBox1.TabIndex = 3;
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(14, 42);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(68, 23);
            this.button3.TabIndex = 4;
            this.button3.Text = "Check All";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.Location = new System.Drawing.Point(88, 42);
            this.button4.Name = "button4";
            this.button4.Size = new System.Drawing.Size(70, 23);
            this.button4.TabIndex = 5;
            this.button4.Text = "Clear All";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new System.EventHandler(this.button4_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(12, 287);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(170, 50);
            this.label1.TabIndex = 6;
            this.label1.Text = "by Example Author. For latest updates, see www.puzzle-tools.example/software";
            // 
            // ZenvaVex
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(187, 346);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.checkedListBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ZenvaVex";
            this.Text = "ZenvaVexer";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Checks every listed file.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < checkedListBox1.Items.Count; ++i)
            {
                checkedListBox1.SetItemChecked(i, true);
            }
        }

        /// <summary>
        /// Unchecks every listed file.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < checkedListBox1.Items.Count; ++i)
            {
                checkedListBox1.SetItemChecked(i, false);
            }
        }

    }


    /// <summary>
    /// Starts the application with ZenvaVex as its main form.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ZenvaVex());
        }
    }
}
