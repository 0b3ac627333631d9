using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

[Generator]
public class StateMachineGenerator : IIncrementalGenerator
{
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        // Create a provider for StateMachine-decorated classes
        var stateMachineProvider = context.SyntaxProvider
            .CreateSyntaxProvider(
                predicate: static (s, _) => IsStateMachineCandidate(s),
                transform: static (ctx, _) => GetStateMachineType(ctx))
            .Where(static m => m is not null)
            .Collect();

        // Create a provider for State-decorated classes
        var stateProvider = context.SyntaxProvider
            .CreateSyntaxProvider(
                predicate: static (s, _) => IsStateCandidate(s),
                transform: static (ctx, _) => GetStateType(ctx))
            .Where(static m => m is not null)
            .Collect();
        
        // Combine all data sources and generate code
        var combined = stateMachineProvider
            .Combine(stateProvider)
            .Combine(context.CompilationProvider);
            
        context.RegisterSourceOutput(combined, 
            static (spc, source) => Execute(spc, source.Left.Left, source.Left.Right, source.Right));
    }

    private static bool IsStateMachineCandidate(SyntaxNode node)
    {
        return node is ClassDeclarationSyntax classDeclaration && 
               classDeclaration.AttributeLists.Count > 0;
    }
    
    private static bool IsStateCandidate(SyntaxNode node)
    {
        return node is ClassDeclarationSyntax classDeclaration && 
               classDeclaration.AttributeLists.Count > 0;
    }

    private static INamedTypeSymbol GetStateMachineType(GeneratorSyntaxContext context)
    {
        var typeDeclaration = (ClassDeclarationSyntax)context.Node;
        var typeSymbol = context.SemanticModel.GetDeclaredSymbol(typeDeclaration);
        
        if (typeSymbol == null)
            return null;
            
        // Look for StateMachine attribute by examining all attributes
        var stateMachineAttribute = context.SemanticModel.Compilation.GetTypeByMetadataName("StateMachine");
        if (stateMachineAttribute == null)
            return null;
            
        var hasAttribute = typeSymbol.GetAttributes()
            .Any(attr => SymbolEqualityComparer.Default.Equals(attr.AttributeClass, stateMachineAttribute));
            
        return hasAttribute ? typeSymbol : null;
    }
    
    private static INamedTypeSymbol GetStateType(GeneratorSyntaxContext context)
    {
        var typeDeclaration = (ClassDeclarationSyntax)context.Node;
        var typeSymbol = context.SemanticModel.GetDeclaredSymbol(typeDeclaration);
        
        if (typeSymbol == null)
            return null;
            
        // Look for State attribute by examining all attributes
        var stateAttribute = context.SemanticModel.Compilation.GetTypeByMetadataName("State");
        if (stateAttribute == null)
            return null;
            
        var hasAttribute = typeSymbol.GetAttributes()
            .Any(attr => SymbolEqualityComparer.Default.Equals(attr.AttributeClass, stateAttribute));
            
        return hasAttribute ? typeSymbol : null;
    }

    private static void Execute(SourceProductionContext context, 
        System.Collections.Immutable.ImmutableArray<INamedTypeSymbol> stateMachineTypes,
        System.Collections.Immutable.ImmutableArray<INamedTypeSymbol> stateTypes,
        Compilation compilation)
    {
        // Only proceed if we have actual work to do
        if (stateMachineTypes.IsDefaultOrEmpty && stateTypes.IsDefaultOrEmpty)
            return;
            
        // Convert to lists and filter out nulls
        // A partial class with attributes on two of its declarations is found twice; keep it once.
        var nonNullStateMachineTypes = stateMachineTypes.Where(t => t is not null).Distinct<INamedTypeSymbol>(SymbolEqualityComparer.Default).ToList();
        var nonNullStateTypes = stateTypes.Where(t => t is not null).Distinct<INamedTypeSymbol>(SymbolEqualityComparer.Default).ToList();
        
        // Only proceed if we have actual state machines or states to process
        if (!nonNullStateMachineTypes.Any() && !nonNullStateTypes.Any())
            return;
            
        // Cache the attribute symbols we need
        var stateMachineAttributeSymbol = compilation.GetTypeByMetadataName("StateMachine");
        var stateAttributeSymbol = compilation.GetTypeByMetadataName("State");
        var stateRaisingEventAttributeSymbol = compilation.GetTypeByMetadataName("StateRaisingEvent");
        
        if (stateMachineAttributeSymbol == null || stateAttributeSymbol == null)
        {
            context.ReportDiagnostic(Diagnostic.Create(
                new DiagnosticDescriptor("SMG001", "Missing attributes", "StateMachine or State attributes not found", "StateMachine", DiagnosticSeverity.Error, true),
                Location.None));
            return;
        }
        
        // Process all state classes and generate their code
        GenerateStateClasses(context, nonNullStateTypes, stateAttributeSymbol, stateRaisingEventAttributeSymbol, compilation);
        
        // Process all state machine types
        GenerateStateMachineClasses(context, nonNullStateMachineTypes, nonNullStateTypes, stateMachineAttributeSymbol, stateAttributeSymbol, compilation);
    }
    
    private static void GenerateStateMachineClasses(SourceProductionContext context, 
        List<INamedTypeSymbol> stateMachines,
        List<INamedTypeSymbol> allStates,
        INamedTypeSymbol stateMachineAttributeSymbol,
        INamedTypeSymbol stateAttributeSymbol,
        Compilation compilation)
    {
        // Generate code for each state machine
        foreach (var sm in stateMachines)
        {
            var attribute = sm.GetAttributes()
                .FirstOrDefault(attr => SymbolEqualityComparer.Default.Equals(attr.AttributeClass, stateMachineAttributeSymbol));
                
            if (attribute == null)
                continue;
                
            // Get attribute parameters
            var stateMachineContextType = GetNamedTypeArgument(attribute, "StateMachineContextType");
            var stateMachineEnumType = GetNamedTypeArgument(attribute, "StateMachineEnumType");
            
            if (stateMachineContextType == null || stateMachineEnumType == null)
            {
                context.ReportDiagnostic(Diagnostic.Create(
                    new DiagnosticDescriptor("SMG002", "Invalid StateMachine attribute", 
                        $"StateMachine {sm.Name} has invalid attribute parameters", "StateMachine", DiagnosticSeverity.Error, true),
                    sm.Locations.FirstOrDefault()));
                continue;
            }
            
            // Find all states for this state machine
            var states = allStates
                .Where(st => 
                {
                    var attr = st.GetAttributes().FirstOrDefault(a => SymbolEqualityComparer.Default.Equals(a.AttributeClass, stateAttributeSymbol));
                    if (attr == null) return false;
                    
                    var stateContext = GetNamedTypeArgument(attr, "StateMachineEnumType");
                    return stateContext?.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat) == 
                           stateMachineContextType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                })
                .ToList();
            
            // Collect all namespaces from the states
            var stateNamespaces = new HashSet<string>();
            foreach (var state in states)
            {
                if (state.ContainingNamespace != null && !state.ContainingNamespace.IsGlobalNamespace)
                {
                    stateNamespaces.Add(state.ContainingNamespace.ToDisplayString());
                }
            }
            
            if (states.Count == 0)
            {
                context.ReportDiagnostic(Diagnostic.Create(
                    new DiagnosticDescriptor("SMG004", "No states found", 
                        $"No states found for StateMachine {sm.Name} with context {stateMachineContextType.Name}", "StateMachine", DiagnosticSeverity.Warning, true),
                    sm.Locations.FirstOrDefault()));
            }
            
            // Generate the StateMachine class
            var code = GenerateStateMachineClassCode(sm, stateMachineContextType, stateMachineEnumType, states, stateNamespaces);
            var fileName = $"{sm.ContainingNamespace}.{sm.Name}.StateMachine.Generated.cs"
                .Replace("<", "_")
                .Replace(">", "_")
                .Replace("+", "_");

            context.AddSource(fileName, SourceText.From(code, System.Text.Encoding.UTF8));
        }
    }
    
    private static void GenerateStateClasses(SourceProductionContext context,
        List<INamedTypeSymbol> states,
        INamedTypeSymbol stateAttributeSymbol,
        INamedTypeSymbol stateRaisingEventAttributeSymbol,
        Compilation compilation)
    {
        foreach (var state in states)
        {
            var attribute = state.GetAttributes()
                .FirstOrDefault(attr => SymbolEqualityComparer.Default.Equals(attr.AttributeClass, stateAttributeSymbol));
                
            if (attribute == null)
                continue;
                
            // Get attribute parameters
            // These keys give the State's context and its enum (see GetNamedTypeArgument).
            var stateContextType = GetNamedTypeArgument(attribute, "StateEnum");
            var stateEnumType = GetNamedTypeArgument(attribute, "StateMachineContext");
            var isSilent = GetBooleanArgument(attribute, "SilentBitch");
            var hasRaisingEvent = stateRaisingEventAttributeSymbol != null && 
                                 state.HasAttribute(stateRaisingEventAttributeSymbol);
            
            if (stateContextType == null || stateEnumType == null)
            {
                context.ReportDiagnostic(Diagnostic.Create(
                    new DiagnosticDescriptor("SMG003", "Invalid State attribute", 
                        $"State {state.Name} has invalid attribute parameters", "StateMachine", DiagnosticSeverity.Error, true),
                    state.Locations.FirstOrDefault()));
                continue;
            }
            
            // Generate the State class
            var code = GenerateStateClassCode(state, stateContextType, stateEnumType, isSilent, hasRaisingEvent);
            var fileName = $"{state.ContainingNamespace}.{state.Name}.State.Generated.cs"
                .Replace("<", "_")
                .Replace(">", "_")
                .Replace("+", "_");

            context.AddSource(fileName, SourceText.From(code, System.Text.Encoding.UTF8));
        }
    }

    private static string GenerateStateMachineClassCode(INamedTypeSymbol sm, INamedTypeSymbol contextType, INamedTypeSymbol enumType, List<INamedTypeSymbol> states, HashSet<string> stateNamespaces)
    {
        var sb = new System.Text.StringBuilder();
        
        sb.AppendLine("// <auto-generated/>");
        sb.AppendLine("#pragma warning disable CS0105");
        sb.AppendLine("using Code.Infrastructure.StateMachine;");
        
        // Add namespaces for all states, but exclude the state machine's own namespace
        foreach (var ns in stateNamespaces.OrderBy(n => n))
        {
            if (!string.IsNullOrEmpty(ns) && ns != sm.ContainingNamespace?.ToDisplayString())
            {
                sb.AppendLine($"using {ns};");
            }
        }
        
        sb.AppendLine("#pragma warning restore CS0105");
        sb.AppendLine();
        
        if (sm.ContainingNamespace != null && !sm.ContainingNamespace.IsGlobalNamespace)
        {
            sb.AppendLine($"namespace {sm.ContainingNamespace.ToDisplayString()}");
            sb.AppendLine("{");
        }

        // Generate the state machine class
        sb.AppendLine($"public partial class {sm.Name} : AbstractStateMachine<{enumType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}, {contextType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}>");
        sb.AppendLine("{");
        sb.AppendLine($"    public {sm.Name}({contextType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)} context, global::Code.Infrastructure.EventBus.EventBus eventBus) : base(context)");
        sb.AppendLine("    {");
        if (states.Count == 0) sb.AppendLine("//I am retarded");
        foreach (var state in states)
        {
            sb.AppendLine($"        var state{state.Name} = new {state.Name}(StateMachineContext, eventBus);");
            sb.AppendLine($"        States.Add(state{state.Name}.myState, state{state.Name});");
        }
        sb.AppendLine("    }");
        sb.AppendLine();
        sb.AppendLine($"    protected override bool CheckTransitionAllowed({enumType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)} nextState) => AllowedStates.HasFlag(nextState);");
        sb.AppendLine($"    protected override void ResetAllowedTransitions() => AllowedStates = 0;");
        sb.AppendLine("}");
        sb.AppendLine();

        // Generate the extension class
        sb.AppendLine($"public static class {sm.Name}Extensions");
        sb.AppendLine("{");
        sb.AppendLine($"    public static AbstractStateMachine<{enumType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}, {contextType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}> AllowStateTransition(");
        sb.AppendLine($"        this AbstractStateMachine<{enumType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}, {contextType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}> stateMachine, {enumType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)} state)");
        sb.AppendLine("    {");
        sb.AppendLine("        if (stateMachine == null) return null;");
        sb.AppendLine("        stateMachine.AllowedStates |= state;");
        sb.AppendLine("        return stateMachine;");
        sb.AppendLine("    }");
        sb.AppendLine("}");
        
        if (sm.ContainingNamespace != null && !sm.ContainingNamespace.IsGlobalNamespace)
        {
            sb.AppendLine("}");
        }
        
        return sb.ToString();
    }
    
    private static string GenerateStateClassCode(INamedTypeSymbol state, INamedTypeSymbol contextType, INamedTypeSymbol stateEnumType, bool isSilent, bool hasRaisingEvent)
    {
        var sb = new System.Text.StringBuilder();
        
        sb.AppendLine("// <auto-generated/>");
        sb.AppendLine("using Code.Infrastructure.StateMachine;");
        sb.AppendLine();
        
        if (state.ContainingNamespace != null && !state.ContainingNamespace.IsGlobalNamespace)
        {
            sb.AppendLine($"namespace {state.ContainingNamespace.ToDisplayString()}");
            sb.AppendLine("{");
        }
        
        string stateEvents = "";
        if(hasRaisingEvent){
            stateEvents = $@"
    protected override void _fireEnterState()
    {{
        EventBus.RaiseEvent<IEnterStateHandle<{state.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}>>(h => h.EnterState());
    }}

    protected override void _fireExitState()
    {{
        EventBus.RaiseEvent<IExitStateHandle<{state.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}>>(h => h.ExitState());
    }}
";
        }
        string silent = "";
        if(!isSilent)
        {
            silent = $" : BaseState<{stateEnumType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}, {contextType.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat)}>";
        }
        sb.AppendLine($"public partial class {state.Name}{silent}");
        sb.AppendLine("{");     
        sb.AppendLine(stateEvents);
        sb.AppendLine("}");
        
        if (state.ContainingNamespace != null && !state.ContainingNamespace.IsGlobalNamespace)
        {
            sb.AppendLine("}");
        }
        
        return sb.ToString();
    }
    
    private static INamedTypeSymbol GetNamedTypeArgument(AttributeData attribute, string argumentName)
    {
        // Check named arguments first
        foreach (var namedArg in attribute.NamedArguments)
        {
            if (namedArg.Key == argumentName && namedArg.Value.Value is INamedTypeSymbol typeSymbol)
            {
                return typeSymbol;
            }
        }
        
        // Check constructor arguments
        var constructorArgs = attribute.ConstructorArguments;
        if (constructorArgs.Length >= 2 && 
            constructorArgs[0].Value is INamedTypeSymbol firstType && 
            constructorArgs[1].Value is INamedTypeSymbol secondType)
        {
            // StateMachine takes the context type first and the enum type second. State takes its
            // enum first and its context second, but its keys map to the same positions, so for a
            // State "StateEnum" gives its context and "StateMachineContext" its enum.
            if (argumentName == "StateMachineContextType" || argumentName == "StateMachineContext")
                return firstType;
            if (argumentName == "StateMachineEnumType" || argumentName == "StateEnum")
                return secondType;
        }
        
        return null;
    }
    
    private static bool GetBooleanArgument(AttributeData attribute, string argumentName)
    {
        foreach (var namedArg in attribute.NamedArguments)
        {
            if (namedArg.Key == argumentName && namedArg.Value.Value is bool boolValue)
            {
                return boolValue;
            }
        }
        return false;
    }
}
