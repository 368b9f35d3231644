/*
 * Compiles each XSLT stylesheet named on the command line into a static type inside one dynamic
 * assembly, and saves that assembly only after every stylesheet has compiled. Compiler messages go
 * to standard error, and the first stylesheet with errors ends the run with exit code 1 without
 * writing the output file.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using System.Xml.Xsl;

namespace Eu.Teltaza.Mille.LSTP
{
    /// <summary>
    /// Compila i fogli di stile in un assembly, un tipo Eu.Teltaza.Mille.LSTP.Nome.Nome per ciascuno.
    /// Uso: XslCompiler output.dll file1.xsl [file2.xsl ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string output = Path.GetFullPath(args[0]);
            var name = new AssemblyName(Path.GetFileNameWithoutExtension(output));
            // Save-only access means the assembly is written to the output file's directory and is
            // never loaded for execution.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(name, AssemblyBuilderAccess.Save, Path.GetDirectoryName(output));
            var module = assembly.DefineDynamicModule(name.Name, Path.GetFileName(output));
            for (int i = 1; i < args.Length; i++)
            {
                string xsl = Path.GetFileNameWithoutExtension(args[i]);
                // Sealed plus Abstract makes the type static; for example, output Lib.dll and
                // a.xsl give the type Lib.a.a.
                var type = module.DefineType(name.Name + "." + xsl + "." + xsl, TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.Abstract);
                CompilerErrorCollection errors;
                // XsltSettings(true, false) enables the document() function and disables embedded
                // scripts; debug information is turned off.
                using (var reader = XmlReader.Create(args[i]))
                    errors = XslCompiledTransform.CompileToType(reader, new XsltSettings(true, false), new XmlUrlResolver(), false, type, Path.Combine(Path.GetTempPath(), xsl + ".script.dll"));
                foreach (CompilerError error in errors)
                    Console.Error.WriteLine(error);
                if (errors.HasErrors)
                    return 1;
                // Each type must be completed with CreateType before the assembly is saved.
                type.CreateType();
            }
            assembly.Save(Path.GetFileName(output));
            return 0;
        }
    }
}
