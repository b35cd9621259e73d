using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Parsing;

namespace IxraRix.GPPL.Server.Handlers
{
    /// <summary>Handles foldingRange requests — if/endif, while/endw, comment blocks, and regions.</summary>
    internal sealed class GpplFoldingRangeHandler : FoldingRangeHandlerBase
    {
        private readonly ILogger<GpplFoldingRangeHandler> _logger;
        private readonly GpplParseTreeCache _cache;

        public GpplFoldingRangeHandler(
            ILogger<GpplFoldingRangeHandler> logger,
            GpplParseTreeCache cache)
        {
            _logger = logger;
            _cache = cache;
        }

        protected override FoldingRangeRegistrationOptions CreateRegistrationOptions(
            FoldingRangeCapability capability, ClientCapabilities clientCapabilities)
            => new() { DocumentSelector = GpplConstants.DocumentSelector };

        public override Task<Container<FoldingRange>?> Handle(
            FoldingRangeRequestParam request, CancellationToken ct)
        {
            var uri = request.TextDocument.Uri;
            _logger.LogDebug("FoldingRange for {Uri}", uri);
            ct.ThrowIfCancellationRequested();

            var analysis = _cache.GetAnalysis(uri.ToString());
            if (analysis == null)
                return Task.FromResult<Container<FoldingRange>?>(null);

            var ranges = new List<FoldingRange>();

            // Procedures
            if (analysis.SymbolTable != null)
            {
                var procedures = analysis.SymbolTable.GetProcedures();
                foreach (var proc in procedures)
                {
                    if (proc.FullRange == null) continue;
                    var startLine = proc.FullRange.Start.Line;
                    // End line excludes the "endp(...)" marker; subtract 1 so folding ends on the line above it.
                    var endLine = proc.EndRange != null ? proc.EndRange.Start.Line - 1 : proc.FullRange.End.Line - 1;
                    // Procedures of one or two lines produce no fold, because a fold must span
                    // more than its start line.
                    if (endLine > startLine)
                    {
                        ranges.Add(new FoldingRange
                        {
                            StartLine = startLine,
                            EndLine = endLine,
                            Kind = FoldingRangeKind.Region
                        });
                    }
                }
            }

            var lines = analysis.Snapshot.Lines;

            AddBlockFolding(lines, ranges, ct);
            AddRegionFolding(lines, ranges, ct);
            AddCommentFolding(lines, ranges, ct);

            return Task.FromResult<Container<FoldingRange>?>(new Container<FoldingRange>(ranges));
        }

