// Stands in for the Roslyn CTP's Roslyn.Compilers.CSharp (2011), which no registry serves. The CTP's types are the
// same-named types of Microsoft.CodeAnalysis; this holds only what RoslynCTPLibrary calls that Microsoft.CodeAnalysis
// names otherwise, and hands each on to Microsoft.CodeAnalysis.CSharp.
using System;
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Roslyn.Compilers.CSharp
{
    public static class CtpExtensions
    {
        extension(BaseMethodDeclarationSyntax method)
        {
            public BlockSyntax BodyOpt => method.Body;
        }

        extension(AccessorDeclarationSyntax accessor)
        {
            public BlockSyntax BodyOpt => accessor.Body;
        }

        extension(VariableDeclaratorSyntax declarator)
        {
            public EqualsValueClauseSyntax InitializerOpt => declarator.Initializer;
        }

        extension(SyntaxKind)
        {
            public static SyntaxKind AssignExpression => SyntaxKind.SimpleAssignmentExpression;
        }

        public static IEnumerable<SyntaxNode> DescendentNodes(this SyntaxNode node, Func<SyntaxNode, bool> descendIntoChildren = null)
        {
            return node.DescendantNodes(descendIntoChildren);
        }

        public static TypeInfo GetSemanticInfo(this SemanticModel semanticModel, ExpressionSyntax expression)
        {
            // Gives type information only, unlike the CTP's semantic info, which also held the
            // symbol that the expression binds to.
            return semanticModel.GetTypeInfo(expression);
        }

        public static Location GetLocation(this SyntaxTree syntaxTree, SyntaxNode node)
        {
            return syntaxTree.GetLocation(node.Span);
        }

        public static string ToMinimalDisplayString(this ISymbol symbol, Location location, SemanticModel semanticModel)
        {
            return symbol.ToMinimalDisplayString(semanticModel, location.SourceSpan.Start);
        }
    }

    public static class Syntax
    {
        public static SyntaxList<TNode> List<TNode>(IEnumerable<TNode> nodes) where TNode : SyntaxNode
        {
            return SyntaxFactory.List(nodes);
        }

        public static TypeSyntax ParseTypeName(string text, int offset)
        {
            return SyntaxFactory.ParseTypeName(text, offset);
        }

        public static ExpressionStatementSyntax ExpressionStatement(ExpressionSyntax expression)
        {
            return SyntaxFactory.ExpressionStatement(expression);
        }

        // The CTP built assignments as binary expressions; a default operator token stands for the kind's own token.
        public static ExpressionSyntax BinaryExpression(SyntaxKind kind, ExpressionSyntax left, SyntaxToken operatorToken, ExpressionSyntax right)
        {
            // Only assignment kinds work here: SyntaxFactory.AssignmentExpression throws
            // ArgumentException for any other kind, such as AddExpression, which the CTP's
            // BinaryExpression accepted.
            return operatorToken.IsKind(SyntaxKind.None)
                ? SyntaxFactory.AssignmentExpression(kind, left, right)
                : SyntaxFactory.AssignmentExpression(kind, left, operatorToken, right);
        }

        public static IdentifierNameSyntax IdentifierName(SyntaxToken identifier)
        {
            return SyntaxFactory.IdentifierName(identifier);
        }

        public static SyntaxTrivia Comment(string text)
        {
            return SyntaxFactory.Comment(text);
        }
    }
}
