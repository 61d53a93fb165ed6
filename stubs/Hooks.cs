// Stand-in for HookGen's On.* and IL.* hook events and for MonoMod's detours (made with Harmony) and IL cursor.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.ExceptionServices;
using HarmonyLib;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using MonoMod.RuntimeDetour.HookGen;
using Code = Mono.Cecil.Cil.Code;
using Emit = System.Reflection.Emit;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        static readonly Harmony harmony = new("hookgen");
        static readonly Dictionary<MethodBase, List<Delegate>> hooks = new();
        static readonly Dictionary<MethodBase, List<ILContext.Manipulator>> manipulators = new();
        [ThreadStatic] static bool passThrough;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.TryGetValue(method, out var chain))
            {
                hooks[method] = chain = new();
                bool isVoid = method is MethodInfo m && m.ReturnType == typeof(void);
                harmony.Patch(method, prefix: new(typeof(HookEndpointManager), isVoid ? nameof(PrefixVoid) : nameof(Prefix)));
            }
            chain.Add(hook);
        }

        /// <summary>
        /// Removing only drops the delegate from the chain, and the Harmony prefix stays. With an
        /// empty chain the call goes straight to the game's body, whereas MonoMod undoes its
        /// detour.
        /// </summary>
        public static void Remove(MethodBase method, Delegate hook) => hooks[method].Remove(hook);

        // The On.* events: hook_X of On.T hooks the game's method T.X (X ends at its first '_').
        internal static void Add(Delegate hook) => Add(Target(hook), hook);

        internal static void Remove(Delegate hook) => Remove(Target(hook), hook);

        /// <summary>
        /// Unlike HookGen, whose events are generated for one exact method, the target is found by
        /// name at run time. hook_ResolveFilePath_string_bool in On.AssetManager gives
        /// AssetManager.ResolveFilePath, and On.ModManager+ModMerger+PendingApply names the nested
        /// type ModManager+ModMerger+PendingApply.
        /// </summary>
        static MethodBase Target(Delegate hook) => typeof(HookEndpointManager).Assembly
            .GetType(hook.GetType().DeclaringType.FullName.Substring("On.".Length)).GetMethod(hook.GetType().Name.Split('_')[1]);

        public static void Modify(MethodBase method, Delegate manipulator) => Repatch(method, list => list.Add((ILContext.Manipulator)manipulator));

        public static void Unmodify(MethodBase method, Delegate manipulator) => Repatch(method, list => list.Remove((ILContext.Manipulator)manipulator));

        static void Repatch(MethodBase method, Action<List<ILContext.Manipulator>> change)
        {
            if (!manipulators.TryGetValue(method, out var list)) manipulators[method] = list = new();
            change(list);
            harmony.Unpatch(method, HarmonyPatchType.Transpiler, harmony.Id);
            harmony.Patch(method, transpiler: new(typeof(HookEndpointManager), nameof(Transpiler)));
        }

        static bool PrefixVoid(MethodBase __originalMethod, object __instance, object[] __args)
        {
            object result = null;
            return Prefix(__originalMethod, __instance, __args, ref result);
        }

        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args, ref object __result)
        {
            // The innermost orig calls the patched method again by reflection. The per-thread flag
            // set by Run lets that one call skip the prefix and run the game's body, and it is
            // cleared on use. MonoMod reaches the body through a trampoline instead.
            if (passThrough) return !(passThrough = false);
            var args = __originalMethod.IsStatic ? __args : [__instance, .. __args];
            __result = Run(__originalMethod, hooks[__originalMethod].Count, args);
            return false;
        }

        // Calls hook i - 1 of the chain with an orig that calls the one before it; 0 is the game's code.
        static object Run(MethodBase method, int i, object[] args)
        {
            try
            {
                if (i == 0)
                {
                    passThrough = true;
                    return method.IsStatic ? method.Invoke(null, args) : method.Invoke(args[0], args.Skip(1).ToArray());
                }
                var hook = hooks[method][i - 1];
                var origInvoke = hook.Method.GetParameters()[0].ParameterType.GetMethod("Invoke");
                var ps = origInvoke.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
                Expression call = Expression.Call(((Func<MethodBase, int, object[], object>)Run).Method,
                    Expression.Constant(method), Expression.Constant(i - 1), Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object)))));
                if (origInvoke.ReturnType != typeof(void)) call = Expression.Convert(call, origInvoke.ReturnType);
                var orig = Expression.Lambda(origInvoke.DeclaringType, call, ps).Compile();
                return hook.DynamicInvoke([orig, .. args]);
            }
            catch (TargetInvocationException e)
            {
                // Invoke and DynamicInvoke wrap whatever the hook or the game code throws in
                // TargetInvocationException. Rethrowing the inner exception with its stack trace
                // lets callers see it as they would with MonoMod's direct calls.
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static readonly Dictionary<short, OpCode> cecilOps = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
        internal static readonly Dictionary<short, Emit.OpCode> reflectionOps = typeof(Emit.OpCodes).GetFields().Select(f => (Emit.OpCode)f.GetValue(null)).ToDictionary(o => o.Value);

        internal static Instruction ToCecil(CodeInstruction code, ILContext il)
        {
            var instr = Instruction.Create(OpCodes.Nop);
            instr.OpCode = cecilOps[code.opcode.Value];
            instr.Operand = code.operand;
            il.labels[instr] = code.labels;
            return instr;
        }

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod)
        {
            ILContext il = new();
            il.Instrs.AddRange(instructions.Select(x => ToCecil(x, il)));
            foreach (var manipulator in manipulators[__originalMethod]) manipulator(il);
            return il.Instrs.Select(x => new CodeInstruction(reflectionOps[x.OpCode.Value], x.Operand) { labels = il.labels[x] });
        }
    }
}

