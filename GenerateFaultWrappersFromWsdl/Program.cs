/*
 * Command-line tool that reads one or more WSDL files and writes source code for fault exception
 * classes, and optionally an exception mapper class, into a single output file. Main parses the
 * switches and then calls ImportTypes. ImportTypes compiles or loads the existing type files into
 * a map from XML qualified names to type names. Main then passes that map, the parsed service
 * descriptions and an empty CodeDom namespace to FaultGenerator, which fills the namespace.
 * Finally a CodeDom provider chosen by the /l switch renders the namespace to the output file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Web.Services.Description;
using System.CodeDom;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using System.Reflection;
using Microsoft.Web.Services3;

namespace GenerateFaultWrappersFromWsdl
{
    /// <summary>
    /// Holds the entry point plus two helpers; all state lives in Main's locals and is passed
    /// explicitly to ImportTypes and FaultGenerator.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            List<string> inputFiles = new List<string>();
            List<string> existingTypeFiles = new List<string>();
            string outputNamespace = null;
            string outputFile = null;
            // "CS" is the default language when no /l switch is given; any other value is resolved
            // further down in the provider switch.
            string outputLanguage = "CS";
            bool verboseErrorReporting = false;
            bool generateExceptionMapper = false;

            // quick and dirty command line parsing
            for (int i = 0; i < args.Length; i++)
            {
                // A switch takes the following token as its value without skipping it. That value
                // token is then ignored on the next pass only because it does not begin with '/'
                // or '-'. Flags such as /v still read a value, but never use it.
                if (args[i][0] == '/' || args[i][0] == '-')
                {
                    string commandSwitch = args[i].Substring(1);
                    string commandSwitchValue = "";
                    // When a switch is the last argument, its value stays "".
                    if (i + 1 < args.Length)
                        commandSwitchValue = args[i + 1];
                    // Unrecognised switches fall through the switch silently and are ignored; /i
                    // and /ext may repeat, while /ns, /o and /l keep their last occurrence.
                    switch (commandSwitch)
                    {
                        case "v":
                            verboseErrorReporting = true;
                            break;
                        case "g":
                            generateExceptionMapper = true;
                            break;
                        case "i":
                            inputFiles.Add(commandSwitchValue);
                            break;
                        case "ext":
                            existingTypeFiles.Add(commandSwitchValue);
                            break;
                        case "ns":
                            outputNamespace = commandSwitchValue;
                            break;
                        case "o":
                            outputFile = commandSwitchValue;
                            break;
                        case "l":
                            outputLanguage = commandSwitchValue;
                            break;
                    }
                }
            }

            // Both an input WSDL and an output file are mandatory; without them the usage text is
            // printed and nothing is generated.
            if (inputFiles.Count == 0 || outputFile == null)
            {
                PrintUsage();
                return;
            }

            // Every failure below, from type import, WSDL reading, generation, provider lookup or
            // file writing, ends in the single catch block, so the program reports it and returns
            // normally.
            try
            {
                // New up an instance of the fault generator and run it
                Dictionary<System.Xml.XmlQualifiedName, string> importedTypes = ImportTypes(existingTypeFiles.ToArray());
                // All WSDL files go into one collection, so one generator run covers every service
                // and writes to one namespace.
                ServiceDescriptionCollection descriptions = new ServiceDescriptionCollection();
                foreach (string inputFile in inputFiles)
                    descriptions.Add(ServiceDescription.Read(inputFile));
                CodeNamespace targetNamespace = new CodeNamespace(outputNamespace);
                FaultGenerator generator = new FaultGenerator(descriptions, targetNamespace, importedTypes);
                // Exception classes are always generated, and the mapper is added afterwards into
                // the same namespace only when /g was given.
                generator.GenerateExceptionClasses();
                if (generateExceptionMapper)
                    generator.GenerateExceptionMapper();

                // Initialize the code generator
                CodeGeneratorOptions options = new CodeGeneratorOptions();
                CodeDomProvider provider;
                switch (outputLanguage)
                {
                    case "CS":
                        provider = new Microsoft.CSharp.CSharpCodeProvider();
                        break;
                    case "VB":
                        provider = new Microsoft.VisualBasic.VBCodeProvider();
                        break;
                    default:
                        // Any other name is resolved through CodeDomProvider.CreateProvider, so
                        // the /l value must be a language name it recognises.
                        provider = CodeDomProvider.CreateProvider(outputLanguage);
                        if (provider == null)
                            throw new ApplicationException(string.Format("The language type {0} is not known", outputLanguage));
                        break;
                }
                // The namespace is rendered only after generation has finished, so the output file
                // is created only if no earlier step threw.
                using (StreamWriter writer = new StreamWriter(outputFile))
                    provider.GenerateCodeFromNamespace(targetNamespace, writer, options);
            }
            catch (Exception ex)
            {
                // Verbose mode prints the full exception text, including inner exceptions and
                // stack trace; otherwise only the message and a hint about /v are shown.
                if (verboseErrorReporting)
                    Console.WriteLine(ex.ToString());
                else
                {
                    Console.WriteLine("Failed to generate classes: " + ex.Message);
                    Console.WriteLine();
                    Console.WriteLine("To get more detailed error information use the /v command-line switch");
                }
                Console.WriteLine();
            }
        }

        private static void PrintUsage()
        {
            Console.WriteLine("Usage: GenerateFaultWrappersFromWsdl /i <wsdlfile> /o <outputfile>/ext <existingtypefile> /ns <namespace of generated classes> /l <language> /g /v");
            Console.WriteLine();
            Console.WriteLine("/i <wsdlfile>");
            Console.WriteLine("    Import the given WSDL file. /i can be supplied multiple times. At least one WSDL file MUST be supplied.");
            Console.WriteLine();
            Console.WriteLine("/o <outputfile>");
            Console.WriteLine("    Output source file, e.g. MyFaults.cs or MyFaults.vb. The outputfile MUST be supplied.");
            Console.WriteLine();
            Console.WriteLine("/ext <existingtypefile>");
            Console.WriteLine("    A source file (C# or VB.NET) or an assembly that contain the .NET classes.");
            Console.WriteLine();
            Console.WriteLine("/ns <existingtypefile>");
            Console.WriteLine("    The namespace used for the generated classes and the optional exception mapper class.");
            Console.WriteLine();
            Console.WriteLine("/l <language>");
            Console.WriteLine("    The language to generate the source file in, available values are CS or VB or any string that CodeDomProvider.CreateProvider accepts. Default is CS.");
            Console.WriteLine();
            Console.WriteLine("/g");
            Console.WriteLine("    Generate an exception mapper class. This is only required for client applications.");
            Console.WriteLine();
            Console.WriteLine("/v");
            Console.WriteLine("    Use verbose error reporting.");
            Console.WriteLine();
            Console.WriteLine("Example:");
            Console.WriteLine();
            Console.WriteLine("GenerateFaultWrappersFromWsdl /i MyService1.wsdl /i MyService2.wsdl /o FaultWrappers.vb /ext FaultTypes.cs /ext SomeMoreFaultTypes.dll /ns MyNamespace /l VB");
            Console.WriteLine();
        }

        /// <summary>
        /// Builds the qualified-name-to-type map from /ext files. DLLs are loaded directly, and
        /// source files are grouped by language and compiled in memory. Every resulting assembly is
        /// passed to one AssemblyTypeImporter, whose TypeMappings is returned. With no /ext files
        /// the returned map comes from an importer that imported nothing.
        /// </summary>
        private static Dictionary<System.Xml.XmlQualifiedName, string> ImportTypes(string[] existingTypeFiles)
        {
            AssemblyTypeImporter importer = new AssemblyTypeImporter();
            Dictionary<string, List<string>> languageGroups = new Dictionary<string, List<string>>();
            List<string> assemblyFiles = new List<string>();
            foreach (string existingTypeFile in existingTypeFiles)
            {
                string extension = Path.GetExtension(existingTypeFile);
                // The ".dll" extension, in any case, is treated as an assembly.
                if (string.Equals(extension, ".dll", StringComparison.OrdinalIgnoreCase))
                {
                    // Assemblies are collected first because the source compilation below
                    // references them. For example, FaultTypes.cs can use types from
                    // SomeMoreFaultTypes.dll.
                    assemblyFiles.Add(existingTypeFile);
                }
                else if (CodeDomProvider.IsDefinedExtension(extension))
                {
                    // Files are grouped by the language name CodeDom maps the extension to, so all
                    // .cs files compile together into one assembly and can refer to each other's
                    // types.
                    string language = CodeDomProvider.GetLanguageFromExtension(extension);
                    List<string> files;
                    if (!languageGroups.TryGetValue(language, out files))
                    {
                        files = new List<string>();
                        languageGroups[language] = files;
                    }
                    files.Add(existingTypeFile);
                }
                else
                    throw new ApplicationException(string.Format("Unknown file extension " + Path.GetExtension(existingTypeFile)));
            }

            if (languageGroups.Count > 0)
            {
                List<string> referencedAssemblies = new List<string>();
                // The compiled sources may use framework XML, web service and WSE types, so those
                // assemblies are referenced alongside the user's DLLs.
                referencedAssemblies.Add("System.dll");
                referencedAssemblies.Add("System.Web.dll");
                referencedAssemblies.Add("System.Web.Services.dll");
                referencedAssemblies.Add("System.Xml.dll");
                referencedAssemblies.Add(typeof(WseProtocolFactory).Assembly.Location);
                foreach (string assemblyFile in assemblyFiles)
                    referencedAssemblies.Add(assemblyFile);
                // One set of parameters is shared by every language group; GenerateInMemory avoids
                // writing the compiled assembly to disk.
                CompilerParameters parameters = new CompilerParameters(referencedAssemblies.ToArray());
                parameters.GenerateInMemory = true;
                foreach (var languageGroup in languageGroups)
                {
                    List<string> existingTypeFilesForThisLanguage = languageGroup.Value;
                    CodeDomProvider unknownLanguageProvider = CodeDomProvider.CreateProvider(languageGroup.Key);
                    CompilerResults results = unknownLanguageProvider.CompileAssemblyFromFile(parameters, existingTypeFilesForThisLanguage.ToArray());
                    // A non-zero compiler return value aborts the run. The compiler's output lines
                    // are joined without separators into the exception message.
                    if (results.NativeCompilerReturnValue != 0)
                    {
                        StringBuilder output = new StringBuilder();
                        foreach (string str in results.Output)
                            output.Append(str);
                        throw new ApplicationException(string.Format("Unable to compile reference files: {0}", output.ToString()));
                    }
                    // Each group's compiled assembly is imported as soon as it builds, so
                    // source-file types are imported before any DLL types.
                    importer.Import(results.CompiledAssembly);
                }
            }

            foreach (string assemblyFile in assemblyFiles)
            {
                // The assembly identity is read from the file and then loaded through
                // Assembly.Load rather than straight from the path.
                AssemblyName assemblyName = AssemblyName.GetAssemblyName(assemblyFile);
                importer.Import(Assembly.Load(assemblyName));
            }

            return importer.TypeMappings;
        }
    }
}
