/*
 * Finds the identifier touching a cursor position in a document snapshot. Letters, digits and '_'
 * form the name, and a single leading '@' is included.
 */
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Parsing;

namespace IxraRix.GPPL.Server.Handlers
{
    internal static class GpplIdentifierExtractor
    {
        public static string? GetIdentifierAtPosition(GpplDocumentSnapshot snapshot, Position position)
        {
            var lineIdx = position.Line;
            if (lineIdx < 0 || lineIdx >= snapshot.Lines.Length)
                return null;
            var line = snapshot.Lines[lineIdx];
            // A column beyond the line end is clamped to the end rather than rejected.
            var col = Math.Min(position.Character, line.Length);

            var start = col;
            while (start > 0 && IsIdentifierChar(line[start - 1]))
                start--;
            var end = col;
            while (end < line.Length && IsIdentifierChar(line[end]))
                end++;

            // If no word character touches the cursor but the character at the cursor is '@', the
            // '@' and the name after it are returned. For "@abc" with the cursor at column 0, end
            // moves to 4 and the result is "@abc".
            if (start == end)
            {
                if (end < line.Length && line[end] == '@')
                {
                    end++;
                    while (end < line.Length && IsIdentifierChar(line[end]))
                        end++;
                    return line[start..end];
                }
                return null;
            }

            if (start > 0 && line[start - 1] == '@')
                start--;

            return line[start..end];
        }

        private static bool IsIdentifierChar(char c) => char.IsLetterOrDigit(c) || c == '_';
    }
}