        /// <summary>
        /// Folds <c>if/endif</c> and <c>while/endw</c> bodies with a manual stack scan. A folding range
        /// is emitted only when the body spans at least one line (start + 1 &lt;= end).
        /// </summary>
        private static void AddBlockFolding(string[] lines, List<FoldingRange> ranges, CancellationToken ct)
        {
            // Blocks that never close stay on the stack after the scan and produce no fold.
            var stack = new Stack<(int line, string keyword)>();

            for (var i = 0; i < lines.Length; i++)
            {
                // Checks for cancellation once every 256 lines (when the low 8 bits are zero), so
                // large files stay responsive without testing the token on every line.
                if ((i & 0xFF) == 0)
                    ct.ThrowIfCancellationRequested();

                var span = lines[i].AsSpan().Trim();
                // Text after the first ';' is treated as a comment, so a keyword inside a trailing
                // comment never opens or closes a block.
                var commentIdx = span.IndexOf(';');
                if (commentIdx >= 0)
                    span = span[..commentIdx].Trim();

                // Check the opening keyword by length-aware prefix match so we don't misfire on 'iff' / 'endify'.
                if (StartsWithKeyword(span, "if"))
                {
                    stack.Push((i, "if"));
                }
                else if (StartsWithKeyword(span, "while"))
                {
                    stack.Push((i, "while"));
                }
                else if (StartsWithKeyword(span, "endif") && stack.Count > 0)
                {
                    // A mismatched endif returns -1 and adds no fold, but the stack is left alone
                    // so the enclosing block can still close later.
                    var popped = TryPopMatching(stack, "if");
                    // The body must cover at least one line between the opener and the close; for
                    // example, if on line 3 and endif on line 4 gives 3 > 3, which is false, so no
                    // fold is added.
                    if (popped >= 0 && i - 1 > popped)
                    {
                        ranges.Add(new FoldingRange
                        {
                            StartLine = popped,
                            EndLine = i - 1,
                            Kind = FoldingRangeKind.Region
                        });
                    }
                }
                else if (StartsWithKeyword(span, "endw") && stack.Count > 0)
                {
                    var popped = TryPopMatching(stack, "while");
                    if (popped >= 0 && i - 1 > popped)
                    {
                        ranges.Add(new FoldingRange
                        {
                            StartLine = popped,
                            EndLine = i - 1,
                            Kind = FoldingRangeKind.Region
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Folds blocks bounded by matching <c>;#region</c> / <c>;#endregion</c> markers. Unclosed
        /// regions are skipped (no fold) because the user likely has a typo mid-edit.
        /// </summary>
        private static void AddRegionFolding(string[] lines, List<FoldingRange> ranges, CancellationToken ct)
        {
            ct.ThrowIfCancellationRequested();

            foreach (var block in GpplRegionScanner.Scan(lines))
            {
                if (!block.IsClosed) continue;
                var endLine = block.EndLine - 1; // exclude the ;#endregion line
                // A region whose markers are on adjacent lines has an empty body and is not
                // folded.
                if (endLine > block.StartLine)
                {
                    ranges.Add(new FoldingRange
                    {
                        StartLine = block.StartLine,
                        EndLine = endLine,
                        Kind = FoldingRangeKind.Region
                    });
                }
            }
        }

        /// <summary>Folds contiguous runs of <c>;</c> comment lines (2+ consecutive lines).</summary>
        private static void AddCommentFolding(string[] lines, List<FoldingRange> ranges, CancellationToken ct)
        {
            var commentBlockStart = -1;
            for (var i = 0; i < lines.Length; i++)
            {
                if ((i & 0xFF) == 0)
                    ct.ThrowIfCancellationRequested();

                var trimmed = lines[i].TrimStart();
                // Defensive: a comment that happens to be a region marker must not be folded as a comment.
                if (trimmed.StartsWith(';') && GpplRegionScanner.GetMarkerKind(lines[i]) == GpplRegionMarkerKind.None)
                {
                    if (commentBlockStart < 0)
                        commentBlockStart = i;
                }
                else
                {
                    // Runs shorter than two lines are dropped; for example, comments on lines 5
                    // and 6 followed by code on line 7 give 7 - 5 = 2 and fold lines 5 to 6.
                    if (commentBlockStart >= 0 && i - commentBlockStart >= 2)
                    {
                        ranges.Add(new FoldingRange
                        {
                            StartLine = commentBlockStart,
                            EndLine = i - 1,
                            Kind = FoldingRangeKind.Comment
                        });
                    }
                    // Any non-comment line, including a blank line or a region marker, ends the
                    // current run.
                    commentBlockStart = -1;
                }
            }

            // A run that reaches the end of the file is never closed inside the loop, so it is
            // flushed here with the same two-line minimum.
            if (commentBlockStart >= 0 && lines.Length - commentBlockStart >= 2)
            {
                ranges.Add(new FoldingRange
                {
                    StartLine = commentBlockStart,
                    EndLine = lines.Length - 1,
                    Kind = FoldingRangeKind.Comment
                });
            }
        }

        /// <summary>
        /// Case-insensitive prefix match that also ensures the next char is not a letter, digit or
        /// '_', which belong to a name, so that 'if' does not match 'iffy' or 'if_done' and 'endif'
        /// does not match 'endiff'.
        /// </summary>
        private static bool StartsWithKeyword(ReadOnlySpan<char> span, string keyword)
        {
            if (!span.StartsWith(keyword.AsSpan(), StringComparison.OrdinalIgnoreCase))
                return false;
            // The keyword may end the line or be followed by a character that is not part of a name,
            // such as '(' or a space.
            return span.Length == keyword.Length
                || !(char.IsLetterOrDigit(span[keyword.Length]) || span[keyword.Length] == '_');
        }

        /// <summary>
        /// Pops the top frame only if it has the expected keyword. If the top of the stack doesn't match,
        /// we silently ignore the close keyword (mismatched block) and return -1.
        /// </summary>
        private static int TryPopMatching(Stack<(int line, string keyword)> stack, string keyword)
        {
            // This guard stays even though callers already check Count, so the method is still
            // safe to call on an empty stack.
            if (stack.Count == 0) return -1;
            var top = stack.Peek();
            if (top.keyword == keyword)
            {
                stack.Pop();
                return top.line;
            }
            // Not a matching frame — leave the stack intact so downstream ends still match normally.
            return -1;
        }
    }
}
