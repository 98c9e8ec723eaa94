/*
 * Extension methods over the syntax tree: filtered searches down and up a tree, a one-argument
 * form of node replacement, the semantic type of a declaration, and readers for property
 * accessors. DeclarationSeparator uses the outermost-match search and the replacement form to
 * rewrite nested blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Roslyn.Compilers.CSharp;

namespace RoslynCTPLibrary.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Descent stops at every TFiltered node, whether or not it passes predicate, so only
        /// outermost matches are returned: searching a class returns a method body but not an if
        /// block inside it.
        /// </summary>
        public static IEnumerable<TFiltered> DescendentNodes<TFiltered>(this SyntaxNode node, Func<TFiltered, bool> predicate) where TFiltered : SyntaxNode
        {
            return node.DescendentNodes(root => root is TFiltered == false).OfType<TFiltered>().Where(predicate);
        }

        public static TRoot ReplaceNodes<TRoot, TNode>(this TRoot root, IEnumerable<TNode> oldNodes, Func<TNode, SyntaxNode> computeReplacementNode)
            where TRoot : SyntaxNode
            where TNode : SyntaxNode
        {
            // Roslyn's callback also gets the node with its descendants already rewritten; this
            // drops that argument, so each replacement is built from the original node, which
            // still belongs to the tree a SemanticModel was made from.
            return root.ReplaceNodes(oldNodes, (oldNode, _) => computeReplacementNode(oldNode));
        }

        public static TypeSymbol GetSemanticType(this VariableDeclarationSyntax varDeclaration, SemanticModel semanticModel)
        {
            return semanticModel.GetSemanticInfo(varDeclaration.Type).Type;
        }

        public static SyntaxNode GetRoot(this SyntaxNode node)
        {
            while (node.Parent != null)
            {
                node = node.Parent;
            }
            return node;
        }

        public static TypeDeclarationSyntax GetOwnerType<TMember>(this TMember member) where TMember : MemberDeclarationSyntax
        {
            // Ancestors come nearest first, so a member of a nested class gives the nested class;
            // First throws when the member has no enclosing type.
            return member.Ancestors<TypeDeclarationSyntax>().First();
        }

        public static bool IsAutoImplemented(this PropertyDeclarationSyntax property)
        {
            // All is true when there are no accessors, so the expression-body check is what keeps
            // a property such as `int D => 1` from counting as auto-implemented.
            return property.ExpressionBody == null && property.DescendentNodes().OfType<AccessorDeclarationSyntax>().All(ac => ac.BodyOpt == null && ac.ExpressionBody == null);
        }

        public static AccessorDeclarationSyntax GetGetAccessor(this PropertyDeclarationSyntax property)
        {
            // Null when the property has no getter; SingleOrDefault throws if more than one is
            // found.
            return property.DescendentNodes().OfType<AccessorDeclarationSyntax>().SingleOrDefault(ac => ac.Kind() == SyntaxKind.GetAccessorDeclaration);
        }

        public static AccessorDeclarationSyntax GetSetAccessor(this PropertyDeclarationSyntax property)
        {
            return property.DescendentNodes().OfType<AccessorDeclarationSyntax>().SingleOrDefault(ac => ac.Kind() == SyntaxKind.SetAccessorDeclaration);
        }

        public static IEnumerable<TFiltered> Ancestors<TFiltered>(this SyntaxNode node) where TFiltered : SyntaxNode
        {
            return node.Ancestors().Where(anc => anc is TFiltered).Cast<TFiltered>();
        }

        public static IEnumerable<TFiltered> Ancestors<TFiltered>(this SyntaxNode node, Func<TFiltered, bool> predicate)
            where TFiltered : SyntaxNode
        {
            return node.Ancestors<TFiltered>().Where(predicate);
        }

        public static IEnumerable<TFiltered> Ancestors<TFiltered>(this SyntaxNode node, Func<TFiltered, int, bool> predicate)
            where TFiltered : SyntaxNode
        {
            // The index counts only TFiltered ancestors, nearest first, so index 0 is the closest
            // one.
            return node.Ancestors<TFiltered>().Where(predicate);
        }
    }
}
