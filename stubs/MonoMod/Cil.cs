// Stand-in for MonoMod.Cil: an IL hook gets the game method's body as Mono.Cecil reads it from the
// stand-in's own assembly file, edits it with ILCursor, and the edited body is compiled into a
// DynamicMethod that the game method runs from then on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mono.Cecil;
using Mono.Cecil.Cil;
using SRE = System.Reflection.Emit;

namespace MonoMod.Cil
{
    public delegate void ILManipulator(ILContext il);

    /// <summary>
    /// MonoMod's MoveType also has AfterLabel; this stub has only Before and After.
    /// </summary>
    public enum MoveType { Before, After }

    public class ILContext
    {
        /// <summary>The delegates that EmitDelegate put in compiled bodies, called through this table.</summary>
        public static readonly List<Delegate> delegates = new();
        static readonly Dictionary<string, SRE.OpCode> opCodes = typeof(SRE.OpCodes).GetFields()
            .Select(f => (SRE.OpCode)f.GetValue(null)).ToDictionary(o => o.Name);

        public readonly MethodDefinition Method;
        public Mono.Collections.Generic.Collection<Instruction> Instrs => Method.Body.Instructions;

        public ILContext(MethodDefinition method) => Method = method;

        /// <summary>Reads method's body afresh, runs the manipulators over it and compiles the result.</summary>
        public static SRE.DynamicMethod Edit(MethodInfo method, IEnumerable<ILManipulator> manipulators)
        {
            MethodDefinition definition = ModuleDefinition.ReadModule(method.Module.Assembly.Location)
                .GetType(method.DeclaringType.FullName).Methods.First(m => m.Name == method.Name);
            foreach (ILManipulator manipulator in manipulators) manipulator(new ILContext(definition));
            return new ILContext(definition).Compile(method);
        }

        SRE.DynamicMethod Compile(MethodInfo method)
        {
            IEnumerable<Type> parameters = method.GetParameters().Select(p => p.ParameterType);
            var dm = new SRE.DynamicMethod(method.Name, method.ReturnType,
                (method.IsStatic ? parameters : parameters.Prepend(method.DeclaringType)).ToArray(), method.Module, true);
            SRE.ILGenerator il = dm.GetILGenerator();
            foreach (LocalVariableInfo local in method.GetMethodBody().LocalVariables) il.DeclareLocal(local.LocalType);
            Dictionary<Instruction, SRE.Label> labels = Instrs.Select(i => i.Operand).OfType<Instruction>().Distinct()
                .ToDictionary(i => i, i => il.DefineLabel());
            foreach (Instruction instr in Instrs)
            {
                if (labels.TryGetValue(instr, out SRE.Label label)) il.MarkLabel(label);
                string name = instr.OpCode.Name;
                SRE.OpCode op = opCodes[name.EndsWith(".s") ? name.Substring(0, name.Length - 2) : name];
                int token = (instr.Operand as MemberReference)?.MetadataToken.ToInt32() ?? 0;
                switch (instr.Operand)
                {
                    case null: il.Emit(op); break;
                    case Instruction target: il.Emit(op, labels[target]); break;
                    case VariableDefinition local: il.Emit(op, (short)local.Index); break;
                    case int i when op.OperandType == SRE.OperandType.InlineVar: il.Emit(op, (short)i); break;
                    case int i: il.Emit(op, i); break;
                    case sbyte i: il.Emit(op, (int)i); break;
                    case string s: il.Emit(op, s); break;
                    case FieldReference: il.Emit(op, method.Module.ResolveField(token)); break;
                    case TypeReference: il.Emit(op, method.Module.ResolveType(token)); break;
                    case MethodReference:
                        MethodBase callee = method.Module.ResolveMethod(token);
                        if (callee is ConstructorInfo ctor) il.Emit(op, ctor); else il.Emit(op, (MethodInfo)callee);
                        break;
                    case Delegate d: EmitDelegateCall(il, d); break;
                    // Other operand kinds, such as a float, double or long constant, a switch
                    // table or a parameter, throw NotSupportedException in this stub, whereas
                    // MonoMod's IL hooks emit them.
                    default: throw new NotSupportedException(name + " " + instr.Operand);
                }
            }
            return dm;
        }

        /// <summary>The arguments are on the stack: keep them aside, load the delegate from the table, then call it.</summary>
        static void EmitDelegateCall(SRE.ILGenerator il, Delegate d)
        {
            delegates.Add(d);
            MethodInfo invoke = d.GetType().GetMethod("Invoke");
            SRE.LocalBuilder[] args = invoke.GetParameters().Select(p => il.DeclareLocal(p.ParameterType)).ToArray();
            foreach (SRE.LocalBuilder arg in args.Reverse()) il.Emit(SRE.OpCodes.Stloc, arg);
            il.Emit(SRE.OpCodes.Ldsfld, typeof(ILContext).GetField(nameof(delegates)));
            il.Emit(SRE.OpCodes.Ldc_I4, delegates.Count - 1);
            il.Emit(SRE.OpCodes.Callvirt, typeof(List<Delegate>).GetMethod("get_Item"));
            il.Emit(SRE.OpCodes.Castclass, d.GetType());
            foreach (SRE.LocalBuilder arg in args) il.Emit(SRE.OpCodes.Ldloc, arg);
            il.Emit(SRE.OpCodes.Callvirt, invoke);
        }
    }

    public class ILCursor
    {
        public readonly ILContext Context;
        public int Index;

        public ILCursor(ILContext il) => Context = il;

        public bool TryGotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = Index; i + predicates.Length <= Context.Instrs.Count; i++)
            {
                if (predicates.Select((p, j) => p(Context.Instrs[i + j])).All(matched => matched))
                {
                    Index = moveType == MoveType.After ? i + predicates.Length : i;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the int-operand form of Emit exists in this stub; MonoMod's ILCursor also has Emit
        /// overloads for other operand types.
        /// </summary>
        public ILCursor Emit(OpCode opcode, int operand) => Insert(opcode, operand);

        public ILCursor EmitDelegate<TDelegate>(TDelegate cb) where TDelegate : Delegate => Insert(OpCodes.Call, cb);

        ILCursor Insert(OpCode opcode, object operand)
        {
            Instruction instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = opcode;
            instr.Operand = operand;
            Context.Instrs.Insert(Index++, instr);
            return this;
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool Match(this Instruction instr, OpCode opcode) => instr.OpCode == opcode;

        public static bool MatchCallvirt<T>(this Instruction instr, string name) =>
            instr.OpCode == OpCodes.Callvirt && instr.Operand is MethodReference m && m.Name == name && IsType<T>(m.DeclaringType);

        public static bool MatchLdsfld<T>(this Instruction instr, string name) =>
            instr.OpCode == OpCodes.Ldsfld && instr.Operand is FieldReference f && f.Name == name && IsType<T>(f.DeclaringType);

        // Cecil writes nested types with '/', reflection with '+'.
        static bool IsType<T>(TypeReference type) => type.FullName == typeof(T).FullName.Replace('+', '/');
    }
}
