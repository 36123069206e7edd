/*
 * Builds .puz file bytes in memory for the parser and form tests, and writes a fixed 3x3 sample
 * puzzle to disk. Make lays the sections out in file order. Blank derives an empty player grid
 * from an answer grid. Write joins them with the shared Grid and Clues, so sample files differ
 * only in name and title.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace zenvavex.Tests
{
    /// <summary>
    /// Writes small .puz files for the tests: 44 header bytes, width, height, 6 more bytes,
    /// answers, player grid, NUL-terminated strings and an optional special-square section.
    /// </summary>
    static class PuzFile
    {
        // Numbered squares: 1 across and down at (0,0), 2 down at (0,2), 3 across at (2,0).
        public static readonly string[] Grid = { "CAT", "A.O", "BOW" };
        /// <summary>
        /// Listed in the order the parser pairs clues with entries: squares in reading order,
        /// across before down at a shared square. So Pet is 1 across, Taxi 1 down, Tug 2 down and
        /// Bend 3 across.
        /// </summary>
        public static readonly string[] Clues = { "Pet", "Taxi", "Tug", "Bend" };

        public static byte[] Make(string[] answers, string[] player, string title, string author,
            string copyright, string[] clues, string notes, byte[] special)
        {
            MemoryStream m = new MemoryStream();
            m.Write(new byte[44], 0, 44);
            // Width comes from the first row and is cast to a byte, so a row longer than 255
            // wraps.
            m.WriteByte((byte)answers[0].Length);
            m.WriteByte((byte)answers.Length);
            m.Write(new byte[6], 0, 6);
            Encoding latin1 = Encoding.GetEncoding(28591);
            // Answer squares come first, then player squares, row by row, one byte per character.
            // For the 3x3 sample they fill offsets 52–60 and 61–69 (44+2+6 = 52), so the strings
            // start at 70.
            byte[] b = latin1.GetBytes(string.Concat(answers) + string.Concat(player));
            m.Write(b, 0, b.Length);
            List<string> strings = new List<string> { title, author, copyright };
            strings.AddRange(clues);
            strings.Add(notes);
            foreach (string s in strings)
            {
                b = latin1.GetBytes(s + "\0");
                m.Write(b, 0, b.Length);
            }
            if (special != null)
            {
                m.Write(Encoding.ASCII.GetBytes("GEXT"), 0, 4);
                m.Write(new byte[4], 0, 4);
                m.Write(special, 0, special.Length);
            }
            return m.ToArray();
        }

        public static string[] Blank(string[] answers)
        {
            string[] r = new string[answers.Length];
            for (int i = 0; i < r.Length; ++i)
            {
                StringBuilder s = new StringBuilder();
                // Black squares stay '.' and every other square becomes '-', so "A.O" gives "-.-".
                foreach (char c in answers[i]) s.Append(c == '.' ? '.' : '-');
                r[i] = s.ToString();
            }
            return r;
        }

        public static void Write(string dir, string name, string title)
        {
            File.WriteAllBytes(Path.Combine(dir, name), Make(Grid, Blank(Grid), title, "By Tester",
                "(c) Test", Clues, "", null));
        }
    }
}
