using System;
using System.Reflection;
using UnityEngine;

// one problem with JiT'ing is the first time code that is not JiT'd is loaded, it takes a lot of time.
// We are testing whether compiling code before they are needed will help
//
// The ToCompile array should contain the fully qualified name of the type and a list of all the methods that need to be compiled
// 
// -------------
// the format of the type name is "Namespace.ClassType". If a class is not defined in a namespace, then only the class name is used
// 
// Inaccessible methods will not work.
// - anonymous methods (e.g. ()=>{} definitions are basically methods of the object with a weird name)
// - coroutines (they are custom classes created with named "b__#" where # is the index of the coroutine)
// 
// Methods inside a method that are to be compiled will not be compiled.
// E.g. ```var foo = function(a,b,c){ return actualFunction(a)+actualFunction(b)+actualFunction(c); }```
//      In this case actualFunction would not be compiled in this case
//      Same applies if you do bar(actualFunction) (you are passing a delegate)
public class ForceJiTCompile : MonoBehaviour
{
    [Serializable]
    public class Compilable
    {
        public string Namespace;
        public string ClassName;
        public string[] Methods;
    }

    [Header("Does not compile inaccessible methods, or methods called within a method being force-compiled")]
    public Compilable[] ToCompile;

    private void Awake()
    {
        foreach (var c in ToCompile)
        {
            Type t;
            if (c.Namespace.IsNullOrEmpty())
            {
                // A name without its assembly only resolves types from the calling assembly or
                // mscorlib.
                t = Type.GetType(c.ClassName);
            }
            else
            {
                t = Type.GetType($"{c.Namespace}.{c.ClassName}");
            }

            if (t != null)
            {
                foreach (var m in c.Methods)
                {
                    // GetMethod(string) only finds public methods. It throws
                    // AmbiguousMatchException when the name is overloaded.
                    var method = t.GetMethod(m);
                    if (method != null)
                    {
                        // Asking for the function pointer forces the method to compile now. The
                        // pointer itself is discarded.
                        method.MethodHandle.GetFunctionPointer();
                    }
                    else
                    {
                        RALRENORLog.Error($"Could not find method: {(!c.Namespace.IsNullOrEmpty() ? $"{c.Namespace}." : "")}{c.ClassName}::{m}");
                    }
                }
            }
            else
            {
                RALRENORLog.Error($"Could not find type of: {(!c.Namespace.IsNullOrEmpty() ? $"{c.Namespace}." : "")}{c.ClassName}");
            }
        }

        // The whole GameObject is removed after one pass, so the list compiles once.
        Destroy(gameObject);
    }
}
