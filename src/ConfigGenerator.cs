/*
 * Roslyn incremental source generator that turns each class marked with the global-namespace
 * Config attribute into a Unity ScriptableObject named after it plus "Config". That class holds a
 * public copy of every field that carries the ToConfig attribute. Initialize filters class
 * declarations by syntax, confirms the attribute semantically, gathers all matches into one array
 * and pairs it with the compilation, so Execute runs once over every config type. Execute writes
 * one file per type and two shared files, ConfigLocator and SystemConfigsReferences, whose lines
 * come from the same per-type Name and Multiple data and must agree member for member. Multiple
 * decides whether a type is held as a string and filed under the multiple dictionary, or as an
 * AssetReference under the single one.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

[Generator]
public class ConfigGenerator : IIncrementalGenerator
{
    /// <summary>
    /// Collect turns the matches into a single array and the compilation is combined in, so any
    /// change to the compilation reruns Execute for all config types together, never for one type
    /// alone.
    /// </summary>
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        // 1. Находим все классы с атрибутом Config
        var configClasses = context.SyntaxProvider
            .CreateSyntaxProvider(
                predicate: static (s, _) => IsConfigCandidate(s),
                transform: static (ctx, _) => GetConfigType(ctx))
            .Where(static m => m is not null)
            .Collect();

        // 2. Объединяем с информацией о компиляции
        var compilationAndConfigs = configClasses.Combine(context.CompilationProvider);

        // 3. Генерируем код
        context.RegisterSourceOutput(compilationAndConfigs,
            static (spc, source) => Execute(spc, source.Left!, source.Right));
    }

    /// <summary>
    /// Cheap syntax-only filter run on every node: any class declaration with at least one
    /// attribute list passes, whatever the attribute, while records and structs never do.
    /// GetConfigType does the real semantic check.
    /// </summary>
    private static bool IsConfigCandidate(SyntaxNode node)
        => node is ClassDeclarationSyntax { AttributeLists.Count: > 0 };

    private static INamedTypeSymbol? GetConfigType(GeneratorSyntaxContext context)
    {
        // The cast cannot fail because IsConfigCandidate only lets ClassDeclarationSyntax through.
        // For a partial class, each declaration that carries attributes reaches here and yields
        // the same symbol.
        var classDecl = (ClassDeclarationSyntax)context.Node;
        var symbol = context.SemanticModel.GetDeclaredSymbol(classDecl);
        
        if (symbol is null) return null;

        // A metadata name with no namespace resolves only a type named Config in the global
        // namespace. When the compilation has none, every candidate maps to null and the Where in
        // Initialize drops it.
        var configAttribute = context.SemanticModel.Compilation
            .GetTypeByMetadataName("Config");

        if (configAttribute is null) return null;

        // The comparison is on the exact attribute class, so an attribute that merely derives from
        // Config does not make the class a config type.
        return symbol.GetAttributes().Any(attr => 
            SymbolEqualityComparer.Default.Equals(attr.AttributeClass, configAttribute))
            ? symbol
            : null;
    }

    private static void Execute(
        SourceProductionContext context,
        ImmutableArray<INamedTypeSymbol?> configTypes,
        Compilation compilation)
    {
        // With no config types nothing is emitted at all, including the locator and references
        // files.
        if (configTypes.IsDefaultOrEmpty) return;

        // A partial class with attributes on two of its declarations is found twice; keep it once.
        var validTypes = configTypes.Where(t => t is not null).Select(t => t!).Distinct<INamedTypeSymbol>(SymbolEqualityComparer.Default).ToList();
        if (!validTypes.Any()) return;

        // Получаем атрибуты из компиляции
        var configAttributeSymbol = compilation.GetTypeByMetadataName("Config");
        var toConfigAttributeSymbol = compilation.GetTypeByMetadataName("ToConfig");

        // Config must already resolve for any type to get this far, since GetConfigType returns
        // null otherwise. In practice, then, CFG001 reports a compilation that uses Config but has
        // no global ToConfig type, and generation stops for every file.
        if (configAttributeSymbol is null || toConfigAttributeSymbol is null)
        {
            var descriptor = new DiagnosticDescriptor(
                "CFG001", "Missing attributes",
                "Config or ToConfig attribute not found", 
                "Configuration",
                DiagnosticSeverity.Error, true);
            // Location.None puts the error on the project as a whole rather than on a source line.
            context.ReportDiagnostic(Diagnostic.Create(descriptor, Location.None));
            return;
        }

        // The three kinds of file must stay in step. The locator reads the member names and the
        // Multiple flag that the references class declares from the same attribute data.
        GenerateConfigFiles(context, validTypes, configAttributeSymbol, toConfigAttributeSymbol, compilation);
        GenerateConfigLocator(context, validTypes, configAttributeSymbol, compilation);
        GenerateSystemConfigsReferences(context, validTypes, configAttributeSymbol, compilation);
    }

    private static void GenerateConfigFiles(
        SourceProductionContext context,
        List<INamedTypeSymbol> configTypes,
        INamedTypeSymbol configAttributeSymbol,
        INamedTypeSymbol toConfigAttributeSymbol,
        Compilation compilation)
    {
        // Each config type gets its own file and its own using set, so one type's field namespaces
        // never leak into another's file.
        foreach (var configType in configTypes)
        {
            var usings = new HashSet<string>();
            var fieldsBuilder = new StringBuilder();

            // Processing fields
            foreach (var member in configType.GetMembers().OfType<IFieldSymbol>())
            {
                // Every field counts, whatever its accessibility or staticness, as long as it
                // carries exactly the ToConfig attribute; properties are ignored. Each field is
                // written out as a public instance field under the same name.
                if (member.GetAttributes().Any(attr => 
                    SymbolEqualityComparer.Default.Equals(attr.AttributeClass, toConfigAttributeSymbol)))
                {
                    // Adds a using for each marked field's namespace, and its element and type
                    // arguments', so the minimally qualified type names written below still
                    // resolve in the generated file.
                    AddUsings(member.Type, usings);

                    // For example, a field Dictionary<string, List<Item>> Loot becomes "public
                    // Dictionary<string, List<Item>> Loot;".
                    var typeDisplayName = GetTypeDisplayName(member.Type, compilation);
                    fieldsBuilder.AppendLine($"public {typeDisplayName} {member.Name};");
                }
            }

            // Add necessary usings
            usings.Add("using UnityEngine;");
            // The config class derives from ScriptableObject, which needs UnityEngine; the
            // addressables using goes into every config file whether or not a field needs it.
            usings.Add("using UnityEngine.AddressableAssets;");

            // Get Config attribute parameters
            var attributeData = configType.GetAttributes()
                .FirstOrDefault(attr => SymbolEqualityComparer.Default.Equals(attr.AttributeClass, configAttributeSymbol));
            
            var menuPath = "Configuration/Custom";
            var multiple = false;

            if (attributeData is not null)
            {
                // Takes the first constructor argument typed as string, wherever it sits, so
                // [Config("Game/Items")] makes the asset menu entry Game/Items. Without such an
                // argument the default path above is kept.
                var menuPathArg = attributeData.ConstructorArguments.FirstOrDefault(arg => arg.Type?.Name == "String");
                if (menuPathArg.Value is not null)
                {
                    menuPath = menuPathArg.Value.ToString() ?? menuPath;
                }

                // Only a named argument is read, as in [Config(Multiple = true)], and when it is
                // absent the type counts as single. The locator and references generators repeat
                // this same lookup, and all three must agree.
                var multipleArg = attributeData.NamedArguments.FirstOrDefault(arg => arg.Key == "Multiple");
                if (multipleArg.Value.Value is not null)
                {
                    // The named argument's constant holds a boxed bool, so the cast recovers true
                    // or false directly.
                    multiple = (bool)multipleArg.Value.Value!;
                }
            }

            // Generate config file
            var fileNamespace = configType.ContainingNamespace.IsGlobalNamespace ? "" : configType.ContainingNamespace.ToDisplayString();
            // For example, type Bag produces class BagConfig in file BagConfig.Generated.cs. Only
            // the simple name is used, so a nested or generic type yields a top-level, non-generic
            // class.
            var configName = configType.Name + "Config";
            var sourceFileName = $"{configName}.Generated.cs";

            var generatedCode = new StringBuilder();

            // CS0105 is the compiler warning for a using directive that appears twice; it is
            // switched off only around the using block and restored before any type code.
            generatedCode.AppendLine("#pragma warning disable CS0105");

            // Usings
            foreach (var u in usings.OrderBy(u => u))
            {
                generatedCode.AppendLine(u);
            }

            generatedCode.AppendLine("#pragma warning restore CS0105");

            generatedCode.AppendLine();

            // Namespace
            if (!string.IsNullOrEmpty(fileNamespace))
            {
                generatedCode.AppendLine($"namespace {fileNamespace}");
                generatedCode.AppendLine("{");
            }

            // Class definition
            generatedCode.AppendLine($@"[CreateAssetMenu(fileName = ""{configName}"", menuName = ""{menuPath}"")]
public class {configName} : ScriptableObject
{{");
            // Each entry in fieldsBuilder already ends with a newline, so the closing brace
            // follows on its own line.
            generatedCode.Append(fieldsBuilder.ToString());
            generatedCode.AppendLine("}");

            if (!string.IsNullOrEmpty(fileNamespace))
            {
                generatedCode.AppendLine("}");
            }

            // Add source
            context.AddSource(sourceFileName, generatedCode.ToString());
        }
    }

    /// <summary>
    /// Builds the body of ConfigLocator's partial LoadConfigs method. It loads the
    /// SystemConfigsReferences asset and registers, for each config type, the generated config
    /// class against the member of that asset named after the type.
    /// </summary>
    private static void GenerateConfigLocator(
        SourceProductionContext context,
        List<INamedTypeSymbol> configTypes,
        INamedTypeSymbol configAttributeSymbol,
        Compilation compilation)
    {
        var usings = new HashSet<string>();
        var loadContent = new StringBuilder();

        foreach (var configType in configTypes)
        {
            var configNamespace = configType.ContainingNamespace.IsGlobalNamespace ? "" : configType.ContainingNamespace.ToDisplayString();
            if (!string.IsNullOrEmpty(configNamespace))
            {
                usings.Add($"using {configNamespace};");
            }

            var attributeData = configType.GetAttributes()
                .FirstOrDefault(attr => SymbolEqualityComparer.Default.Equals(attr.AttributeClass, configAttributeSymbol));
            
            var multiple = false;
            if (attributeData is not null)
            {
                var multipleArg = attributeData.NamedArguments.FirstOrDefault(arg => arg.Key == "Multiple");
                if (multipleArg.Value.Value is not null)
                {
                    multiple = (bool)multipleArg.Value.Value!;
                }
            }

            var configName = configType.Name + "Config";
            // The generated config class lies in the config type's namespace whether that type is
            // nested or generic, so Game.Shop.Bag and Game.Bag<T> both yield typeof(Game.BagConfig).
            var qualifiedTypeName = string.IsNullOrEmpty(configNamespace) ? configType.Name : $"{configNamespace}.{configType.Name}";

            // Multiple types go to _multipleConfigReferences with their string member and single
            // ones to _singleConfigReferences with their AssetReference member, matching what
            // GenerateSystemConfigsReferences declares. For example, Game.Bag with Multiple = true
            // gives _multipleConfigReferences.Add(typeof(Game.BagConfig),
            // systemConfigsReferences.Bag);.
            if (multiple)
            {
                loadContent.AppendLine($"_multipleConfigReferences.Add(typeof({qualifiedTypeName}Config), systemConfigsReferences.{configType.Name});");
            }
            else
            {
                loadContent.AppendLine($"_singleConfigReferences.Add(typeof({qualifiedTypeName}Config), systemConfigsReferences.{configType.Name});");
            }
        }

        // UnityEngine is needed for the Resources.Load call in the method body.
        usings.Add("using UnityEngine;");

        var generatedCode = new StringBuilder();

        generatedCode.AppendLine("#pragma warning disable CS0105");

        // Usings
        foreach (var u in usings.OrderBy(u => u))
        {
            generatedCode.AppendLine(u);
        }

        generatedCode.AppendLine("#pragma warning restore CS0105");

        generatedCode.AppendLine();

        // Resources.Load finds the asset named SystemConfigsReferences in a Resources folder at
        // run time, and the registration lines are inserted right after this load.
        generatedCode.AppendLine(@"namespace Code.Infrastructure.Configs
{
    public partial class ConfigLocator
    {
        partial void LoadConfigs()
        {
            SystemConfigsReferences systemConfigsReferences = Resources.Load<SystemConfigsReferences>(""SystemConfigsReferences"");");
        generatedCode.Append(loadContent.ToString());
        generatedCode.AppendLine(@"        }
    }
}");

        context.AddSource("ConfigLocator.Generated.cs", generatedCode.ToString());
    }

    /// <summary>
    /// Declares one public member per config type, named exactly as the type, so the locator's
    /// systemConfigsReferences.&lt;Name&gt; lines bind to it.
    /// </summary>
    private static void GenerateSystemConfigsReferences(
        SourceProductionContext context,
        List<INamedTypeSymbol> configTypes,
        INamedTypeSymbol configAttributeSymbol,
        Compilation compilation)
    {
        var usings = new HashSet<string>();
        var members = new StringBuilder();

        foreach (var configType in configTypes)
        {
            var configNamespace = configType.ContainingNamespace.IsGlobalNamespace ? "" : configType.ContainingNamespace.ToDisplayString();
            if (!string.IsNullOrEmpty(configNamespace))
            {
                usings.Add($"using {configNamespace};");
            }

            var attributeData = configType.GetAttributes()
                .FirstOrDefault(attr => SymbolEqualityComparer.Default.Equals(attr.AttributeClass, configAttributeSymbol));
            
            var multiple = false;
            if (attributeData is not null)
            {
                var multipleArg = attributeData.NamedArguments.FirstOrDefault(arg => arg.Key == "Multiple");
                if (multipleArg.Value.Value is not null)
                {
                    multiple = (bool)multipleArg.Value.Value!;
                }
            }

            // A multiple type is held as a plain string and a single one as an AssetReference; for
            // example, Bag with Multiple = true gives "public string Bag;".
            if (multiple)
            {
                members.AppendLine($"public string {configType.Name};");
            }
            else
            {
                // Addressables is imported only when at least one single type needs
                // AssetReference.
                usings.Add("using UnityEngine.AddressableAssets;");
                members.AppendLine($"public AssetReference {configType.Name};");
            }
        }

        var generatedCode = new StringBuilder();

        generatedCode.AppendLine("#pragma warning disable CS0105");

        // Usings
        foreach (var u in usings.OrderBy(u => u))
        {
            generatedCode.AppendLine(u);
        }

        generatedCode.AppendLine("#pragma warning restore CS0105");

        generatedCode.AppendLine();

        generatedCode.AppendLine(@"namespace Code.Infrastructure.Configs
{
    public partial class SystemConfigsReferences
    {");
        generatedCode.Append(members.ToString());
        generatedCode.AppendLine(@"    }
}");

        context.AddSource("SystemConfigsReferences.Generated.cs", generatedCode.ToString());
    }

    /// <summary>
    /// Recurses through array element types and generic type arguments, so List&lt;Game.Item&gt;[]
    /// adds using System.Collections.Generic; and using Game;. Types in the global namespace add
    /// nothing.
    /// </summary>
    private static void AddUsings(ITypeSymbol typeSymbol, HashSet<string> usings)
    {
        if (typeSymbol is IArrayTypeSymbol arrayType)
        {
            AddUsings(arrayType.ElementType, usings);
            return;
        }

        if (typeSymbol.ContainingNamespace is not null && !typeSymbol.ContainingNamespace.IsGlobalNamespace)
        {
            usings.Add($"using {typeSymbol.ContainingNamespace.ToDisplayString()};");
        }

        if (typeSymbol is INamedTypeSymbol namedType)
        {
            foreach (var typeArgument in namedType.TypeArguments)
                AddUsings(typeArgument, usings);
        }
    }

    private static string GetTypeDisplayName(ITypeSymbol typeSymbol, Compilation compilation)
    {
        // Generic types are rebuilt from the bare definition name and recursively formatted
        // arguments, so int? comes out as Nullable<int>, which resolves through the using System
        // that AddUsings adds for it. Everything else, arrays included, takes the minimally
        // qualified form, for example Item[] or string.
        if (typeSymbol is INamedTypeSymbol namedType && namedType.IsGenericType)
        {
            var typeArguments = namedType.TypeArguments.Select(t => GetTypeDisplayName(t, compilation)).ToArray();
            var constructedFrom = namedType.ConstructedFrom.Name;
            return $"{constructedFrom}<{string.Join(", ", typeArguments)}>";
        }
        
        return typeSymbol.ToDisplayString(SymbolDisplayFormat.MinimallyQualifiedFormat);
    }
}

internal static class SymbolExtensions
{
    /// <summary>
    /// True when any attribute on the symbol has exactly this attribute class; an attribute class
    /// derived from it does not count.
    /// </summary>
    public static bool HasAttribute(this ISymbol symbol, INamedTypeSymbol attributeSymbol)
    {
        return symbol.GetAttributes().Any(attr => 
            SymbolEqualityComparer.Default.Equals(attr.AttributeClass, attributeSymbol));
    }
}
