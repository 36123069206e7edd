using System;
using System.IO;
using System.Collections;

namespace cyvonex
{
    public class puzParser
    {
        int rows = 15;

        /// <summary>
        /// Count of player squares holding ""; wrongCellsRemaining counts non-blank squares whose
        /// entry differs from the answer. Both stay correct only while every change goes through
        /// setCell.
        /// </summary>
        public int blankCellsRemaining;
        public int wrongCellsRemaining;
        /// <summary>
        /// The setter accepts 1 to 254, and Cols does the same; the constructor assigns both fields
        /// straight from file bytes, so the check does not apply when loading.
        /// </summary>
        public int Rows {
            get { return this.rows; }
            set { if (value > 0 && value < 255) this.rows = value; }
        }

        int cols = 16;
        public int Cols
        {
            get { return this.cols; }
            set { if (value > 0 && value < 255) this.cols = value; }
        }
        /// <summary>
        /// All four tables are keyed by key(i, j), so row 3, column 12 gives "3_12"; clue keys add
        /// an "A_" or "D_" prefix. special holds int flags and the other three hold strings.
        /// </summary>
        Hashtable special = new Hashtable();
        Hashtable cells = new Hashtable();
        Hashtable answer = new Hashtable();
        Hashtable clues = new Hashtable();

        public string title = "";
        public string author = "";
        public string copyright = "";
        public string comments = "";

        public puzParser(string filename)
            : this(new FileStream(filename, FileMode.Open, FileAccess.Read))
        {}

        private string key(int i, int j) { return "" + i + "_" + j; }

        /// <summary>
        /// Squares with no stored entry read as "".
        /// </summary>
        public string cell(int i, int j)
        {
            object o = cells[key(i, j)];
            if (o == null) return "";
            return (string)o;
        }
        /// <summary>
        /// A "-" entry is stored as "", the form that save writes for an empty square. The old
        /// value's share of the counters is removed before the new value's is added, so replacing a
        /// wrong "X" with the correct "A" lowers wrongCellsRemaining by one and leaves
        /// blankCellsRemaining unchanged.
        /// </summary>
        public void setCell(int i, int j, string s)
        {
            if (s == "-") s = "";
            if (cell(i,j) == "") blankCellsRemaining--;
            else if (cell(i,j) != answerCell(i,j)) wrongCellsRemaining--;
            cells[key(i, j)] = s;
            if (s == "") blankCellsRemaining++;
            else if (s != answerCell(i,j)) wrongCellsRemaining++;
        }

        public int getSpecial(int i, int j)
        {
            object o = special[key(i, j)];
            if (o == null) return 0;
            return (int)o;
        }

        public string answerCell(int i, int j)
        {
            object o = answer[key(i, j)];
            if (o == null) return "";
            return (string)o;
        }
        public void setAnswerCell(int i, int j, string s)
        {
            answer[key(i, j)] = s;
        }

