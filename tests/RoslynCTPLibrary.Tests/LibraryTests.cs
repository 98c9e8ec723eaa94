/*
 * Compiles small snippets against the runtime's platform assemblies and checks
 * DeclarationSeparator's output as normalized text, then exercises each extension method on parsed
 * trees. Separate wraps a member in an unsafe class with using directives. It processes the first
 * method-like member found and returns normalized text with LF line endings, so expected results
 * can be written as raw strings.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using RoslynCTPLibrary.Attributes;
using RoslynCTPLibrary.Extensions;
using RoslynCTPLibrary.Refactoring;
using Xunit;

namespace RoslynCTPLibrary.Tests
{
    public class LibraryTests
    {
        private static SemanticModel Compile(string code)
        {
            var tree = CSharpSyntaxTree.ParseText(code);
            // Referencing every trusted platform assembly lets types such as List<int> and
            // StringBuilder resolve.
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator).Select(path => MetadataReference.CreateFromFile(path));
            return CSharpCompilation.Create("Test", new[] { tree }, references).GetSemanticModel(tree);
        }

        private static T First<T>(SemanticModel semanticModel) where T : SyntaxNode
        {
            // Document order, so the outermost or earliest node of the kind wins.
            return semanticModel.SyntaxTree.GetRoot().DescendantNodes().OfType<T>().First();
        }

        private static string Separate(string method)
        {
            // The unsafe modifier lets the `int*` local compile, and the usings let List and Func
            // resolve.
            var semanticModel = Compile("using System; using System.Collections.Generic; unsafe class C { " + method + " }");
            var newMethod = DeclarationSeparator.ProcessMethod(First<BaseMethodDeclarationSyntax>(semanticModel), semanticModel);
            // NormalizeWhitespace writes CRLF by default and the marker comment ends with
            // Environment.NewLine, so line endings are unified before comparing.
            return newMethod.NormalizeWhitespace().ToFullString().Replace("\r\n", "\n");
        }

        [Fact]
        public void SeparatesDeclarationsWithTheirTypesWrittenOut()
        {
            // b has no initializer, so it appears only in the hoisted `int a, b, c;` and leaves no
            // statement behind.
            Assert.Equal("""
                void M()
                {
                    List<int> list;
                    int a, b, c;
                    //End of declarations

                    list = new List<int>();
                    list.Add(1);
                    a = 1;
                    c = list[0];
                }
                """, Separate("void M() { var list = new List<int>(); list.Add(1); int a = 1, b, c = list[0]; }"));
            // With the only statement hoisted, nothing remains to carry the marker comment.
            Assert.Equal("void M()\n{\n    int x;\n}", Separate("void M() { int x; }"));
        }

        [Fact]
        public void MovesDeclarationsOfNestedBlocksAndLambdaBodies()
        {
            // x comes before f because the if statement precedes it, and y follows f because the
            // lambda body is rewritten while f's assignment is built.
            Assert.Equal("""
                C()
                {
                    int x;
                    Func<int> f;
                    int y;
                    //End of declarations

                    if (true)
                    {
                        x = 1;
                    }

                    f = () =>
                    {
                        y = 2;
                        return y;
                    };
                }
                """, Separate("C() { if (true) { int x = 1; } Func<int> f = () => { int y = 2; return y; }; }"));
        }

        [Fact]
        public void LeavesRepeatedNamesPointersArrayInitializersConstantsUsingsRefsAndAnonymousTypesInPlace()
        {
            // t and i are each declared twice, so all their declarations stay; the others are kept
            // for their pointer type, array initializer, ref, const, using and anonymous element
            // type. Only k moves, with the marker on the first if.
            Assert.Equal("""
                void M()
                {
                    int k;
                    //End of declarations

                    if (true)
                    {
                        int t = 1;
                    }
                    else
                    {
                        int t = 2;
                    }

                    for (int i = 0; i < 1; i++)
                    {
                    }

                    if (true)
                    {
                        int i = 1;
                    }

                    int* p = null;
                    int[] a =
                    {
                        1
                    };
                    ref int r = ref a[0];
                    const int n = 1;
                    using var d = new System.IO.MemoryStream();
                    var o = new[]
                    {
                        new
                        {
                            X = n
                        }
                    };
                    k = 0;
                }
                """, Separate("void M() { if (true) { int t = 1; } else { int t = 2; } for (int i = 0; i < 1; i++) { } if (true) { int i = 1; } int* p = null; int[] a = { 1 }; ref int r = ref a[0]; const int n = 1; using var d = new System.IO.MemoryStream(); var o = new[] { new { X = n } }; int k = 0; }"));
        }

        [Fact]
        public void FindsNodes()
        {
            var semanticModel = Compile("class Outer { class C { void M() { if (true) { return; } } void N() { } } }");
            var method = First<MethodDeclarationSyntax>(semanticModel);
            var returnStatement = First<ReturnStatementSyntax>(semanticModel);

            // The search from the class stops at M's body, so the if block inside it is not
            // returned, and N's empty body fails the predicate.
            Assert.Equal(new[] { method.Body }, method.Parent.DescendentNodes<BlockSyntax>(block => block.Statements.Count > 0));
            Assert.Equal(new[] { returnStatement.Parent, method.Body }, returnStatement.Ancestors<BlockSyntax>());
            Assert.Equal(new[] { method.Body }, returnStatement.Ancestors<BlockSyntax>(block => block.Parent == method));
            // Index 0 is the block nearest the return statement.
            Assert.Equal(new[] { returnStatement.Parent }, returnStatement.Ancestors<BlockSyntax>((block, index) => index == 0));
            Assert.Same(semanticModel.SyntaxTree.GetRoot(), returnStatement.GetRoot());
            // The nearest enclosing type is C, not Outer.
            Assert.Equal("C", method.GetOwnerType().Identifier.Text);
        }

        [Fact]
        public void ReadsProperties()
        {
            // D is an expression-bodied property and E has an expression-bodied accessor, so
            // neither counts as auto-implemented.
            var semanticModel = Compile("class C { int A { get; set; } int B { get { return 1; } } int D => 1; int E { get => 1; } }");
            var properties = semanticModel.SyntaxTree.GetRoot().DescendantNodes().OfType<PropertyDeclarationSyntax>().ToArray();

            Assert.True(properties[0].IsAutoImplemented());
            Assert.False(properties[1].IsAutoImplemented());
            Assert.False(properties[2].IsAutoImplemented());
            Assert.False(properties[3].IsAutoImplemented());
            Assert.Equal(SyntaxKind.SetAccessorDeclaration, properties[0].GetSetAccessor().Kind());
            Assert.Equal(SyntaxKind.GetAccessorDeclaration, properties[1].GetGetAccessor().Kind());
            Assert.Null(properties[1].GetSetAccessor());
        }

        [Fact]
        public void GivesTheSemanticTypeOfAVariableDeclaration()
        {
            var semanticModel = Compile("class C { void M() { var builder = new System.Text.StringBuilder(); } }");

            // The declaration is written with var, so this checks that the inferred type is
            // returned.
            Assert.Equal("System.Text.StringBuilder", First<VariableDeclarationSyntax>(semanticModel).GetSemanticType(semanticModel).ToDisplayString());
        }

        [Fact]
        public void ReplacesNodesWithAOneArgumentFunction()
        {
            var expression = SyntaxFactory.ParseExpression("a + b");

            // WithTriviaFrom carries the spaces over, so the output keeps the `A + B` spacing.
            Assert.Equal("A + B", expression.ReplaceNodes(expression.DescendantNodes().OfType<IdentifierNameSyntax>(), name => SyntaxFactory.IdentifierName(name.Identifier.Text.ToUpper()).WithTriviaFrom(name)).ToFullString());
        }

        [Fact]
        public void MarksPropertiesOnly()
        {
            // Both attribute classes must be applicable to properties only.
            Assert.Equal(AttributeTargets.Property, typeof(FiresEventOnChange).GetCustomAttribute<AttributeUsageAttribute>().ValidOn);
            Assert.Equal(AttributeTargets.Property, typeof(FiresEventOnQuery).GetCustomAttribute<AttributeUsageAttribute>().ValidOn);
        }
    }
}
