/*
 * Test helper: compiles one source string, runs a single incremental generator over it and returns
 * that generator's result; Generated reads back one output by hint name.
 */
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Code.Tests
{
    // Runs one generator on a compilation of the given source, as the compiler would.
    public static class GeneratorRun
    {
        public static GeneratorRunResult Run(IIncrementalGenerator generator, string source, bool withAttributes = true)
        {
            var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
            // On .NET, object lives in System.Private.CoreLib, so System.Runtime.dll from the same
            // folder is added too; the SceneIdEnum assembly supplies the project's attributes.
            var references = new[] { typeof(object).Assembly.Location, Path.Combine(runtime, "System.Runtime.dll") }
                .Concat(withAttributes ? new[] { typeof(SceneIdEnum).Assembly.Location } : new string[0])
                .Select(path => MetadataReference.CreateFromFile(path));
            var compilation = CSharpCompilation.Create("Sample", new[] { CSharpSyntaxTree.ParseText(source) }, references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            return CSharpGeneratorDriver.Create(generator).RunGenerators(compilation).GetRunResult().Results.Single();
        }

        public static string Generated(this GeneratorRunResult result, string hintName)
            => result.GeneratedSources.Single(s => s.HintName == hintName).SourceText.ToString();
    }
}
