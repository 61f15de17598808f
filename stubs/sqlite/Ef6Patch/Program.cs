// Part of the SQL Server -> SQLite replacement. System.Data.SQLite.EF6 1.0.115.5 is built against
// System.Data.SQLite 1.0.115.5; against 2.0.4 it calls SQLiteConnection.ParseConnectionString with one
// bool fewer, and its insert SQL calls last_rows_affected(), which 2.0.4 lacks (changes() does the same).
// Usage: Ef6Patch <path of System.Data.SQLite.EF6.dll>; a patched dll is left as it is.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

var path = args[0];
var resolver = new DefaultAssemblyResolver();
resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)), new ReaderParameters { AssemblyResolver = resolver });
bool changed = false;
foreach (var method in module.Types.SelectMany(t => t.Methods).Where(m => m.HasBody))
{
    var il = method.Body.GetILProcessor();
    foreach (var ins in method.Body.Instructions.ToList())
    {
        if (ins.Operand is string text && text.Contains("last_rows_affected()"))
        {
            ins.Operand = text.Replace("last_rows_affected()", "changes()");
            changed = true;
        }
        else if (ins.Operand is MethodReference call && call.Name == "ParseConnectionString" && call.Parameters.Count == 3
                 && call.Parameters[0].ParameterType.FullName == "System.String")
        {
            var fourBools = call.DeclaringType.Resolve().Methods.Single(m => m.Name == call.Name && m.Parameters.Count == 4
                && m.Parameters[0].ParameterType.FullName == "System.String");
            ins.Operand = module.ImportReference(fourBools);
            il.InsertBefore(ins, il.Create(OpCodes.Ldc_I4_0));
            changed = true;
        }
    }
}
if (changed)
{
    module.Write(path);
    Console.WriteLine("Ef6Patch: patched " + path);
}
