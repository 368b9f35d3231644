/*
 * Rewraps a WinForms Label's text into fully justified lines. Words are packed greedily into lines
 * no wider than the label allows, measured with TextRenderer in the label's own font. Each line
 * that was broken is padded by widening its gaps. The last line of every paragraph is kept ragged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Eu.Teltaza.MilleCommons.Utility
{
    public static class LabelExtensionMethods
    {
        /// <summary>
        /// Giustifica il testo dell'etichetta: allarga gli spazi di ogni riga (tranne l'ultima di ogni paragrafo)
        /// finché la riga arriva alla larghezza massima meno la tolleranza in pixel
        /// </summary>
        public static void Justify(this Label label, int tolerance)
        {
            // A MaximumSize width of 0 means no limit, so the current Width is the target instead.
            int width = label.MaximumSize.Width > 0 ? label.MaximumSize.Width : label.Width;
            var lines = new List<string>();
            foreach (var paragraph in label.Text.Replace("\r\n", "\n").Split('\n'))
            {
                var words = new List<string>();
                foreach (var word in paragraph.Split(' '))
                {
                    // A line is closed only when it already holds a word, so a single word wider
                    // than the label still gets a line of its own.
                    if (words.Count > 0 && Measure(label, string.Join(" ", words) + " " + word) > width)
                    {
                        lines.Add(Fill(label, words, width - tolerance));
                        words.Clear();
                    }
                    words.Add(word);
                }
                lines.Add(string.Join(" ", words));
            }
            label.Text = string.Join(Environment.NewLine, lines);
        }

        private static int Measure(Label label, string text)
        {
            return TextRenderer.MeasureText(text, label.Font).Width;
        }

        private static string Fill(Label label, List<string> words, int width)
        {
            var gaps = Enumerable.Repeat(" ", words.Count - 1).ToArray();
            Func<string> line = () => words[0] + string.Concat(gaps.Select((gap, i) => gap + words[i + 1]));
            // Spaces are added round-robin, one gap at a time; three gaps grow as 1,1,1 then 2,1,1
            // then 2,2,1. The loop stops as soon as the line plus one more space would pass the
            // width. A one-word line has no gaps and comes back unchanged.
            for (int i = 0; gaps.Length > 0 && Measure(label, line() + " ") <= width; i = (i + 1) % gaps.Length)
                gaps[i] += " ";
            return line();
        }
    }
}
