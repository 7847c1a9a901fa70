/*
 * Screens plug-in assemblies with Mono.Cecil before any of their types are used. Every entry point
 * clears TypeDefinitions, Methods and OKMethod and refills them from the given files or streams.
 * It then runs TypeBaseCheck on each type's base chain and CheckMethod on each method's call
 * targets. Both checks compare outside types against the allow lists UseNameSpace and UseClassName
 * and the deny list CanNotUseClassName, so those lists must be filled before a call. CheckDll
 * reports whether everything passes (a bool for paths, a message for streams), while LoadDll keeps
 * only passing types and loads them through reflection; readers opened from paths are released by
 * Close before returning.
 */
using CustomHardwareMonitorLib.Plugin;
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.MetadataServices;
using System.Text.RegularExpressions;
using System.Windows;
using Application = System.Windows.Application;

namespace CustomHardwareMonitor
{
    partial class PlugInClass
    {
        /// <summary>
        /// Allow list of full type names with generic arity removed, e.g. List`1 is matched as
        /// "System.Collections.Generic.List".
        /// </summary>
        public IList<string> UseClassName { get; set; } = new List<string>();
        /// <summary>
        /// Allow list of namespaces; a type in a listed namespace passes unless its stripped name
        /// is in CanNotUseClassName.
        /// </summary>
        public IList<string> UseNameSpace { get; set; } = new List<string>();
        /// <summary>
        /// Deny list using the same arity-stripped names; it is checked after the allow lists and
        /// overrides a namespace allowance.
        /// </summary>
        public IList<string> CanNotUseClassName { get; set; } = new List<string>();
        /// <summary>
        /// Matches a backtick and its digits, e.g. "`2" in "Dictionary`2"; each Replace call here
        /// removes up to 100 such matches.
        /// </summary>
        Regex ChengeNum = new Regex("`\\d+");
        /// <summary>
        /// Methods that already passed CheckMethod, keyed by the resolved definition's full name;
        /// CheckDll skips them.
        /// </summary>
        Dictionary<string, MethodReference> OKMethod = new Dictionary<string, MethodReference>();

        /// <summary>
        /// Every method of the collected plug-in types, keyed by full name; overloads differ in
        /// signature, so each gets its own key.
        /// </summary>
        Dictionary<string, MethodReference> Methods = new Dictionary<string, MethodReference>();

        /// <summary>
        /// Plug-in types by full name (nested as Outer/Inner); a base or called type found here
        /// counts as plug-in code and is not matched against the lists.
        /// </summary>
        Dictionary<string, TypeDefinition> TypeDefinitions = new Dictionary<string, TypeDefinition>();
        
        private bool _CanUsePInvoke;
        public bool CanUsePInvoke
        {
            get { return _CanUsePInvoke; }
            set
            {
                _CanUsePInvoke = value;
                // Setting true reruns the path-based LoadDll over the paths of the last path-based
                // call, and the list it returns is not kept; after a stream-based call _Path is
                // empty, so nothing is loaded.
                if (value)
                {
                    LoadDll(_Path);
                }
            }
        }

        Dictionary<string, TypeReference> OKTypeReferences = new Dictionary<string, TypeReference>();

        /// <summary>
        /// Paths from the last path-based call; the stream-based calls reset it to empty.
        /// </summary>
        string[] _Path = new string[0];
        /// <summary>
        /// Streams from the last stream-based call; CheckDll(string[]) resets it to empty.
        /// </summary>
        Stream[] _Streams= new Stream[0];
        /// <summary>
        /// The assemblies and resolvers that the path-based CheckDll and LoadDll read, which hold
        /// the plug-in files open until Close disposes them.
        /// </summary>
        List<IDisposable> Opened = new List<IDisposable>();

        /// <summary>
        /// Disposes and forgets every entry in Opened, then returns result unchanged so a caller
        /// can release the files in its return statement.
        /// </summary>
        T Close<T>(T result)
        {
            foreach (IDisposable opened in Opened)
            {
                opened.Dispose();
            }
            Opened.Clear();
            return result;
        }

