/*
 * Hoists local declarations to the top of a method body. Each movable declaration goes there
 * without initializers and with its semantic type written out, and its initializers stay in place
 * as assignment statements. processBlock rebuilds a block statement by statement. It recurses into
 * nested non-empty blocks, including lambda bodies in initializers, and appends hoisted
 * declarations to the shared list in the order it meets them. Finally the list is put ahead of the
 * remaining statements, and the first of those gets an //End of declarations comment.
 */
using System.Collections.Generic;
using System.Linq;
using Roslyn.Compilers.CSharp;
using RoslynCTPLibrary.Extensions;
using System;

namespace RoslynCTPLibrary.Refactoring
{
    public static class DeclarationSeparator
    {
        /// <summary>
        /// BodyOpt must be non-null, as it is read at once, and semanticModel must belong to the
        /// tree oldMethod comes from, since every type lookup and minimal name goes through it.
        /// </summary>
        public static BaseMethodDeclarationSyntax ProcessMethod(BaseMethodDeclarationSyntax oldMethod, SemanticModel semanticModel)
        {
            BlockSyntax newBody;
            var declarations = new List<LocalDeclarationStatementSyntax>();
            // Names declared by more than one declarator anywhere in the body, for-loop and lambda
            // locals included; hoisting the `t` of an if and of its else would put both in one
            // scope, so every declaration using such a name stays where it is.
            var tabooIds =
                (from d in oldMethod.BodyOpt.DescendentNodes().OfType<VariableDeclarationSyntax>()
                    from v in d.Variables
                    group v by v.Identifier.ValueText)
                    .Where(g => g.Count() > 1)
                    .ToLookup(g => g.Key);
            // Assigned null first so the lambda can call itself through this variable for nested
            // blocks.
            Func<BlockSyntax, BlockSyntax> processBlock = null;
            processBlock =
                oldBlock =>
                oldBlock.Update(
                    oldBlock.OpenBraceToken,
                    Roslyn.Compilers.CSharp.Syntax.List(
                        oldBlock.Statements
                            .Aggregate(new List<StatementSyntax>(), (statements, statement) =>
                                                                    {
                                                                        var decl = statement as LocalDeclarationStatementSyntax;
                                                                        TypeSymbol type;
                                                                        // A declaration moves only if it is not const and
                                                                        // has no using keyword. Its type must resolve to a
                                                                        // non-pointer type with no anonymous type in its
                                                                        // display, and no declarator may have a taboo name
                                                                        // or a bare array initializer such as `{ 1 }`, which
                                                                        // cannot stand as an assignment's right side. The
                                                                        // type is fetched only after the earlier checks
                                                                        // pass.
                                                                        if(decl != null && !decl.IsConst && decl.UsingKeyword.IsKind(SyntaxKind.None) && (type = semanticModel.GetSemanticInfo(decl.Declaration.Type).Type) != null && type.Kind != SymbolKind.PointerType &&
                                                                           !type.ToDisplayParts().Any(part => part.Symbol is TypeSymbol { IsAnonymousType: true }) &&
                                                                           decl.Declaration.Variables.Any(
                                                                               var =>
                                                                               tabooIds.Contains(var.Identifier.ValueText) ||
                                                                               (var.InitializerOpt != null && var.InitializerOpt.Value is InitializerExpressionSyntax)
                                                                               )
                                                                            == false)
                                                                        {
                                                                            // Every declarator loses its initializer, so `int a
                                                                            // = 1, b, c = list[0];` becomes `int a, b, c;`.
                                                                            var v = decl.ReplaceNodes(decl.Declaration.Variables,
                                                                                                     oldVarDecl => oldVarDecl.ReplaceNode(oldVarDecl.InitializerOpt, (EqualsValueClauseSyntax)null));

                                                                            // The written type becomes the semantic type's
                                                                            // shortest name at this declaration, turning `var
                                                                            // list` into `List<int> list`, and the statement's
                                                                            // leading trivia moves onto the new type.
                                                                            declarations.Add(v.ReplaceNode(v.Declaration.Type, Roslyn.Compilers.CSharp.Syntax.ParseTypeName(type.ToMinimalDisplayString(semanticModel.SyntaxTree.GetLocation(decl), semanticModel), 0)
                                                                                                                                             .
                                                                                                                                             WithLeadingTrivia
                                                                                                                                             (v.
                                                                                                                                              GetLeadingTrivia
                                                                                                                                              ())));
                                                                            // Only initialized declarators leave an assignment
                                                                            // behind, so `int x;` vanishes from its place.
                                                                            statements.AddRange(
                                                                                decl.Declaration.Variables.Where(
                                                                                    var => var.InitializerOpt != null).Select(
                                                                                        var =>
                                                                                        {
                                                                                            // Lambda bodies in the initializer are rewritten
                                                                                            // here, after this declaration was added, so
                                                                                            // `Func<int> f = () => { int y = 2; ... }` hoists f
                                                                                            // and then y.
                                                                                            var newInitializerValue = var.InitializerOpt.Value.ReplaceNodes(
                                                                                                statement.DescendentNodes<BlockSyntax>(block => block.Statements.Count > 0),
                                                                                                block => processBlock(block));
                                                                                            // The default SyntaxToken asks for the assignment
                                                                                            // kind's own `=` token.
                                                                                            return Roslyn.Compilers.CSharp.Syntax.ExpressionStatement(
                                                                                            Roslyn.Compilers.CSharp.Syntax.BinaryExpression(
                                                                                                SyntaxKind.AssignExpression,
                                                                                                Roslyn.Compilers.CSharp.Syntax.
                                                                                                    IdentifierName(var.Identifier),
                                                                                                new SyntaxToken(),
                                                                                                newInitializerValue));
                                                                                        }));
                                                                        }
                                                                        else
                                                                        {
                                                                            // Statements that stay still get their outermost
                                                                            // non-empty blocks rewritten; deeper blocks are
                                                                            // reached by processBlock's own recursion.
                                                                            statements.Add(
                                                                                 statement.ReplaceNodes(
                                                                                 statement.DescendentNodes<BlockSyntax>(block => block.Statements.Count > 0),
                                                                                 block => processBlock(block)));
                                                                        }
                                                                        return statements;
                                                                    })), oldBlock.CloseBraceToken);
            newBody = processBlock(oldMethod.BodyOpt);
            // The marker replaces the first remaining statement's leading trivia even when nothing
            // was hoisted; when no statement remains, as for a body of only `int x;`, no marker is
            // added.
            return oldMethod.ReplaceNode(oldMethod.BodyOpt, newBody.Update(newBody.OpenBraceToken, Roslyn.Compilers.CSharp.Syntax.List(declarations.Concat(newBody.Statements.Any() ? newBody.ReplaceNode(newBody.Statements.First(), newBody.Statements.First().WithLeadingTrivia(new[] { Roslyn.Compilers.CSharp.Syntax.Comment("//End of declarations" + Environment.NewLine) })).Statements : newBody.Statements)), newBody.CloseBraceToken));

        }
    }
}
