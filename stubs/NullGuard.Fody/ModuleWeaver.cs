// Stand-in for the NullGuard.Fody weaver (not served by the package registry).
// Adds null checks to arguments and return values as steered by the NullGuard attributes (stubs/NullGuard),
// in types that do not carry their own.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    // Same values as NullGuard.ValidationFlags.
    const int Arguments = 2, ReturnValues = 8, NonPublic = 16, AllPublic = 1 | 2 | 4 | 8;

    MethodReference _argNullCtor, _invalidOpCtor;

    public override bool ShouldCleanReference => false;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        return new[] { "netstandard", "mscorlib", "System.Runtime" };
    }

    public override void Execute()
    {
        _argNullCtor = ModuleDefinition.ImportReference(FindTypeDefinition("System.ArgumentNullException").Methods
            .First(m => m.IsConstructor && m.Parameters.Count == 2 && m.Parameters.All(p => p.ParameterType.FullName == "System.String")));
        _invalidOpCtor = ModuleDefinition.ImportReference(FindTypeDefinition("System.InvalidOperationException").Methods
            .First(m => m.IsConstructor && m.Parameters.Count == 1 && m.Parameters[0].ParameterType.FullName == "System.String"));
        var assemblyFlags = GetFlags(ModuleDefinition.Assembly) ?? AllPublic;

        // A type whose source already carries the checks (decompiled from the woven original), or derives
        // from one, is left as it is; all are found before any weaving.
        foreach (var type in ModuleDefinition.GetTypes().Where(t => !HasOwnChecks(t)).ToList())
        {
            if (type.IsInterface || IsGenerated(type) || type.BaseType?.FullName == "System.MulticastDelegate")
                continue;
            var flags = assemblyFlags;
            for (var t = type; t != null; t = t.DeclaringType)
            {
                var f = GetFlags(t);
                if (f != null) { flags = f.Value; break; }
            }
            if (flags == 0)
                continue;
            var typeVisible = IsVisible(type);
            foreach (var method in type.Methods)
            {
                // Property getters and setters are never woven, so the Properties flag (1) has no
                // effect here, unlike NullGuard, which checks setter values and getter results
                // under that flag.
                if (!method.HasBody || method.IsGetter || method.IsSetter || method.IsAddOn || method.IsRemoveOn || IsGenerated(method))
                    continue;
                if ((flags & NonPublic) == 0 && !(typeVisible && method.IsPublic))
                    continue;
                Weave(method, flags);
            }
        }
    }

    void Weave(MethodDefinition method, int flags)
    {
        var body = method.Body;
        body.SimplifyMacros();
        var checks = new List<Instruction>();
        var first = body.Instructions[0];
        if ((flags & Arguments) != 0)
        {
            foreach (var p in method.Parameters)
            {
                // Out parameters are never checked, so the OutValues flag (4) has no effect here,
                // unlike NullGuard, which checks out values when the method returns.
                if (!IsNullable(p.ParameterType) || p.IsOut || AllowsNull(p) || (p.IsOptional && p.HasConstant && p.Constant == null))
                    continue;
                checks.Add(Instruction.Create(OpCodes.Ldarg, p));
                if (p.ParameterType.IsGenericParameter)
                    checks.Add(Instruction.Create(OpCodes.Box, p.ParameterType));
                var next = Instruction.Create(OpCodes.Nop);
                checks.Add(Instruction.Create(OpCodes.Brtrue, next));
                checks.Add(Instruction.Create(OpCodes.Ldstr, p.Name));
                checks.Add(Instruction.Create(OpCodes.Ldstr, "[NullGuard] " + p.Name + " is null."));
                checks.Add(Instruction.Create(OpCodes.Newobj, _argNullCtor));
                checks.Add(Instruction.Create(OpCodes.Throw));
                checks.Add(next);
            }
        }
        var il = body.GetILProcessor();
        foreach (var ins in checks)
            il.InsertBefore(first, ins);

        var rt = method.ReturnType;
        if ((flags & ReturnValues) != 0 && !method.IsConstructor && IsNullable(rt) && !AllowsNull(method.MethodReturnType)
            && !AllowsNull(method) && !IsStateMachine(method) && !IsTask(rt))
        {
            var rets = body.Instructions.Where(i => i.OpCode == OpCodes.Ret).ToList();
            var temp = new VariableDefinition(rt);
            body.Variables.Add(temp);
            var store = Instruction.Create(OpCodes.Stloc, temp);
            var load = Instruction.Create(OpCodes.Ldloc, temp);
            foreach (var h in body.ExceptionHandlers.Where(h => h.HandlerEnd == null))
                h.HandlerEnd = store;
            foreach (var ret in rets)
            {
                ret.OpCode = OpCodes.Br;
                ret.Operand = store;
            }
            il.Append(store);
            il.Append(Instruction.Create(OpCodes.Ldloc, temp));
            if (rt.IsGenericParameter)
                il.Append(Instruction.Create(OpCodes.Box, rt));
            il.Append(Instruction.Create(OpCodes.Brtrue, load));
            il.Append(Instruction.Create(OpCodes.Ldstr, "[NullGuard] Return value of method '" + method.FullName + "' is null."));
            il.Append(Instruction.Create(OpCodes.Newobj, _invalidOpCtor));
            il.Append(Instruction.Create(OpCodes.Throw));
            il.Append(load);
            il.Append(Instruction.Create(OpCodes.Ret));
        }
        body.OptimizeMacros();
    }

    static bool HasOwnChecks(TypeDefinition t)
    {
        return t.Methods.Where(m => m.HasBody).SelectMany(m => m.Body.Instructions).Any(i => i.Operand is string s && s.StartsWith("[NullGuard]")
            || i.Operand is MethodReference m && (m.Name == "ThrowArgumentNull" || m.DeclaringType.FullName == "System.ArgumentNullException"))
            || t.NestedTypes.Where(IsGenerated).Any(HasOwnChecks) || t.BaseType is TypeDefinition b && HasOwnChecks(b);
    }

    static bool IsNullable(TypeReference t)
    {
        if (t.IsGenericParameter || t is ArrayType)
            return true;
        if (t is GenericInstanceType)
            return !t.IsValueType;
        return !(t is TypeSpecification) && !t.IsValueType && t.FullName != "System.Void";
    }

    static bool IsTask(TypeReference t)
    {
        var name = (t is GenericInstanceType g ? g.ElementType : t).FullName;
        return name == "System.Threading.Tasks.Task" || name == "System.Threading.Tasks.Task`1";
    }

    static int? GetFlags(ICustomAttributeProvider provider)
    {
        var a = provider.CustomAttributes.FirstOrDefault(c => c.AttributeType.FullName == "NullGuard.NullGuardAttribute");
        return a == null ? (int?)null : System.Convert.ToInt32(a.ConstructorArguments[0].Value);
    }

    static bool AllowsNull(ICustomAttributeProvider provider)
    {
        return provider.CustomAttributes.Any(c => c.AttributeType.Name == "AllowNullAttribute" || c.AttributeType.Name == "CanBeNullAttribute");
    }

    static bool IsStateMachine(MethodDefinition m)
    {
        return m.CustomAttributes.Any(c => c.AttributeType.Name == "AsyncStateMachineAttribute"
            || c.AttributeType.Name == "IteratorStateMachineAttribute" || c.AttributeType.Name == "AsyncIteratorStateMachineAttribute");
    }

    static bool IsGenerated(IMemberDefinition m)
    {
        return m.Name.StartsWith("<") || m.CustomAttributes.Any(c => c.AttributeType.FullName == "System.Runtime.CompilerServices.CompilerGeneratedAttribute");
    }

    static bool IsVisible(TypeDefinition t)
    {
        return t.IsPublic || (t.IsNestedPublic && IsVisible(t.DeclaringType));
    }
}
