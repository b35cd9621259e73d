/*
 * Hover text comes from three sources, tried in order. It first resolves a symbol under the cursor
 * through the cached analysis's symbol table and renders it with GpplHoverRenderer. Otherwise it
 * reads the raw word at the cursor and looks it up in the locale holder's builtin catalog, which
 * yields a signature card. Failing that, it hands the word to the optional multi-file provider and
 * returns that provider's result. Labels come from the locale holder's L10n. GpplHoverRenderer is
 * public, so its symbol formatting, markdown wrapping and cross-file footer can be reused by other
 * code.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using IxraRix.GPPL.Server.Localization;
using IxraRix.GPPL.Server.Parsing;
using IxraRix.GPPL.Server.Pro;

namespace IxraRix.GPPL.Server.Handlers
{
    /// <summary>Handles textDocument/hover — shows symbol information on hover.</summary>
    internal sealed class GpplHoverHandler : HoverHandlerBase
    {
        private readonly ILogger<GpplHoverHandler> _logger;
        private readonly GpplParseTreeCache _cache;
        private readonly GpplLocaleHolder _locale;
        /// <summary>
        /// May be null. The null-conditional check in Handle treats a missing provider the same as
        /// one whose CanHandleMultiFile is false, so no cross-file lookup happens.
        /// </summary>
        private readonly IProFeatureProvider? _proFeatures;

        public GpplHoverHandler(
            ILogger<GpplHoverHandler> logger,
            GpplParseTreeCache cache,
            GpplLocaleHolder locale,
            IProFeatureProvider? proFeatures = null)
        {
            _logger = logger;
            _cache = cache;
            _locale = locale;
            _proFeatures = proFeatures;
        }

        protected override HoverRegistrationOptions CreateRegistrationOptions(
            HoverCapability capability, ClientCapabilities clientCapabilities)
            => new() { DocumentSelector = GpplConstants.DocumentSelector };

        /// <summary>
        /// Returns null when the document has no cached analysis, or when no source produces text.
        /// A resolved symbol always wins, even if a builtin of the same name exists.
        /// </summary>
        public override async Task<Hover?> Handle(HoverParams request, CancellationToken ct)
        {
            _logger.LogDebug("Hover at {Uri} {Line}:{Char}",
                request.TextDocument.Uri, request.Position.Line, request.Position.Character);

            var analysis = _cache.GetAnalysis(request.TextDocument.Uri.ToString());
            if (analysis == null)
                return null;

            // A null symbol table leaves symbol null, so the word-based builtin lookup below still
            // runs.
            var symbol = analysis.SymbolTable?.FindSymbolAtPosition(request.Position);

            string? markdown = null;

            if (symbol != null)
            {
                markdown = GpplHoverRenderer.FormatSymbolHover(symbol, _locale.Catalog, _locale.L10n);
            }
            else
            {
                // No resolved symbol — fall back to builtin-catalog lookup on the raw identifier text at
                // the cursor. Reads all chars around the cursor via char class (letters / digits / '_' / '@').
                var word = ExtractWordAt(analysis.Snapshot.Lines, request.Position);
                if (word != null)
                {
                    var builtin = _locale.Builtins.Find(word);
                    if (builtin != null)
                    {
                        markdown = FormatBuiltinHover(builtin, _locale.L10n);
                    }
                    else if (_proFeatures?.CanHandleMultiFile == true)
                    {
                        // This path returns the provider's Hover unchanged, including null, and
                        // skips CreateMarkdownHover, because the provider builds its own result.
                        return await _proFeatures.HoverAcrossFilesAsync(
                            request.TextDocument.Uri, word, ct).ConfigureAwait(false);
                    }
                }
            }

            if (markdown == null) return null;
            return GpplHoverRenderer.CreateMarkdownHover(markdown);
        }

        /// <summary>
        /// Reads the identifier (letters / digits / '_' / '@') at the given cursor position.
        /// Returns null when the cursor is not on an identifier-char (geometric dot, quote, etc.).
        /// </summary>
        private static string? ExtractWordAt(string[] lines, Position pos)
        {
            // Cursor position is validated first. A column equal to the line length is allowed,
            // because a cursor can sit after the last character.
            if (pos.Line < 0 || pos.Line >= lines.Length) return null;
            var line = lines[pos.Line];
            var col = pos.Character;
            if (col < 0 || col > line.Length) return null;

            // Check if the char immediately at the cursor is an identifier-ish char.
            if (col == line.Length || !IsIdentChar(line[col]))
            {
                // Allow position-after-the-last-letter (cursor placed right after the trailing char).
                if (col == 0 || !IsIdentChar(line[col - 1])) return null;
            }

            // Scans left and right from the cursor over word characters. For "x = abs(y)" with the
            // cursor on '(' at column 7, the previous char 's' passes the check above, start walks
            // back to 4, end stays at 7, and the result is "abs".
            var start = col;
            while (start > 0 && IsIdentChar(line[start - 1])) start--;
            var end = col;
            while (end < line.Length && IsIdentChar(line[end])) end++;
            if (end <= start) return null;
            return line[start..end];

            // Here '@' counts as a word character at any position, so "a@b" is read as one word,
            // unlike GpplIdentifierExtractor, which accepts '@' only in front.
            static bool IsIdentChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@';
        }

        /// <summary>
        /// Renders a builtin hover card: signature, localized category label, summary, remarks and examples.
        /// </summary>
        private static string FormatBuiltinHover(BuiltinFunction fn, L10n l10n)
        {
            var signature = BuildSignatureLine(fn);
            // Category labels reuse the completion localization keys. Any category not listed
            // falls back to the numeric label.
            var categoryKey = fn.Category switch
            {
                BuiltinCategory.Numeric => "completion.numeric_function",
                BuiltinCategory.String => "completion.string_function",
                BuiltinCategory.Logical => "completion.logical_function",
                BuiltinCategory.Get => "completion.get_function",
                _ => "completion.numeric_function"
            };
            var category = l10n.Get(categoryKey);
            // Card layout is a fenced gppl signature, a blank line, then the localized category in
            // italics.
            var lines = new List<string>
            {
                "```gppl",
                signature,
                "```",
                string.Empty,
                "_" + category + "_",
            };
            if (!string.IsNullOrEmpty(fn.Summary))
            {
                lines.Add(string.Empty);
                lines.Add(fn.Summary);
            }
            if (!string.IsNullOrEmpty(fn.Remarks))
            {
                lines.Add(string.Empty);
                lines.Add(fn.Remarks);
            }
            if (fn.Examples.Count > 0)
            {
                lines.Add(string.Empty);
                lines.Add("**Example**");
                lines.Add("```gppl");
                foreach (var ex in fn.Examples)
                    lines.Add(ex);
                lines.Add("```");
            }
            // Entries are joined with single newlines. The empty strings added above therefore
            // become blank lines, which start new markdown paragraphs.
            return string.Join("\n", lines);
        }

        /// <summary>
        /// Builds a text signature. A parenless builtin renders as "name → type" with no
        /// parentheses. A builtin with no parameters renders as "name() → type". Otherwise each
        /// parameter becomes "type name", and optional ones are bracketed, as "[type name]" or
        /// "[:type name]" for colon syntax.
        /// </summary>
        private static string BuildSignatureLine(BuiltinFunction fn)
        {
            var retName = TypeName(fn.Returns);
            if (fn.Parenless)
                return fn.Name + " → " + retName;
            if (fn.Parameters.Count == 0)
                return fn.Name + "() → " + retName;

            var parts = new List<string>();
            foreach (var p in fn.Parameters)
            {
                var part = TypeName(p.Type) + " " + p.Name;
                if (p.Optional)
                {
                    // Plain case-sensitive string equality, so only the exact value "colon"
                    // selects the colon form.
                    if (p.Syntax == "colon")
                        parts.Add("[:" + part + "]");
                    else
                        parts.Add("[" + part + "]");
                }
                else
                {
                    parts.Add(part);
                }
            }
            // The parts list holds one entry per parameter, so index i in parts and in
            // fn.Parameters refer to the same parameter. With parameters (numeric x, optional
            // colon integer n) returning numeric, the result is "fn(numeric x [:integer n]) →
            // numeric".
            var sb = new StringBuilder();
            sb.Append(fn.Name).Append('(');
            for (var i = 0; i < parts.Count; i++)
            {
                if (i > 0)
                {
                    // Colon-syntax optional parameters are separated by a space instead of a comma.
                    var isColonReturn = fn.Parameters[i].Optional && fn.Parameters[i].Syntax == "colon";
                    sb.Append(isColonReturn ? " " : ", ");
                }
                sb.Append(parts[i]);
            }
            sb.Append(')').Append(" → ").Append(retName);
            return sb.ToString();
        }

        /// <summary>
        /// Unknown or unlisted types render as "any".
        /// </summary>
        private static string TypeName(GpplType t) => t switch
        {
            GpplType.Numeric => "numeric",
            GpplType.Integer => "integer",
            GpplType.String => "string",
            GpplType.Logical => "logical",
            _ => "any"
        };
    }

    /// <summary>
    /// Shared helpers for hover rendering (kind + name + type + scope, system/vmid aware).
    /// </summary>
    public static class GpplHoverRenderer
    {
        /// <summary>
        /// Returns the markdown body shown for a symbol tooltip (no leading/trailing code fence).
        /// </summary>
        public static string FormatSymbolHover(GpplSymbol symbol, GpplSystemCatalog catalog, L10n l10n)
        {
            // A symbol can carry both flags. System takes precedence over Vmid when the kind label
            // is chosen below.
            var isSystem = symbol.Modifiers.HasFlag(GpplSymbolModifiers.System);
            var isVmid = symbol.Modifiers.HasFlag(GpplSymbolModifiers.Vmid);

            var kind = symbol.Kind switch
            {
                GpplSymbolKind.Procedure => isSystem ? l10n.Get("hover.kind.system_procedure") : l10n.Get("hover.kind.procedure"),
                GpplSymbolKind.Parameter => l10n.Get("hover.kind.parameter"),
                GpplSymbolKind.Variable => isSystem ? l10n.Get("hover.kind.system_variable") : isVmid ? l10n.Get("hover.kind.vmid_variable") : l10n.Get("hover.kind.variable"),
                _ => l10n.Get("hover.kind.symbol")
            };

            // The type name is the enum name in lower case, and the type line is omitted when the
            // type is Unknown.
            var typeName = symbol.Type != GpplType.Unknown ? symbol.Type.ToString().ToLowerInvariant() : null;
            // For a local scope, the owning procedure name is passed to the localized label, or an
            // empty string when it is null.
            var scopeLabel = symbol.Scope.Kind == GpplScopeKind.Global
                ? l10n.Get("hover.scope.global")
                : l10n.Get("hover.scope.local", symbol.Scope.OwningProcedure ?? "");

            var lines = new List<string>
            {
                $"**{kind}** `{symbol.Name}`"
            };
            if (typeName != null) lines.Add(l10n.Get("hover.type", typeName));
            // The scope line is shown only for user variables and parameters. System and vmid
            // symbols and procedures have no scope line.
            if (!isSystem && !isVmid && symbol.Kind != GpplSymbolKind.Procedure)
                lines.Add(l10n.Get("hover.scope", scopeLabel));

            // System symbols show the catalog's summary or description; user symbols show their own documentation.
            if (isSystem)
            {
                // Both catalog lookups always run, so a name found as both a system variable and a
                // system procedure adds two italic lines.
                var sysVar = catalog.FindVariable(symbol.Name);
                if (sysVar != null && !string.IsNullOrEmpty(sysVar.Summary))
                    lines.Add("_" + sysVar.Summary + "_");
                var sysProc = catalog.FindProcedure(symbol.Name);
                if (sysProc != null && !string.IsNullOrEmpty(sysProc.Description))
                    lines.Add("_" + sysProc.Description + "_");
            }
            else if (!string.IsNullOrEmpty(symbol.Documentation))
            {
                lines.Add(string.Empty);
                lines.Add(symbol.Documentation);
            }

            // The reference count line appears only when the symbol has at least one reference.
            if (symbol.References.Count > 0)
                lines.Add(l10n.Get("hover.references", symbol.References.Count));

            // Two trailing spaces before each newline make a markdown hard line break. Each entry
            // starts its own line without the paragraph spacing used for builtin cards.
            return string.Join("  \n", lines);
        }

        /// <summary>Builds a <see cref="Hover"/> wrapping the supplied markdown body.</summary>
        public static OmniSharp.Extensions.LanguageServer.Protocol.Models.Hover CreateMarkdownHover(string markdown)
        {
            // The body is sent as markup content of kind Markdown, so clients render the emphasis
            // and code fences.
            return new OmniSharp.Extensions.LanguageServer.Protocol.Models.Hover
            {
                Contents = new MarkedStringsOrMarkupContent(new MarkupContent
                {
                    Kind = MarkupKind.Markdown,
                    Value = markdown
                })
            };
        }

        /// <summary>
        /// Appends a "(defined in X, line Y)" footer so the user can see the symbol came from another file.
        /// </summary>
        public static string AppendCrossFileFooter(string markdown, string relativePath, int line)
        {
            // Adds a blank line, a horizontal rule, then the location text. The line number is
            // inserted exactly as passed, without adjustment.
            return $"{markdown}\n\n---\n(defined in {relativePath}, line {line})";
        }
    }
}
