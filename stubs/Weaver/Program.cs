// Stands in for the networking library's build-time code generation (RPC and replicate guards).
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;

static class Program
{
    const string Mark = "<StandInWeaver>Woven";

    static int Main(string[] args)
    {
        if (args.Length < 1) { Console.Error.WriteLine("usage: Weaver <path to Game.dll> [referenced dlls or dirs...]"); return 2; }
        string path = Path.GetFullPath(args[0]);
        string pdb = Path.ChangeExtension(path, ".pdb");
        bool hasPdb = File.Exists(pdb);

        // References are only resolved when writing (e.g. enum default values of parameters).
        using var resolver = new DefaultAssemblyResolver();
        foreach (var dir in args.Skip(1).Select(a => Directory.Exists(a) ? a : Path.GetDirectoryName(Path.GetFullPath(a)))
                     .Append(Path.GetDirectoryName(path)).Distinct())
            resolver.AddSearchDirectory(dir);

        // Read and write through memory so the files are overwritten in place, and only on success.
        var rp = new ReaderParameters { ReadSymbols = hasPdb, AssemblyResolver = resolver };
        if (hasPdb)
        {
            rp.SymbolStream = new MemoryStream(File.ReadAllBytes(pdb));
            rp.SymbolReaderProvider = new DefaultSymbolReaderProvider(true);
        }
        using var module = ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)), rp);

        if (module.GetType(Mark) != null) { Console.WriteLine($"Weaver: {Path.GetFileName(path)} already woven"); return 0; }

        int count = 0;
        TypeReference nb = null;
        MethodReference Getter(string name)
        {
            nb ??= (TypeReference)module.GetTypes().FirstOrDefault(t => t.FullName == "FishNet.Object.NetworkBehaviour")
                ?? module.GetTypeReferences().FirstOrDefault(t => t.FullName == "FishNet.Object.NetworkBehaviour")
                ?? throw new InvalidOperationException("FishNet.Object.NetworkBehaviour not referenced");
            return new MethodReference("get_" + name, module.TypeSystem.Boolean, nb) { HasThis = true };
        }

        foreach (var method in module.GetTypes().SelectMany(t => t.Methods).ToList())
        {
            if (!method.HasBody || !method.HasCustomAttributes) continue;
            var names = method.CustomAttributes.Select(a => a.AttributeType.FullName).ToList();
            bool server = names.Contains("FishNet.Object.ServerRpcAttribute");
            var observers = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == "FishNet.Object.ObserversRpcAttribute");
            bool replicate = names.Contains("FishNet.Object.ReplicateAttribute");
            if (!server && observers == null && !replicate) continue;
            if (method.ReturnType.MetadataType != MetadataType.Void || method.IsStatic)
            {
                Console.Error.WriteLine($"Weaver: warning: skipped {method.FullName} (not a void instance method)");
                continue;
            }

            var il = method.Body.GetILProcessor();
            var top = method.Body.Instructions[0];
            // Prepends code that falls through to the current top (so guards go in reverse order).
            void Prepend(params Instruction[] code)
            {
                foreach (var i in code) il.InsertBefore(top, i);
                top = code[0];
            }
            // Prepends "if (this.<property> == returnWhen) return;".
            void ReturnIf(string property, bool returnWhen)
            {
                var next = top;
                Prepend(il.Create(OpCodes.Ldarg_0), il.Create(OpCodes.Call, Getter(property)),
                    il.Create(returnWhen ? OpCodes.Brfalse : OpCodes.Brtrue, next), il.Create(OpCodes.Ret));
            }

            if (replicate)
                foreach (var p in method.Parameters.Where(p => p.ParameterType.FullName == "FishNet.Object.Prediction.ReplicateState"))
                {
                    // if (state == Invalid) state = CurrentCreated;
                    var next = top;
                    Prepend(il.Create(OpCodes.Ldarg, p), il.Create(OpCodes.Brtrue, next),
                        il.Create(OpCodes.Ldc_I4_1), il.Create(OpCodes.Starg, p));
                }
            // The ObserversRpc body runs locally, only where the client is initialized, and skips
            // the owner under ExcludeOwner. FishNet instead sends the call from the server to its
            // observers.
            if (observers != null)
            {
                if (observers.Properties.Any(p => p.Name == "ExcludeOwner" && p.Argument.Value is true))
                    ReturnIf("IsOwner", true);
                ReturnIf("IsClientInitialized", false);
            }
            // The ServerRpc body runs only where the server is initialized, and nothing is sent
            // over the network, whereas FishNet's generated code forwards a client's call to the
            // server.
            if (server) ReturnIf("IsServerInitialized", false);
            count++;
        }

        module.Types.Add(new TypeDefinition("", Mark, TypeAttributes.NotPublic | TypeAttributes.Abstract | TypeAttributes.Sealed, module.TypeSystem.Object));
        var dllOut = new MemoryStream();
        var pdbOut = new MemoryStream();
        module.Write(dllOut, hasPdb ? new WriterParameters { WriteSymbols = true, SymbolStream = pdbOut, SymbolWriterProvider = module.SymbolReader.GetWriterProvider() } : new WriterParameters());
        File.WriteAllBytes(path, dllOut.ToArray());
        if (hasPdb) File.WriteAllBytes(pdb, pdbOut.ToArray());
        Console.WriteLine($"Weaver: wove {count} methods in {Path.GetFileName(path)}");
        return 0;
    }
}