        /// <summary>
        /// Each square goes through setCell so the counters follow; an answer letter is never wrong
        /// against itself, so afterwards no square counts as wrong, and only an answer of "-"
        /// leaves a blank.
        /// </summary>
        public void giveUp()
        {
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    setCell(i, j, answerCell(i, j));
                }
            }
        }

        /// <summary>
        /// c is "A" or "D"; the result is null when no clue was stored for that direction and
        /// square.
        /// </summary>
        public string Clue(string c, int i, int j)
        {
            return (string)clues[c + "_" + this.key(i,j)];
        }

        /// <summary>
        /// Collects bytes up to a zero byte, which is consumed and dropped, or up to the end of the
        /// stream. Each byte becomes the char with the same code, so bytes 128 to 255 map to their
        /// Latin-1 characters.
        /// </summary>
        private string ReadClue(Stream s)
        {
            string r = "";
            int k;
            while ((k = s.ReadByte()) != 0) {
                if (k == -1) return r;
                r += (char)k;
            }
            return r;
        }

        /// <summary>
        /// A square starts an across entry when it is not black, sits at the left edge or right of
        /// a black square, and has a non-black square to its right; a lone white square between
        /// blacks gets no across clue.
        /// </summary>
        public bool numberedSquareA(int i, int j)
        {
            if (this.cell(i, j) == ".") return false;
            if (j == 0 || this.cell(i, j - 1) == ".")
                if (j < this.Cols - 1 && this.cell(i, j + 1) != ".")
                    return true;
            return false;
        }

        /// <summary>
        /// Same test vertically: top edge or black square above, and a non-black square below.
        /// </summary>
        public bool numberedSquareD(int i, int j)
        {
            if (this.cell(i, j) == ".") return false;
            if (i == 0 || this.cell(i - 1, j) == ".")
                if (i < this.Rows - 1 && this.cell(i + 1, j) != ".")
                    return true;
            return false;
        }

        public bool numberedSquare(int i, int j)
        {
            return this.numberedSquareA(i, j) || this.numberedSquareD(i, j);
        }
        /// <summary>
        /// Byte layout: offsets 0 to 43 skipped, 44 width, 45 height, 46 to 51 skipped, then
        /// width*height answer bytes and as many player bytes, row by row. The finally block closes
        /// the stream whether reading succeeds or throws, and exceptions outside the flag section
        /// reach the caller.
        /// </summary>
        public puzParser(Stream s)
        {
            try
            {
                for (int i = 0; i < 44; ++i)
                {
                    s.ReadByte();
                }
                this.cols = s.ReadByte();
                this.rows = s.ReadByte();
                for (int i = 0; i < 6; ++i) s.ReadByte();
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        this.setAnswerCell(i, j, "" + (char)s.ReadByte());
                    }
                }
                // While the player grid is being loaded, setCell decrements blankCellsRemaining
                // from 0 for each non-blank square. Adding rows * cols afterwards leaves the true
                // blank count.
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        this.setCell(i, j, "" + (char)s.ReadByte());
                    }
                }
                this.blankCellsRemaining += rows * cols;
                this.title = this.ReadClue(s);
                this.author = this.ReadClue(s);
                this.copyright = this.ReadClue(s);

                // Clues are stored row by row with across before down at the same square, so they
                // must be read in exactly this order; save writes them back the same way.
                for (int i = 0; i < rows; ++i)
                {
                    for (int j = 0; j < cols; ++j)
                    {
                        if (this.numberedSquareA(i, j))
                        {
                            clues["A_" + key(i, j)] = ReadClue(s);
                        }
                        if (this.numberedSquareD(i, j))
                        {
                            clues["D_" + key(i, j)] = ReadClue(s);
                        }
                    }
                }
                this.comments = this.ReadClue(s);

                try
                {
                    // The special-square section is optional. It is read only if 8 more bytes
                    // exist; squares past the end and any failure there leave the flags at 0.
                    for (int i = 0; i < 8; ++i)
                        if (s.ReadByte() < 0) return;

                    for (int i = 0; i < rows; ++i)
                    {
                        for (int j = 0; j < cols; ++j)
                        {
                            // ReadByte gives -1 past the end of the stream, and Math.Max turns
                            // that into flag 0.
                            special[key(i, j)] = Math.Max(s.ReadByte(), 0);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            finally
            {
                s.Close();
            }
        }

        /// <summary>
        /// Writes the zero-terminated form that ReadClue reads back.
        /// </summary>
        public void WriteZeroString(StreamWriter w, string s)
        {
            w.Write(s);
            w.Write('\0');
        }

        /// <summary>
        /// Writes the layout the constructor reads but stops after the notes, so no flag section is
        /// written and a reloaded file has every flag at 0. Both the writer and s are closed on
        /// return.
        /// </summary>
        public void save(Stream s)
        {
            // Latin-1 writes one byte per char, as the constructor reads them.
            StreamWriter w = new StreamWriter(s, System.Text.Encoding.GetEncoding(28591));
            // Fills the 44 header bytes the constructor skips.
            w.Write("PRIVILIN by editor@puzzles.example (44B pad)");
            // Width and height are written as chars, and each becomes a single byte under Latin-1.
            w.Write((char)this.cols);
            w.Write((char)this.rows);
            // Six filler bytes, matching the six the constructor skips after the dimensions.
            for (int i = 0; i < 6; ++i)
                w.Write('@');
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    string c = this.answerCell(i, j);
                    // An empty answer is written as a space so the grid keeps exactly width*height
                    // bytes; only the first char of each entry is written.
                    if (c == "") c = " ";
                    w.Write(c[0]);
                }
            }
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    string c = this.cell(i, j);
                    // Empty entries are written as "-", which setCell turns back into "" on load.
                    if (c == "")
                        w.Write('-');
                    else
                        w.Write(c[0]);
                }
            }
            this.WriteZeroString(w, this.title);
            this.WriteZeroString(w, this.author);
            this.WriteZeroString(w, this.copyright);
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    if (this.numberedSquareA(i, j))
                    {
                        this.WriteZeroString(w, (string)clues["A_" + key(i, j)]);
                    }
                    if (this.numberedSquareD(i, j))
                    {
                        this.WriteZeroString(w, (string)clues["D_" + key(i, j)]);
                    }
                }
            }
            this.WriteZeroString(w, this.comments);
            w.Close();
            s.Close();
        }
    }
}
