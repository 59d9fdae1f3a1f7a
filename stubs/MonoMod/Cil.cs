// Stand-in for MonoMod's IL tools: ILContext and ILCursor over a method body as Mono.Cecil reads it,
// the Match helpers, and the emitter that turns the changed body into a DynamicMethod.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Collections.Generic;
using MonoMod.Utils;
using CilOpCode = Mono.Cecil.Cil.OpCode;
using CilOpCodes = Mono.Cecil.Cil.OpCodes;
using OperandType = Mono.Cecil.Cil.OperandType;

namespace MonoMod.Cil
{
    public enum MoveType { Before, AfterLabel, After }

    public class ILLabel
    {
        public Instruction Target;
    }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);
        public MethodDefinition Method { get; }
        public ILContext(MethodDefinition method) { Method = method; }
        public Collection<Instruction> Instrs => Method.Body.Instructions;
    }

    public class ILCursor
    {
        public ILContext Context { get; }
        public int Index { get; set; }
        public ILCursor(ILContext context) { Context = context; }
        private Collection<Instruction> Instrs => Context.Instrs;
        public Instruction Next => Index < Instrs.Count ? Instrs[Index] : null;

        private bool MatchesAt(int start, Func<Instruction, bool>[] predicates)
        {
            for (int j = 0; j < predicates.Length; j++)
                if (!predicates[j](Instrs[start + j])) return false;
            return true;
        }

        private ILCursor MoveTo(int start, MoveType moveType, int length)
        {
            Index = moveType == MoveType.After ? start + length : start;
            return this;
        }

        public ILCursor GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = Index; i + predicates.Length <= Instrs.Count; i++)
                if (MatchesAt(i, predicates)) return MoveTo(i, moveType, predicates.Length);
            throw new KeyNotFoundException("No match of the pattern after instruction " + Index + " in " + Context.Method.FullName);
        }

        public ILCursor GotoPrev(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = Math.Min(Index, Instrs.Count) - predicates.Length; i >= 0; i--)
                if (MatchesAt(i, predicates)) return MoveTo(i, moveType, predicates.Length);
            throw new KeyNotFoundException("No match of the pattern before instruction " + Index + " in " + Context.Method.FullName);
        }

        public ILCursor Emit(CilOpCode opcode, object operand = null)
        {
            var instruction = Instruction.Create(CilOpCodes.Nop);
            instruction.OpCode = opcode;
            instruction.Operand = operand;
            Instrs.Insert(Index++, instruction);
            return this;
        }

        /// <summary>Calls the delegate with the values on the stack, through a static invoker.</summary>
        public ILCursor EmitDelegate<T>(T callback) where T : Delegate => Emit(CilOpCodes.Call, DelegateInvoker.For(callback));

        public ILLabel DefineLabel() => new();
        public void MarkLabel(ILLabel label) => label.Target = Next;
    }

    public static class ILPatternMatchingExt
    {
        private static bool Is<T>(TypeReference type) => type.FullName == typeof(T).FullName.Replace('+', '/');
        private static bool Member<T>(Instruction i, CilOpCode op, string name) => i.OpCode == op && i.Operand is MemberReference m && m.Name == name && Is<T>(m.DeclaringType);

        public static bool MatchLdfld<T>(this Instruction i, string name) => Member<T>(i, CilOpCodes.Ldfld, name);
        public static bool MatchStfld<T>(this Instruction i, string name) => Member<T>(i, CilOpCodes.Stfld, name);
        public static bool MatchLdsfld<T>(this Instruction i, string name) => Member<T>(i, CilOpCodes.Ldsfld, name);
        public static bool MatchCall<T>(this Instruction i, string name) => Member<T>(i, CilOpCodes.Call, name);
        public static bool MatchCallvirt<T>(this Instruction i, string name) => Member<T>(i, CilOpCodes.Callvirt, name);
        public static bool MatchLdelema<T>(this Instruction i) => i.OpCode == CilOpCodes.Ldelema && i.Operand is TypeReference t && Is<T>(t);
        public static bool MatchLdarg(this Instruction i, int index) => Slot(i, "ldarg") == index;
        public static bool MatchLdloc(this Instruction i, int index) => Slot(i, "ldloc") == index;
        public static bool MatchStloc(this Instruction i, int index) => Slot(i, "stloc") == index;

        public static bool MatchLdcI4(this Instruction i, int value) =>
            i.OpCode.Name.StartsWith("ldc.i4") && (i.OpCode == CilOpCodes.Ldc_I4_M1 ? -1 : i.Operand == null ? i.OpCode.Name[7] - '0' : Convert.ToInt32(i.Operand)) == value;

        /// <summary>The argument or local slot of an ldarg, ldloc or stloc in any form, or -1.</summary>
        internal static int Slot(Instruction i, string family)
        {
            string name = i.OpCode.Name;
            if (name != family && name != family + ".s" && !(name.Length == family.Length + 2 && name.StartsWith(family + "."))) return -1;
            return i.Operand switch
            {
                null => name[name.Length - 1] - '0',
                VariableDefinition v => v.Index,
                ParameterDefinition p => p.Sequence,
                _ => Convert.ToInt32(i.Operand),
            };
        }
    }
}

namespace MonoMod.Utils
{
    using MonoMod.Cil;
    /// <summary>Keeps delegates emitted into IL and makes a static method that calls each one.</summary>
    public static class DelegateInvoker
    {
        private static readonly List<Delegate> delegates = new();
        public static Delegate Get(int index) => delegates[index];