namespace MonoMod.Cil
{
    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        public readonly List<Instruction> Instrs = new();
        internal readonly Dictionary<Instruction, List<Emit.Label>> labels = new();
    }

    public enum MoveType { Before }

    public class ILCursor(ILContext context)
    {
        int index;
        bool afterLabels;

        public void GotoNext(MoveType moveType, params Func<Instruction, bool>[] predicates)
        {
            for (int i = index; i + predicates.Length <= context.Instrs.Count; i++)
            {
                if (predicates.Select((p, j) => p(context.Instrs[i + j])).All(x => x))
                {
                    index = i;
                    return;
                }
            }
            throw new KeyNotFoundException("No instructions match the predicates.");
        }

        public void MoveAfterLabels() => afterLabels = true;

        public void Emit(OpCode opcode, int value) => Insert(new(HookEndpointManager.reflectionOps[opcode.Value], value));

        public void EmitDelegate<T>(T d) where T : Delegate => Insert(CodeInstruction.CallClosure(d));

        void Insert(CodeInstruction code)
        {
            var instr = HookEndpointManager.ToCecil(code, context);
            if (afterLabels) (context.labels[instr], context.labels[context.Instrs[index]]) = (context.labels[context.Instrs[index]], context.labels[instr]);
            context.Instrs.Insert(index++, instr);
        }
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdarg(this Instruction instr, int value) => value < 4 && instr.OpCode.Code == Code.Ldarg_0 + value
            || instr.OpCode.Code is Code.Ldarg or Code.Ldarg_S && Convert.ToInt32(instr.Operand) == value;

        public static bool MatchLdstr(this Instruction instr, string value) => instr.OpCode.Code == Code.Ldstr && (string)instr.Operand == value;
    }
}

namespace On
{
    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        public static event hook_OnModsInit OnModsInit { add => HookEndpointManager.Add(value); remove => HookEndpointManager.Remove(value); }
    }

    public static class Options
    {
        public delegate bool orig_DeveloperCommentaryLocalized(global::Options self);
        public delegate bool hook_DeveloperCommentaryLocalized(orig_DeveloperCommentaryLocalized orig, global::Options self);
        public static event hook_DeveloperCommentaryLocalized DeveloperCommentaryLocalized { add => HookEndpointManager.Add(value); remove => HookEndpointManager.Remove(value); }
    }

    public static class InGameTranslator
    {
        public delegate string orig_EncryptDecryptFile(string path, bool encryptMode, bool returnOnly);
        public delegate string hook_EncryptDecryptFile(orig_EncryptDecryptFile orig, string path, bool encryptMode, bool returnOnly);
        public static event hook_EncryptDecryptFile EncryptDecryptFile { add => HookEndpointManager.Add(value); remove => HookEndpointManager.Remove(value); }
        public delegate void orig_LoadShortStrings(global::InGameTranslator self);
        public delegate void hook_LoadShortStrings(orig_LoadShortStrings orig, global::InGameTranslator self);
        public static event hook_LoadShortStrings LoadShortStrings { add => HookEndpointManager.Add(value); remove => HookEndpointManager.Remove(value); }
    }

    public static class AssetManager
    {
        public delegate string orig_ResolveFilePath_string_bool(string path, bool skipMergedMods);
        public delegate string hook_ResolveFilePath_string_bool(orig_ResolveFilePath_string_bool orig, string path, bool skipMergedMods);
        public static event hook_ResolveFilePath_string_bool ResolveFilePath_string_bool { add => HookEndpointManager.Add(value); remove => HookEndpointManager.Remove(value); }
    }

    public static class ModManager
    {
        public static class ModMerger
        {
            public static class PendingApply
            {
                public delegate void orig_ApplyMerges(global::ModManager.ModMerger.PendingApply self, global::ModManager.Mod modApplyFrom, global::ModManager.ModMerger merger, string pathToModify);
                public delegate void hook_ApplyMerges(orig_ApplyMerges orig, global::ModManager.ModMerger.PendingApply self, global::ModManager.Mod modApplyFrom, global::ModManager.ModMerger merger, string pathToModify);
                public static event hook_ApplyMerges ApplyMerges { add => HookEndpointManager.Add(value); remove => HookEndpointManager.Remove(value); }
            }
        }
    }
}

namespace On.MoreSlugcats
{
    public static class DatingSim
    {
        public delegate void orig_InitNextFile(global::MoreSlugcats.DatingSim self, string filename);
        public delegate void hook_InitNextFile(orig_InitNextFile orig, global::MoreSlugcats.DatingSim self, string filename);
        public static event hook_InitNextFile InitNextFile { add => HookEndpointManager.Add(value); remove => HookEndpointManager.Remove(value); }
    }
}

namespace IL.MoreSlugcats
{
    public static class DatingSim
    {
        public static event ILContext.Manipulator ctor
        {
            add => HookEndpointManager.Modify(typeof(global::MoreSlugcats.DatingSim).GetConstructors()[0], value);
            remove => HookEndpointManager.Unmodify(typeof(global::MoreSlugcats.DatingSim).GetConstructors()[0], value);
        }
    }
}