        /// <summary>
        /// Walks the base chain through types found in the plugins, and a type with no base passes.
        /// The first base outside the plugins must be allowed by namespace or by arity-stripped
        /// name. The type deriving from it must not be in CanNotUseClassName. A closed generic base,
        /// e.g. Box`1 over System.Int32, is judged as Box`1 itself.
        /// </summary>
        bool TypeBaseCheck(TypeDefinition typeDefinition)
        {
            if (typeDefinition.BaseType == null)
            {
                return true;
            }

            // GetElementType removes generic arguments, so a base Base`1<int> is found as the
            // plug-in type Base`1 and its own base is checked next.
            if (TypeDefinitions.ContainsKey(typeDefinition.BaseType.GetElementType().FullName))
            {
                return TypeBaseCheck(TypeDefinitions[typeDefinition.BaseType.GetElementType().FullName]);
            }

            if (UseNameSpace.Contains(typeDefinition.BaseType.Namespace) || UseClassName.Contains(ChengeNum.Replace(typeDefinition.BaseType.GetElementType().FullName,"",100)))
            {
                if (!CanNotUseClassName.Contains(ChengeNum.Replace(typeDefinition.FullName, "",100)))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        // ファイルがすべて適正かをだす
        public bool CheckDll(params string[] Path)
        {
            // Resetting the streams makes the instance remember only these paths.
            _Streams = new Stream[0];
            _Path = Path;

            TypeDefinitions.Clear();
            Methods.Clear();
            OKMethod.Clear();
            for (int I = 0; I < Path.Length; I++)
            {
                // Each file gets its own resolver that searches the file's folder, so references
                // stored next to a plug-in can be resolved when CheckMethod calls Resolve.
                DefaultAssemblyResolver assemblyResolver = new DefaultAssemblyResolver();
                assemblyResolver.AddSearchDirectory(System.IO.Directory.GetParent(Path[I]).FullName);

                AssemblyDefinition assemblyDefinition = AssemblyDefinition.ReadAssembly(Path[I], new ReaderParameters { AssemblyResolver = assemblyResolver });
                // Registering both lets Close release the file handles on every return path below.
                Opened.Add(assemblyDefinition);
                Opened.Add(assemblyResolver);
                List<TypeDefinition> typeDefinitions = assemblyDefinition.MainModule.GetTypes().ToList();

                for (int J = 0; J < typeDefinitions.Count; J++)
                {
                    // Add throws if two given assemblies define the same type or method full name.
                    // Nested types at any depth are collected with the top-level ones.
                    TypeDefinitions.Add(typeDefinitions[J].FullName, typeDefinitions[J]);
                    for (int j = 0; j < typeDefinitions[J].Methods.Count; j++)
                    {
                        Methods.Add(typeDefinitions[J].Methods[j].FullName, typeDefinitions[J].Methods[j]);
                    }
                }
            }

            // クラスの派生元が適正かをだす
            foreach (var item in TypeDefinitions)
            {
                // The first type that fails ends the check with false, and later types are not
                // examined.
                if (!TypeBaseCheck(item.Value))
                {
                    return Close(false);
                }
            }

            foreach (var item in Methods)
            {
                // Methods already in OKMethod are skipped; the first method that fails ends the
                // check with false.
                if (!OKMethod.ContainsKey(item.Key) && !CheckMethod(item.Value))
                {
                    return Close(false);
                }
            }

            // True only when every type and method passed; an empty Path array also gives true.
            return Close(true);
        }

        /// <summary>
        /// Runs the same checks over in-memory streams and returns a Japanese message naming the
        /// first failing type or method, or null when all pass. These readers are not added to
        /// Opened.
        /// </summary>
        public string CheckDll(params Stream[] streams)
        {
            _Streams = streams;
            _Path = new string[0];

            TypeDefinitions.Clear();
            Methods.Clear();
            OKMethod.Clear();
            // InMemory reads each stream fully into memory, and Deferred reads members only when
            // they are first accessed.
            ReaderParameters readerParameters = new ReaderParameters(ReadingMode.Deferred) { InMemory = true };

            for (int I = 0; I < streams.Length; I++)
            {
                List<TypeDefinition> typeDefinitions = AssemblyDefinition.ReadAssembly(streams[I], readerParameters).MainModule.GetTypes().ToList();

                for (int J = 0; J < typeDefinitions.Count; J++)
                {
                    TypeDefinitions.Add(typeDefinitions[J].FullName, typeDefinitions[J]);
                    for (int j = 0; j < typeDefinitions[J].Methods.Count; j++)
                    {
                        Methods.Add(typeDefinitions[J].Methods[j].FullName, typeDefinitions[J].Methods[j]);
                    }
                }
            }

            // クラスの派生元が適正かをだす
            foreach (var item in TypeDefinitions)
            {
                if (!TypeBaseCheck(item.Value))
                {
                    // Names the type and says its base class is invalid.
                    return item.Value.FullName+ "の派生元クラスが不正です";
                }
            }

            foreach (var item in Methods)
            {
                if (!OKMethod.ContainsKey(item.Key) && !CheckMethod(item.Value))
                {
                    return item.Value.FullName+ "のメソッドの呼び出しが不正です";
                }
            }

            // Null means success, so callers test for null rather than for an empty string.
            return null;
        }

        /// <summary>
        /// Collects top-level types and their direct nested types only, so a type nested two levels
        /// deep is not considered. Unlike CheckDll, a failing type is dropped instead of failing
        /// the whole call, and the result lists the reflection types that passed.
        /// </summary>
        public IList<Type> LoadDll(params string[] Path)
        {
            _Path = Path;
            TypeDefinitions.Clear();
            Methods.Clear();
            OKMethod.Clear();
            for (int I = 0; I < Path.Length; I++)
            {
                DefaultAssemblyResolver assemblyResolver = new DefaultAssemblyResolver();
                assemblyResolver.AddSearchDirectory(System.IO.Directory.GetParent(Path[I]).FullName);

                AssemblyDefinition assemblyDefinition = AssemblyDefinition.ReadAssembly(Path[I], new ReaderParameters { AssemblyResolver = assemblyResolver });
                Opened.Add(assemblyDefinition);
                Opened.Add(assemblyResolver);
                Mono.Collections.Generic.Collection<TypeDefinition> typeDefinitions = assemblyDefinition.MainModule.Types;

                for (int J = 0; J < typeDefinitions.Count; J++)
                {
                    TypeDefinitions.Add(typeDefinitions[J].FullName, typeDefinitions[J]);
                    for (int j = 0; j < typeDefinitions[J].Methods.Count; j++)
                    {
                        Methods.Add(typeDefinitions[J].Methods[j].FullName, typeDefinitions[J].Methods[j]);
                    }
                    for (int j = 0; j < typeDefinitions[J].NestedTypes.Count; j++)
                    {
                        TypeDefinitions.Add(typeDefinitions[J].NestedTypes[j].FullName, typeDefinitions[J].NestedTypes[j]);
                        for (int u = 0; u < typeDefinitions[J].NestedTypes[j].Methods.Count; u++)
                        {
                            Methods.Add(typeDefinitions[J].NestedTypes[j].Methods[u].FullName, typeDefinitions[J].NestedTypes[j].Methods[u]);
                        }
                    }
                }
            }

            List<Type> Types = new List<Type>();
            // クラスの派生元が適正かをだす
            foreach (var item in TypeDefinitions)
            {
                if (TypeBaseCheck(item.Value))
                {
                    // A type is kept only when its base chain passes and every one of its own
                    // methods passes; the loop keeps checking the remaining methods even after one
                    // has failed.
                    bool ok = true;
                    foreach (var method in item.Value.Methods)
                    {
                        if (!CheckMethod(method))
                        {
                            ok = false;
                        }
                    }
                    if (ok)
                    {
                        // Assembly.LoadFrom loads the plug-in file into the running application; a
                        // null from GetType means no type of exactly that name was found, and that
                        // type is skipped.
                        Type type = Assembly.LoadFrom(item.Value.Module.FileName).GetType(item.Value.FullName);
                        if (type != null)
                        {
                            Types.Add(type);
                        }
                    }
                }
            }
            // The Cecil readers are released only after reflection has loaded the passing types.
            return Close(Types);
        }

        /// <summary>
        /// Runs the same filtering over streams without adding anything to Opened; the types are
        /// still loaded by reflection from Module.FileName of each type's module.
        /// </summary>
        public IList<Type> LoadDll(params Stream[] streams)
        {
            _Streams= streams;
            _Path = new string[0];
                TypeDefinitions.Clear();
            Methods.Clear();
            OKMethod.Clear();

            for (int I = 0; I < streams.Length; I++)
            {

                // Uses default reader parameters, not the in-memory deferred ones used by
                // CheckDll(Stream[]).
                Mono.Collections.Generic.Collection<TypeDefinition> typeDefinitions = AssemblyDefinition.ReadAssembly(streams[I]).MainModule.Types;

                for (int J = 0; J < typeDefinitions.Count; J++)
                {
                    TypeDefinitions.Add(typeDefinitions[J].FullName, typeDefinitions[J]);
                    for (int j = 0; j < typeDefinitions[J].Methods.Count; j++)
                    {
                        Methods.Add(typeDefinitions[J].Methods[j].FullName, typeDefinitions[J].Methods[j]);
                    }
                    for (int j = 0; j < typeDefinitions[J].NestedTypes.Count; j++)
                    {
                        TypeDefinitions.Add(typeDefinitions[J].NestedTypes[j].FullName, typeDefinitions[J].NestedTypes[j]);
                        for (int u = 0; u < typeDefinitions[J].NestedTypes[j].Methods.Count; u++)
                        {
                            Methods.Add(typeDefinitions[J].NestedTypes[j].Methods[u].FullName, typeDefinitions[J].NestedTypes[j].Methods[u]);
                        }
                    }
                }
            }

            List<Type> Types = new List<Type>();
            // クラスの派生元が適正かをだす
            foreach (var item in TypeDefinitions)
            {
                if (TypeBaseCheck(item.Value))
                {
                    bool ok = true;
                    foreach (var method in item.Value.Methods)
                    {
                        if (!CheckMethod(method))
                        {
                            ok = false;
                        }
                    }
                    if (ok)
                    {
                        Type type = Assembly.LoadFrom(item.Value.Module.FileName).GetType(item.Value.FullName);
                        if (type != null)
                        {
                            Types.Add(type);
                        }
                    }
                }
            }
            return Types;
        }

        /// <summary>
        /// A P/Invoke method passes only while CanUsePInvoke is set, and a method without a body
        /// passes. Every method that the body calls, creates or takes the address of must belong
        /// to the checked plug-ins (it is checked in its own turn) or to an allowed type.
        /// </summary>
        bool CheckMethod(MethodReference methodReference)
        {
            // Resolve finds the definition through the module's assembly resolver; a method that
            // cannot be resolved fails.
            MethodDefinition method = methodReference.Resolve();
            if (method == null || (method.IsPInvokeImpl && !CanUsePInvoke))
            {
                return false;
            }
            if (method.HasBody)
            {
                foreach (Instruction instruction in method.Body.Instructions)
                {
                    Code code = instruction.OpCode.Code;
                    // Only the operands of these five opcodes are inspected: direct and virtual
                    // calls, object creation, and loading a method pointer.
                    if ((code == Code.Call || code == Code.Callvirt || code == Code.Newobj || code == Code.Ldftn || code == Code.Ldvirtftn)
                        && !CheckType(((MethodReference)instruction.Operand).DeclaringType))
                    {
                        return false;
                    }
                }
            }
            // A method is recorded only when it passes, so a failing method is checked again if it
            // is met again.
            OKMethod[method.FullName] = methodReference;
            return true;
        }

        /// <summary>
        /// Generic instances and arrays are judged by their element type. An outside type is
        /// allowed by the namespace of its outermost type or by its arity-stripped full name
        /// (nested as Outer/Inner), unless that name is in CanNotUseClassName.
        /// </summary>
        bool CheckType(TypeReference typeReference)
        {
            // For example, List`1<Int32> is judged as List`1 and Int32[] as Int32.
            TypeReference type = typeReference.GetElementType();
            if (TypeDefinitions.ContainsKey(type.FullName))
            {
                return true;
            }
            TypeReference outer = type;
            // The namespace is taken from the outermost declaring type of a nested type.
            while (outer.DeclaringType != null)
            {
                outer = outer.DeclaringType;
            }
            // For example, "System.Collections.Generic.Dictionary`2/KeyCollection" becomes
            // "System.Collections.Generic.Dictionary/KeyCollection".
            string name = ChengeNum.Replace(type.FullName, "", 100);
            // The deny list wins over both allow lists.
            return (UseNameSpace.Contains(outer.Namespace) || UseClassName.Contains(name)) && !CanNotUseClassName.Contains(name);
        }
    }
}
