/*
 * Builds a helper assembly from a text template the first time this type is used, then loads it
 * and forwards four parameterless calls to an instance of the type it defines. The static
 * constructor decides whether the DLL beside this assembly must be regenerated, compiles it if so,
 * and then calls InitializeMethods, which caches the reflected methods and the shared instance.
 * Draw, GetLogicalNames, GetOutputParameters and GetInputParameters only invoke those cached
 * methods, so they depend on the static constructor having finished.
 */
using System;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;

namespace Subassembly
{
    class RStO12_Tafel_4_Zeile_1_V2020
    {
        /// <summary>
        /// Static, so every instance of this class forwards to the same proxy object created once
        /// in InitializeMethods.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;

        /// <summary>
        /// Runs once per application domain before first use; compiling must finish before
        /// InitializeMethods loads the file.
        /// </summary>
        static RStO12_Tafel_4_Zeile_1_V2020()
        {
            // The generated DLL lives next to this assembly, while the template is read from the
            // host executable's folder.
            string currentDllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string newDllPath = Path.Combine(currentDllPath, "851a007a40d3460b926f72ad0458f17c_Proxy.dll");

            string appDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string codeTemplateFileLocation = Path.Combine(appDir, "ProxyDllTemplate.tpl");

            bool recompileCodes = false;
            if (!File.Exists(newDllPath))
            {
                recompileCodes = true;
            }
            else
            {
                // With no template present, an existing DLL is kept as it is. Example: DLL written
                // at 10:00 and template at 11:00 gives dllTime < templateTime, so the DLL is
                // rebuilt.
                if (File.Exists(codeTemplateFileLocation))
                {
                    DateTime dllTime = File.GetLastWriteTime(newDllPath);
                    DateTime templateTime = File.GetLastWriteTime(codeTemplateFileLocation);
                    if (dllTime < templateTime)
                    {
                        recompileCodes = true;
                    }
                }
            }

            if (recompileCodes)
            {
                var codeTemplate = File.ReadAllText(codeTemplateFileLocation);
                // The placeholders are replaced so the generated code declares the class name that
                // InitializeMethods looks up.
                var sourceCodes = codeTemplate.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_4_Zeile_1_V2020");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "851a007a40d3460b926f72ad0458f17c");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.0.613.0");

                string file_winFormDll = "System.Windows.Forms.dll";
                string file_cSharpDll = "Microsoft.CSharp.dll";
                string file_systemDll = "System.dll";

                string[] assembliesReferenced = new string[] { file_winFormDll, file_cSharpDll, file_systemDll };

                // The old file is removed before the compiler writes its output to the same path.
                if (File.Exists(newDllPath))
                    File.Delete(newDllPath);

                CompileCodes(sourceCodes, assembliesReferenced, newDllPath);
            }

            InitializeMethods(newDllPath);
        }

        /// <summary>
        /// Any load or reflection failure is thrown on with its cause, so the type initializer
        /// fails here instead of the later Invoke calls.
        /// </summary>
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(dllFile);
                // The type name must match the class name inserted into the template, or the
                // lookup throws.
                var subassemblyType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_4_Zeile_1_V2020", throwOnError: true);
                _DrawMethod = subassemblyType.GetMethod("Draw");
                _GetLogicalNamesMethod = subassemblyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = subassemblyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = subassemblyType.GetMethod("GetOutputParameters");

                _subassemblyProxy = Activator.CreateInstance(subassemblyType);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load assembly from " + dllFile, ex);
            }
        }
        /// <summary>
        /// The third constructor argument asks for debug information, and no executable is
        /// produced. Any compile error stops the type initializer with an ApplicationException.
        /// </summary>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            var compilerParams = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParams.GenerateExecutable = false;

            using (var csCompiler = new Microsoft.CSharp.CSharpCodeProvider())
            {
                var results = csCompiler.CompileAssemblyFromSource(compilerParams, sourceCodes);
                if (results.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + results.Errors.ToString());
                }
            }
        }


        /// <summary>
        /// Invoke passes no arguments, so the target method must take none. Its return value is
        /// discarded, and exceptions it throws arrive wrapped in TargetInvocationException.
        /// </summary>
        public void Draw()
        {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
