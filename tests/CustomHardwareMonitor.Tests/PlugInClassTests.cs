/*
 * Builds a fresh assembly for each test with Mono.Cecil and runs PlugInClass's checks on it. Each
 * test first fills the lists UseClassName, UseNameSpace and CanNotUseClassName and the
 * CanUsePInvoke flag. It then writes the assembly with Stream or File and calls CheckDll or
 * LoadDll. The stream overload of CheckDll returns null on a pass, or a message naming the type or
 * method that failed. The path overload returns a bool, and LoadDll returns the types that pass.
 */
using Mono.Cecil;
using Mono.Cecil.Cil;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using MethodAttributes = Mono.Cecil.MethodAttributes;
using TypeAttributes = Mono.Cecil.TypeAttributes;

namespace CustomHardwareMonitor.Tests
{
    /// <summary>
    /// PlugInClass's safety check over small plug-in assemblies made here with Mono.Cecil. Each
    /// type gets a method Run whose body calls the given methods.
    /// </summary>
    public class PlugInClassTests
    {
        private readonly PlugInClass plugInClass = new PlugInClass();
        /// <summary>
        /// The Guid gives each test instance its own assembly name, so File writes a different temp
        /// path for every test.
        /// </summary>
        private readonly AssemblyDefinition assembly = AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("Plugin" + Guid.NewGuid().ToString("N"), new Version(1, 0)), "Plugin", ModuleKind.Dll);

        public PlugInClassTests()
        {
            // Generated types derive from System.Object, and a base outside the lists fails (see
            // BaseTypeThatIsNotAllowedFails), so Object is allowed here for every test.
            plugInClass.UseClassName.Add("System.Object");
        }

        /// <summary>
        /// Adds the public class Sample.name with a static void Run that calls each given member in
        /// order and then returns. These tests only inspect Run; they never invoke it.
        /// </summary>
        private TypeDefinition AddType(string name, Type baseType, params MethodBase[] calls)
        {
            ModuleDefinition module = assembly.MainModule;
            TypeDefinition type = new TypeDefinition("Sample", name, TypeAttributes.Public | TypeAttributes.Class, module.ImportReference(baseType));
            module.Types.Add(type);
            MethodDefinition run = new MethodDefinition("Run", MethodAttributes.Public | MethodAttributes.Static, module.TypeSystem.Void);
            type.Methods.Add(run);
            foreach (MethodBase call in calls)
            {
                // Constructors become newobj and everything else call, so Tuple<int,int>(int,int)
                // shows up as an object creation.
                run.Body.Instructions.Add(Instruction.Create(call is ConstructorInfo ? OpCodes.Newobj : OpCodes.Call, module.ImportReference(call)));
            }
            // Ret ends every body, so an empty calls list still yields a complete method, as
            // Helper types use.
            run.Body.Instructions.Add(Instruction.Create(OpCodes.Ret));
            return type;
        }

        /// <summary>
        /// Writes the assembly as it stands now, so a test can add types after one check and see
        /// them in the next. Rewinding lets CheckDll read from the start.
        /// </summary>
        private MemoryStream Stream()
        {
            MemoryStream stream = new MemoryStream();
            assembly.Write(stream);
            stream.Position = 0;
            return stream;
        }

        /// <summary>
        /// Returns the same temp path on every call within one test, overwriting the file each
        /// time.
        /// </summary>
        private string File()
        {
            string path = Path.Combine(Path.GetTempPath(), assembly.Name.Name + ".dll");
            assembly.Write(path);
            return path;
        }

        [Fact]
        public void AllowedCallsPass()
        {
            plugInClass.UseClassName.Add("System.Math");
            plugInClass.UseClassName.Add("System.Tuple");
            // A nested type is written with a slash, the same form the error messages use, such as
            // Sample.Outer/Helper/Bad.
            plugInClass.UseClassName.Add("System.TimeZoneInfo/AdjustmentRule");
            // List<int>.Add passes through its namespace, not through a class entry.
            plugInClass.UseNameSpace.Add("System.Collections.Generic");
            TypeDefinition helper = AddType("Helper", typeof(object));
            TypeDefinition good = AddType("Good", typeof(object),
                typeof(Math).GetMethod("Abs", new[] { typeof(int) }),
                typeof(Tuple<int, int>).GetConstructor(new[] { typeof(int), typeof(int) }),
                typeof(List<int>).GetMethod("Add"),
                typeof(TimeZoneInfo.AdjustmentRule).GetProperty("DateStart").GetGetMethod());
            // The call targets Helper, a type defined in the plug-in itself, which needs no list
            // entry to pass.
            good.Methods[0].Body.Instructions.Insert(0, Instruction.Create(OpCodes.Call, helper.Methods[0]));

            Assert.Null(plugInClass.CheckDll(Stream()));
            Assert.True(plugInClass.CheckDll(File()));
        }

        [Fact]
        public void CallOutsideTheListsFails()
        {
            AddType("Bad", typeof(object), typeof(System.IO.File).GetMethod("Exists"));

            Assert.Contains("Sample.Bad::Run()のメソッドの呼び出しが不正です", plugInClass.CheckDll(Stream()));
            Assert.False(plugInClass.CheckDll(File()));
        }

