/*
 * Checks that puzParser reads PuzFile-built 3x3 puzzles from a path or a stream and numbers only
 * entries of two or more squares. It also checks that the blank and wrong counters keep in step
 * with edits, that giving up fills the grid, and that saved bytes load back the same. Each test
 * parses fresh bytes, so nothing carries between tests.
 */
using System.IO;
using cyvonex;
using Xunit;

namespace zenvavex.Tests
{
    public class PuzParserTests
    {
        /// <summary>
        /// The title holds é so a non-ASCII Latin-1 byte is read back, and only the player grid and
        /// special section vary between callers.
        /// </summary>
        static byte[] Sample(string[] player, byte[] special)
        {
            return PuzFile.Make(PuzFile.Grid, player, "Mini Café", "By Tester", "(c) Test",
                PuzFile.Clues, "Solve me", special);
        }

        static void AssertSample(puzParser p)
        {
            Assert.Equal(3, p.Rows);
            Assert.Equal(3, p.Cols);
            Assert.Equal("T", p.answerCell(0, 2));
            Assert.Equal(".", p.answerCell(1, 1));
            Assert.Equal("Mini Café", p.title);
            Assert.Equal("By Tester", p.author);
            Assert.Equal("(c) Test", p.copyright);
            Assert.Equal("Solve me", p.comments);
            Assert.Equal("Pet", p.Clue("A", 0, 0));
            Assert.Equal("Taxi", p.Clue("D", 0, 0));
            Assert.Equal("Tug", p.Clue("D", 0, 2));
            Assert.Equal("Bend", p.Clue("A", 2, 0));
            // Row 1 starts with A and then a black square, so no across entry begins there and the
            // lookup gives null.
            Assert.Null(p.Clue("A", 1, 0));
        }

        [Fact]
        public void LoadsFileAndStream()
        {
            string path = Path.GetTempFileName();
            byte[] special = new byte[9];
            // Special bytes are row-major, so index 4 is row 1, column 1 (1*3+1).
            special[4] = 0x80;
            File.WriteAllBytes(path, Sample(new[] { "C--", "-.X", "---" }, special));
            puzParser p = new puzParser(path);
            AssertSample(p);
            Assert.Equal("C", p.cell(0, 0));
            // A '-' player square reads back as an empty string.
            Assert.Equal("", p.cell(0, 1));
            Assert.Equal(".", p.cell(1, 1));
            Assert.Equal(0x80, p.getSpecial(1, 1));
            Assert.Equal(0, p.getSpecial(0, 0));

            p = new puzParser(new MemoryStream(Sample(PuzFile.Blank(PuzFile.Grid), null)));
            AssertSample(p);
            Assert.Equal(0, p.getSpecial(1, 1));

            // A section shorter than the grid circles no square past its end.
            p = new puzParser(new MemoryStream(Sample(PuzFile.Blank(PuzFile.Grid), new byte[4])));
            // Four bytes cover indices 0–3, and (2,2) is index 8.
            Assert.Equal(0, p.getSpecial(2, 2));
        }

        [Fact]
        public void NumbersOnlyEntriesOfTwoOrMoreSquares()
        {
            puzParser p = new puzParser(new MemoryStream(Sample(PuzFile.Blank(PuzFile.Grid), null)));
            Assert.True(p.numberedSquareA(0, 0) && p.numberedSquareD(0, 0));
            Assert.True(p.numberedSquareD(0, 2) && !p.numberedSquareA(0, 2));
            Assert.True(p.numberedSquareA(2, 0) && !p.numberedSquareD(2, 0));
            // (1,0) continues the down entry from (0,0), and its across run stops at the black
            // square. (2,2) ends both of its runs.
            Assert.False(p.numberedSquare(1, 0));
            Assert.False(p.numberedSquare(1, 1));
            Assert.False(p.numberedSquare(2, 2));
        }

        [Fact]
        public void TracksBlankAndWrongSquaresUntilGiveUp()
        {
            puzParser p = new puzParser(new MemoryStream(Sample(new[] { "C--", "X.-", "---" }, null)));
            // With player rows "C--", "X.-", "---", six letter squares hold '-'. Only X at (1,0),
            // against answer A, is wrong, because blanks are not counted as wrong.
            Assert.Equal(6, p.blankCellsRemaining);
            Assert.Equal(1, p.wrongCellsRemaining);

            p.setCell(0, 1, "Z");
            Assert.Equal(5, p.blankCellsRemaining);
            Assert.Equal(2, p.wrongCellsRemaining);
            p.setCell(0, 1, "A");
            Assert.Equal(5, p.blankCellsRemaining);
            Assert.Equal(1, p.wrongCellsRemaining);
            // Setting "-" clears a square, so it counts as blank again and reads back as empty.
            p.setCell(0, 0, "-");
            Assert.Equal(6, p.blankCellsRemaining);
            Assert.Equal("", p.cell(0, 0));

            p.giveUp();
            Assert.Equal(0, p.blankCellsRemaining);
            Assert.Equal(0, p.wrongCellsRemaining);
            // Giving up copies the answers into every square and leaves black squares as '.'.
            Assert.Equal("W", p.cell(2, 2));
            Assert.Equal(".", p.cell(1, 1));
        }

        [Fact]
        public void SavedPuzzleLoadsBackTheSame()
        {
            puzParser p = new puzParser(new MemoryStream(Sample(new[] { "C--", "-.X", "---" }, null)));
            MemoryStream saved = new MemoryStream();
            p.save(saved);
            puzParser q = new puzParser(new MemoryStream(saved.ToArray()));
            AssertSample(q);
            for (int i = 0; i < 3; ++i)
                for (int j = 0; j < 3; ++j)
                {
                    Assert.Equal(p.answerCell(i, j), q.answerCell(i, j));
                    // Player squares are compared too, so the X entered at (1,2) must survive the
                    // save.
                    Assert.Equal(p.cell(i, j), q.cell(i, j));
                }
        }
    }
}
