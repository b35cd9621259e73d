using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using System.Collections.Generic;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace IxraRix.GPPL.Server.Parsing
{
    /// <summary>
    /// Represents the scope of a GPPL symbol.
    /// </summary>
    /// <param name="Kind">The kind of scope.</param>
    /// <param name="OwningProcedure">The name of the owning procedure, if applicable.</param>
    public sealed record GpplScope(GpplScopeKind Kind, string? OwningProcedure = null);

    /// <summary>
    /// Represents a reference to a symbol.
    /// </summary>
    /// <param name="Range">The source range of the referenced identifier.</param>
    public sealed record GpplSymbolReference(Range Range);

    /// <summary>
    /// Represents a reference to a user symbol that could not be resolved to a definition in
    /// the symbol table.
    /// </summary>
    /// <param name="Name">The referenced identifier.</param>
    /// <param name="Range">The source range of the unresolved identifier.</param>
    public sealed record GpplUnresolvedReference(string Name, Range Range);

    /// <summary>
    /// Represents a marker comment, preceded with comment symbol (';'), which can be shown
    /// by editors on the outline.
    /// </summary>
    /// <param name="Range">The range of the highlighted text.</param>
    /// <param name="Length">The length of the highlighted text.</param>
    /// <param name="Kind">The kind of the extra token.</param>
    public sealed record GpplExtraToken(Range Range, int Length, GpplExtraTokenKind Kind);

    /// <summary>
    /// Defines a GPPL symbol.
    /// </summary>
    public sealed class GpplSymbol
    {
        /// <summary>
        /// The symbol's source identifier text.
        /// </summary>
        /// <example>
        /// "myProcedure"
        /// </example>
        public required string Name { get; init; }

        /// <summary>
        /// The symbol's kind.
        /// </summary>
        /// <example>
        /// <see cref="GpplSymbolKind.Procedure"/>
        /// </example>
        public required GpplSymbolKind Kind { get; init; }

        /// <summary>
        /// The symbol's type.
        /// </summary>
        public required GpplType Type { get; init; }

        /// <summary>
        /// The symbol's scope.
        /// </summary>
        /// <example>
        /// Global or Procedure
        /// </example>
        public required GpplScope Scope { get; init; }

        /// <summary>
        /// The source range of the symbol's identifier.
        /// </summary>
        public required Range DefinitionRange { get; init; }

        /// <summary>
        /// Optional flags that identify special symbols like general or parameter variables.
        /// </summary>
        public GpplSymbolModifiers Modifiers { get; init; } = GpplSymbolModifiers.None;

        /// <summary>
        /// The full range of the symbol definition, including its body when the symbol
        /// spans multiple tokens, such as a procedure.
        /// </summary>
        public Range? FullRange { get; set; }

        /// <summary>
        /// The source range of the closing token that ends this symbol's definition, if the
        /// symbol has one.
        /// </summary>
        public Range? EndRange { get; set; }

        /// <summary>
        /// Optional documentation text for the symbol, such as a
        /// source doc-comment associated with the definition.
        /// </summary>
        public string? Documentation { get; set; }

        /// <summary>
        /// The source ranges of the symbol's references throughout the document.
        /// </summary>
        public List<GpplSymbolReference> References { get; } = [];
    }
}
