/*
 * Reads the source file, builds a semantic model for it against the runtime's platform assemblies,
 * rewrites each method-like member's body in one pass over the tree and prints the normalized
 * text.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using RoslynCTPLibrary.Extensions;
using RoslynCTPLibrary.Refactoring;

namespace SampleCTPProject
{
    public static class Program
    {
        // Separates the declarations of every method and constructor of the C# file named by the one argument, and prints the file.
        public static void Main(string[] args)
        {
            var tree = CSharpSyntaxTree.ParseText(File.ReadAllText(args[0]), path: args[0]);
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator).Select(path => MetadataReference.CreateFromFile(path));
            var semanticModel = CSharpCompilation.Create("Sample", new[] { tree }, references).GetSemanticModel(tree);
            var root = tree.GetRoot();
            // Bodiless members are skipped because ProcessMethod reads the body at once, and the
            // one-argument ReplaceNodes hands it original nodes, which the semantic model can
            // resolve.
            var newRoot = root.ReplaceNodes(root.DescendentNodes<BaseMethodDeclarationSyntax>(method => method.Body != null), method => DeclarationSeparator.ProcessMethod(method, semanticModel));
            Console.WriteLine(newRoot.NormalizeWhitespace().ToFullString());
        }
    }
}