        [Fact]
        public void CanNotUseClassNameWinsOverItsNamespace()
        {
            // Path passes through the System.IO namespace, while the class entry for File
            // overrides that namespace for File alone.
            plugInClass.UseNameSpace.Add("System.IO");
            plugInClass.CanNotUseClassName.Add("System.IO.File");
            AddType("Good", typeof(object), typeof(Path).GetMethod("GetTempPath"));
            Assert.Null(plugInClass.CheckDll(Stream()));

            AddType("Bad", typeof(object), typeof(System.IO.File).GetMethod("Exists"));
            // Good is still in the assembly, so the failure comes from Bad alone.
            Assert.Contains("Sample.Bad::Run()", plugInClass.CheckDll(Stream()));
        }

        [Fact]
        public void NestedTypesAreChecked()
        {
            TypeDefinition outer = AddType("Outer", typeof(object));
            TypeDefinition helper = Nest(outer, AddType("Helper", typeof(object)));
            outer.Methods[0].Body.Instructions.Insert(0, Instruction.Create(OpCodes.Call, helper.Methods[0]));
            Assert.Null(plugInClass.CheckDll(Stream()));

            // Bad sits two levels deep, yet it is still found, and its name in the message joins
            // each level with a slash.
            Nest(helper, AddType("Bad", typeof(object), typeof(System.IO.File).GetMethod("Exists")));
            Assert.Contains("Sample.Outer/Helper/Bad::Run()", plugInClass.CheckDll(Stream()));
            Assert.False(plugInClass.CheckDll(File()));
        }

        /// <summary>
        /// Turns a top-level type into a nested one. It leaves the module's type list, takes an
        /// empty namespace and gets NestedPublic visibility.
        /// </summary>
        private TypeDefinition Nest(TypeDefinition outer, TypeDefinition type)
        {
            assembly.MainModule.Types.Remove(type);
            type.Namespace = "";
            type.Attributes = TypeAttributes.NestedPublic | TypeAttributes.Class;
            outer.NestedTypes.Add(type);
            return type;
        }

        [Fact]
        public void ClosedGenericBaseIsJudgedByItsGenericType()
        {
            // The entry has no arity suffix or type argument, yet it allows the base
            // Progress<int>.
            plugInClass.UseClassName.Add("System.Progress");
            TypeDefinition box = AddType("Box`1", typeof(object));
            box.GenericParameters.Add(new GenericParameter("T", box));
            // IntBox derives from Box<int>, a generic type defined in the plug-in itself, which
            // passes.
            AddType("IntBox", typeof(object)).BaseType = new GenericInstanceType(box) { GenericArguments = { assembly.MainModule.TypeSystem.Int32 } };
            AddType("IntProgress", typeof(Progress<int>));

            Assert.Null(plugInClass.CheckDll(Stream()));
            Assert.True(plugInClass.CheckDll(File()));
        }

        [Fact]
        public void PlugInFileIsClosedAfterCheckAndLoad()
        {
            plugInClass.UseClassName.Add("System.Math");
            AddType("Good", typeof(object), typeof(Math).GetMethod("Abs", new[] { typeof(int) }));
            string path = File();

            Assert.True(plugInClass.CheckDll(path));
            // If CheckDll or LoadDll kept the file open, its path would appear among the process's
            // descriptors.
            Assert.DoesNotContain(path, OpenFiles());
            Assert.NotEmpty(plugInClass.LoadDll(path));
            Assert.DoesNotContain(path, OpenFiles());
        }

        /// <summary>
        /// Lists /proc/&lt;pid&gt;/fd with ls -l, whose link targets show the path of each open
        /// file. This only works where /proc exists.
        /// </summary>
        private static string OpenFiles()
        {
            ProcessStartInfo info = new ProcessStartInfo("ls", "-l /proc/" + Process.GetCurrentProcess().Id + "/fd") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                string files = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return files;
            }
        }

        [Fact]
        public void BaseTypeThatIsNotAllowedFails()
        {
            AddType("Derived", typeof(MemoryStream));

            Assert.Equal("Sample.Derivedの派生元クラスが不正です", plugInClass.CheckDll(Stream()));
            Assert.False(plugInClass.CheckDll(File()));
        }

        [Fact]
        public void PInvokeFailsUntilAllowed()
        {
            TypeDefinition type = AddType("Native", typeof(object));
            // PInvokeImpl marks a method with no IL body whose implementation getpid comes from
            // the module reference libc.
            MethodDefinition native = new MethodDefinition("getpid", MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.PInvokeImpl, assembly.MainModule.TypeSystem.Int32);
            ModuleReference libc = new ModuleReference("libc");
            assembly.MainModule.ModuleReferences.Add(libc);
            native.PInvokeInfo = new PInvokeInfo(PInvokeAttributes.CallConvCdecl, "getpid", libc);
            type.Methods.Add(native);

            // The failure names the native method itself, and switching CanUsePInvoke on alone
            // makes the same assembly pass.
            Assert.Contains("Sample.Native::getpid()", plugInClass.CheckDll(Stream()));
            plugInClass.CanUsePInvoke = true;
            Assert.Null(plugInClass.CheckDll(Stream()));
        }

        [Fact]
        public void LoadDllLeavesOutOnlyTheTypeThatFails()
        {
            plugInClass.UseClassName.Add("System.Math");
            AddType("Good", typeof(object), typeof(Math).GetMethod("Abs", new[] { typeof(int) }));
            // Good and Bad are in the same assembly, so a failure is judged per type, not for the
            // whole file.
            AddType("Bad", typeof(object), typeof(System.IO.File).GetMethod("Exists"));

            // Mono also returns the module's own type "<Module>", which passes as it has no base.
            Assert.Equal(new[] { "Sample.Good" }, plugInClass.LoadDll(File()).Select(type => type.FullName).Where(name => name.StartsWith("Sample.")));
        }
    }
}
