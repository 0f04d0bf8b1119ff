// Does what the product's Java back end does: lays out a working folder (bin/sub/SPMP.dll, logs/, temp/mgmt/),
// runs in bin, calls SPMPAdapter.Adapter.<method> with the arguments converted to its parameter types,
// and prints what it returned and the table files it wrote.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using SPMPAdapter;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: AdapterExample <AdapterMethod> [arguments...]   (\"null\" passes null)");
            return 1;
        }
        // Picks the first public static Adapter method with a matching name and with as many
        // parameters as there are remaining arguments. Overloads with the same count are not told
        // apart, so whichever one GetMethods lists first is used.
        MethodInfo method = typeof(Adapter).GetMethods(BindingFlags.Public | BindingFlags.Static)
            .FirstOrDefault(m => m.Name == args[0] && m.GetParameters().Length == args.Length - 1);
        if (method == null)
        {
            Console.WriteLine("Adapter has no method " + args[0] + " with " + (args.Length - 1) + " parameters");
            return 1;
        }
        // SPMP_WORK overrides the working folder, which otherwise is a work folder next to the
        // executable. GetFullPath makes the path absolute before the current directory changes
        // below.
        string work = Path.GetFullPath(Environment.GetEnvironmentVariable("SPMP_WORK") ?? Path.Combine(AppContext.BaseDirectory, "work"));
        string bin = Path.Combine(work, "bin");
        string temp = Path.Combine(work, "temp");
        Directory.CreateDirectory(Path.Combine(bin, "sub"));
        Directory.CreateDirectory(Path.Combine(work, "logs"));
        // temp is wiped on each run, so the table files printed at the end come only from this
        // call.
        if (Directory.Exists(temp)) Directory.Delete(temp, true);
        Directory.CreateDirectory(Path.Combine(temp, "mgmt"));
        File.Copy(Path.Combine(AppContext.BaseDirectory, "SPMP.dll"), Path.Combine(bin, "sub", "SPMP.dll"), true);
        Directory.SetCurrentDirectory(bin);
        string httpPort = Environment.GetEnvironmentVariable("SPMP_STANDIN_HTTP_PORT");
        // The HTTP server starts only when SPMP_STANDIN_HTTP_PORT is set. int.Parse throws on a
        // value that is not a number.
        if (httpPort != null) SharePointWorld.StandInHttpServer.Start(int.Parse(httpPort));

        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            string arg = args[i + 1];
            // Using the invariant culture means an argument such as "1.5" parses the same under
            // any locale. A value the target type cannot take makes Convert.ChangeType throw
            // before the method runs.
            values[i] = arg == "null" ? null : Convert.ChangeType(arg, parameters[i].ParameterType, CultureInfo.InvariantCulture);
        }
        // An exception thrown inside the adapter method arrives wrapped in
        // TargetInvocationException, and it ends the program here.
        object result = method.Invoke(null, values);
        Console.WriteLine(method.ReturnType == typeof(void) ? "(void)" : "returned: " + (result ?? "null"));
        // Sorting by full path keeps the output order stable across runs. Each file is labelled
        // with its path relative to work.
        foreach (string file in Directory.GetFiles(temp, "*.txt", SearchOption.AllDirectories).OrderBy(f => f))
        {
            Console.WriteLine("--- " + Path.GetRelativePath(work, file));
            Console.Write(File.ReadAllText(file));
        }
        return 0;
    }
}