        public static MethodInfo For(Delegate callback)
        {
            delegates.Add(callback);
            var invoke = callback.GetType().GetMethod("Invoke");
            var args = invoke.GetParameters().Select(p => p.ParameterType).ToArray();
            var dm = new DynamicMethod("Invoke" + delegates.Count, invoke.ReturnType, args, typeof(DelegateInvoker), true);
            var il = dm.GetILGenerator();
            il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, delegates.Count - 1);
            il.Emit(System.Reflection.Emit.OpCodes.Call, typeof(DelegateInvoker).GetMethod(nameof(Get)));
            il.Emit(System.Reflection.Emit.OpCodes.Castclass, callback.GetType());
            for (short i = 0; i < args.Length; i++) il.Emit(System.Reflection.Emit.OpCodes.Ldarg, i);
            il.Emit(System.Reflection.Emit.OpCodes.Callvirt, invoke);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            return dm;
        }
    }

    /// <summary>A method's body as Mono.Cecil reads it from its assembly file, emitted into a DynamicMethod.</summary>
    public class DynamicMethodDefinition
    {
        private static readonly System.Reflection.Emit.OpCode[] opcodes = typeof(System.Reflection.Emit.OpCodes)
            .GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (System.Reflection.Emit.OpCode)f.GetValue(null)).ToArray();

        public MethodBase Method { get; }
        public MethodDefinition Definition { get; }

        public DynamicMethodDefinition(MethodBase method)
        {
            Method = method;
            var module = ModuleDefinition.ReadModule(method.Module.Assembly.Location);
            Definition = (MethodDefinition)module.LookupToken(method.MetadataToken);
        }

        /// <summary>self first for instance methods and constructors, then the parameters.</summary>
        public static Type[] ParameterTypes(MethodBase method)
        {
            var types = method.GetParameters().Select(p => p.ParameterType);
            return (method.IsStatic ? types : types.Prepend(method.DeclaringType)).ToArray();
        }

        public DynamicMethod Generate()
        {
            var body = Definition.Body;
            if (body.HasExceptionHandlers) throw new NotSupportedException("Exception handlers in " + Definition.FullName);
            var dm = new DynamicMethod(Definition.Name, Method is MethodInfo mi ? mi.ReturnType : typeof(void), ParameterTypes(Method), Method.DeclaringType, true);
            var il = dm.GetILGenerator();
            foreach (var local in Method.GetMethodBody().LocalVariables)
                il.DeclareLocal(local.LocalType);
            var labels = new Dictionary<Instruction, Label>();
            Label LabelOf(object target)
            {
                var instruction = target is ILLabel label ? label.Target : (Instruction)target;
                if (!labels.TryGetValue(instruction, out var l)) labels[instruction] = l = il.DefineLabel();
                return l;
            }
            foreach (var instruction in body.Instructions)
            {
                if (instruction.Operand is Instruction or ILLabel) LabelOf(instruction.Operand);
                if (instruction.Operand is Instruction[] targets) foreach (var t in targets) LabelOf(t);
            }
            var module = Method.Module;
            foreach (var instruction in body.Instructions)
            {
                if (labels.TryGetValue(instruction, out var mark)) il.MarkLabel(mark);
                var operandType = instruction.OpCode.OperandType;
                var op = opcodes.First(o => o.Value == instruction.OpCode.Value);
                // Short branches may no longer reach once code is inserted: each is emitted in its long form.
                if (operandType == OperandType.ShortInlineBrTarget) op = opcodes.First(o => o.Name == op.Name.Substring(0, op.Name.Length - 2));
                object operand = instruction.Operand;
                switch (operand)
                {
                    case null: il.Emit(op); break;
                    case MethodInfo method: il.Emit(op, method); break;
                    case Instruction or ILLabel: il.Emit(op, LabelOf(operand)); break;
                    case Instruction[] targets: il.Emit(op, targets.Select(t => LabelOf(t)).ToArray()); break;
                    case string s: il.Emit(op, s); break;
                    case int n: il.Emit(op, n); break;
                    case long n: il.Emit(op, n); break;
                    case float f: il.Emit(op, f); break;
                    case double d: il.Emit(op, d); break;
                    case sbyte n: il.Emit(op, n); break;
                    case VariableDefinition or ParameterDefinition or byte:
                        int slot = operand switch { VariableDefinition v => v.Index, ParameterDefinition p => p.Sequence, _ => (byte)operand };
                        if (operandType is OperandType.ShortInlineVar or OperandType.ShortInlineArg) il.Emit(op, (byte)slot);
                        else il.Emit(op, (short)slot);
                        break;
                    case FieldReference field: il.Emit(op, module.ResolveField(field.MetadataToken.ToInt32())); break;
                    case TypeReference type: il.Emit(op, module.ResolveType(type.MetadataToken.ToInt32())); break;
                    case MethodReference methodRef:
                        var resolved = module.ResolveMethod(methodRef.MetadataToken.ToInt32());
                        if (resolved is ConstructorInfo ctor) il.Emit(op, ctor);
                        else il.Emit(op, (MethodInfo)resolved);
                        break;
                    default: throw new NotSupportedException("Operand " + operand + " of " + instruction);
                }
            }
            return dm;
        }
    }
}
