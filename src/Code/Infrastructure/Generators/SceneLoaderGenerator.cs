/*
 * Roslyn incremental generator that finds enums marked with the attribute type whose metadata name
 * is SceneIdEnum and turns their members into scene-loaded callbacks. Initialize filters enum
 * declarations, keeps only attributed enum symbols and collects them for Execute. Execute writes
 * one file with the SceneLoader SetupScenesInfo body, which fills _scenesActions, plus a handler
 * interface per distinct member name.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace Code.Infrastructure.Generators
{
    [Generator]
    public class SceneLoaderGenerator : IIncrementalGenerator
    {
        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            // The cheap syntax check runs on every node and the semantic step only on enums; nulls
            // are dropped and Collect merges all matches, so Execute sees every enum in one call.
            IncrementalValueProvider<ImmutableArray<INamedTypeSymbol>> enums =
                context.SyntaxProvider.CreateSyntaxProvider(
                        static (s, _) => IsSyntaxTargetForGeneration(s),
                        static (ctx, _) => GetSemanticTargetForGeneration(ctx))
                    .Where(static m => m is not null)
                    .Collect();

            context.RegisterSourceOutput(enums,
                static (spc, source) => Execute(spc, source));
        }

        private static bool IsSyntaxTargetForGeneration(SyntaxNode node)
            => node is EnumDeclarationSyntax;

        private static INamedTypeSymbol GetSemanticTargetForGeneration(GeneratorSyntaxContext context)
        {
            var enumDeclarationSyntax = (EnumDeclarationSyntax)context.Node;
            var symbol = context.SemanticModel.GetDeclaredSymbol(enumDeclarationSyntax);
            // A null return removes the node through the Where filter.
            if (symbol == null || symbol.TypeKind != TypeKind.Enum)
                return null;

            // The name has no namespace, so only an attribute type SceneIdEnum in the global
            // namespace matches; if none resolves, nothing is generated.
            var sceneIdEnumAttribute = context.SemanticModel.Compilation.GetTypeByMetadataName("SceneIdEnum");
            if (sceneIdEnumAttribute == null)
                return null;

            if (symbol.GetAttributes().Any(attr => 
                    SymbolEqualityComparer.Default.Equals(attr.AttributeClass, sceneIdEnumAttribute)))
            {
                return symbol;
            }

            return null;
        }
        
        private static void Execute(SourceProductionContext context, ImmutableArray<INamedTypeSymbol> enums)
        {
            // Without attributed enums no file is emitted; C# then drops calls to the
            // unimplemented partial SetupScenesInfo.
            if (enums.IsDefaultOrEmpty)
                return;

            var enumList = enums.Where(e => e != null).ToList();
            if (!enumList.Any())
                return;

            var builder = new StringBuilder();
            var callbackCases = new StringBuilder();
            var interfaces = new StringBuilder();
            var interfaceNames = new HashSet<string>();

            foreach (var enumSymbol in enumList)
            {
                if (enumSymbol.TypeKind != TypeKind.Enum)
                    continue;

                // Enum members are static fields of the enum type; member Gameplay of a global
                // enum SceneId yields IOnGameplaySceneLoadedHandler and a key
                // global::SceneId.Gameplay.
                var constFields = enumSymbol.GetMembers().OfType<IFieldSymbol>()
                    .Where(f => f.IsStatic && f.Type?.Equals(enumSymbol, SymbolEqualityComparer.Default) != false);

                foreach (var field in constFields)
                {
                    var sceneName = field.Name;
                    // Members of the same name in two enums share one handler interface.
                    if (interfaceNames.Add(sceneName))
                        interfaces.AppendLine($@"
    public interface IOn{sceneName}SceneLoadedHandler : IGlobalSubscriber
    {{
        void On{sceneName}SceneLoaded();
    }}");

                    // The key is fully qualified, so an enum in the global namespace or nested in
                    // a class resolves too.
                    callbackCases.AppendLine($@"
            _scenesActions.Add({enumSymbol.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}.{sceneName}, () => _eventBus.RaiseEvent<IOn{sceneName}SceneLoadedHandler>(h => h.On{sceneName}SceneLoaded()));
");
                }
            }

            // All scene enums share one file and one SetupScenesInfo body.
            builder.AppendLine($@"#nullable enable
#pragma warning disable CS0105
using Code.Infrastructure.EventBus;
#pragma warning restore CS0105

namespace Code.Infrastructure.SceneLoader
{{
    public partial class SceneLoader
    {{
        partial void SetupScenesInfo()
        {{
{callbackCases}
        }}
    }}
    
{interfaces}
}}
");
            
            // The hint name is fixed and may be added only once per run, so every enum goes into
            // this single source.
            context.AddSource("SceneLoader.Generated.g.cs", SourceText.From(builder.ToString(), Encoding.UTF8));
        }

    }
}
