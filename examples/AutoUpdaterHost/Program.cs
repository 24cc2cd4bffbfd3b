// The AutoUpdater host's part, and no more: creates a module by its type name, gives it a console
// logger and the host's properties (kept in a JSON file, so a later run sees what an earlier one
// set), calls Execute with the JSON parameters given, prints the result; exit code 0 on true.
//   AutoUpdaterHost <module type name> <properties.json> [json parameters]
using System;
using Dravodor.AutoUpdater.Interface;
using Microsoft.Extensions.Logging;

namespace AutoUpdaterHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: AutoUpdaterHost <module type name> <properties.json> [json parameters]");
                return 2;
            }
            using (var loggerFactory = LoggerFactory.Create(b => b.AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Information)))
            {
                var result = Run(args[0], new JsonFileModuleHost(args[1]), loggerFactory, args.Length > 2 ? args[2] : null);
                Console.WriteLine($"Execute: {result}");
                return result ? 0 : 1;
            }
        }

        public static bool Run(string typeName, IModuleHost host, ILoggerFactory loggerFactory, string jsonParams)
        {
            var type = Type.GetType(typeName, throwOnError: false) ?? FindType(typeName)
                ?? throw new ArgumentException($"Module type not found: {typeName}");
            var module = (ModuleAbstract)Activator.CreateInstance(type);
            module.Initialize(host, loggerFactory);
            return module.Execute(jsonParams);
        }

        private static Type FindType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(name, false);
                if (type != null) return type;
            }
            foreach (var file in System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "Dravodor.*.dll"))
            {
                var type = System.Reflection.Assembly.LoadFrom(file).GetType(name, false);
                if (type != null) return type;
            }
            return null;
        }
    }
}
