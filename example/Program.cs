// Plays a partner front end: calls one public method of the library by name.
//   dotnet run --project example -- Class.Method key=value ...
// A Hashtable parameter gets every key=value pair; the method's other parameters take the remaining
// values in order. Prints the return value, then ReturnMessage and ErrMessage, or the out values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0 || !args[0].Contains('.'))
        {
            Console.Error.WriteLine("usage: Class.Method [key=value ...] [value ...]");
            return 2;
        }
        string className = args[0].Substring(0, args[0].LastIndexOf('.'));
        string methodName = args[0].Substring(args[0].LastIndexOf('.') + 1);
        Type type = typeof(HISPre.Bussiness.CommonServices).Assembly.GetTypes()
            .First(t => t.Name == className || t.FullName.EndsWith("." + className));

        Hashtable hs = new Hashtable();
        List<string> values = new List<string>();
        foreach (string arg in args.Skip(1))
        {
            int eq = arg.IndexOf('=');
            if (eq > 0) hs[arg.Substring(0, eq)] = arg.Substring(eq + 1); else values.Add(arg);
        }

        MethodInfo method = type.GetMethods().First(m => m.Name == methodName
            && m.GetParameters().Count(p => !p.IsOut && p.ParameterType != typeof(Hashtable)) == values.Count
            && m.GetParameters().All(p => p.IsOut || p.ParameterType == typeof(Hashtable) || p.ParameterType == typeof(string) || p.ParameterType.IsPrimitive));
        ParameterInfo[] parameters = method.GetParameters();
        object[] callArgs = new object[parameters.Length];
        int next = 0;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].IsOut) continue;
            callArgs[i] = parameters[i].ParameterType == typeof(Hashtable) ? hs
                : Convert.ChangeType(values[next++], parameters[i].ParameterType);
        }

        object target = method.IsStatic ? null : Activator.CreateInstance(type);
        object result = method.Invoke(target, callArgs);
        foreach (object item in result is IEnumerable list && !(result is string) ? list.Cast<object>() : new[] { result })
        {
            // a framework entity prints as its code and name
            Console.WriteLine(item is Neusoft.FrameWork.Models.NeuObject entity ? entity.ID + " " + entity.Name : item);
        }
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].IsOut) Console.WriteLine(parameters[i].Name + ": " + callArgs[i]);
        }
        foreach (string field in new[] { "ReturnMessage", "ErrMessage" })
        {
            FieldInfo info = type.GetField(field);
            if (info != null) Console.WriteLine(field + ": " + info.GetValue(target));
        }
        return 0;
    }
}
