/*
 * Builds objects that expose a target interface over an existing source object together with an
 * ISynchronizeInvoke. Wrapper.Create fetches a prototype for each type pair, generated by
 * WrapperGenerator and cached. NewFromPrototype then clones it, attaches the source and
 * synchronizer, and binds each public field ending in "Delegate" to the source's method with the
 * same prefix. Signature describes a method by name, return type and parameter types with value
 * equality, and Test runs the whole path from its static constructor.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.ComponentModel;

namespace TelnoRen.Utilities.Threads.ThreadSafeWrapper
{
    public class Signature
    {
        private System.Type returntype;
        private System.Type[] paramtypes;
        private string name;

        public string Name { get { return this.name; } }
        public System.Type ReturnType { get { return this.returntype; } }
        public System.Type[] ParameterTypes { get { return this.paramtypes; } }

        public Signature(string name, System.Type[] paramtypes, System.Type returntype)
        {
            this.name = name;
            this.paramtypes = paramtypes;
            this.returntype = returntype;
        }

        /// <summary>
        /// AllDouble("f", 2) describes double f(double, double); an n of zero gives an empty
        /// parameter list.
        /// </summary>
        public static Signature AllDouble(string name, int n)
        {
            Signature s = new Signature();
            s.name = name;
            s.returntype = typeof(double);
            s.paramtypes = new System.Type[n];
            for (int i = 0; i < n; ++i)
            {
                s.paramtypes[i] = typeof(double);
            }
            return s;
        }

        public static Signature FromMethodInfo(MethodInfo mi)
        {
            Signature s = new Signature();
            ParameterInfo[] pis = mi.GetParameters();
            s.name = mi.Name;
            s.returntype = mi.ReturnType;
            s.paramtypes = new System.Type[pis.Length];
            for (int i = 0; i < pis.Length; i++)
            {
                s.paramtypes[i] = pis[i].ParameterType;
            }
            return s;
        }

        private Signature()
        {
        }

        /// <summary>
        /// XORs the hashes of the return type, the name and each parameter type, so equal
        /// signatures hash alike; parameter order does not affect the hash, but Equals still
        /// compares position by position.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = this.returntype.GetHashCode() ^ this.name.GetHashCode();
            foreach (System.Type pt in this.paramtypes)
            {
                hash = hash ^ pt.GetHashCode();
            }
            return hash;
        }

        public override bool Equals(object o)
        {
            Signature s = o as Signature;
            if (s == null)
            {
                return false;
            }
            // compare the name
            if (this.name != s.name)
            {
                return false;
            }
            // compare the returntype
            if (this.returntype != s.returntype)
            {
                return false;
            }
            // compare the paramtypes
            if (this.paramtypes.Length != s.paramtypes.Length)
            {
                return false;
            }
            for (int i = 0; i < this.paramtypes.Length; i++)
            {
                if (this.paramtypes[i] != s.paramtypes[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            // For Sum(int,int) this yields "System.Int32 Sum(System.Int32,System.Int32)", with no
            // spaces between parameters.
            string s = this.returntype + " " + this.name + "(";
            for (int i = 0; i < this.paramtypes.Length; i++)
            {
                if (i == 0)
                {
                    s = s + this.paramtypes[i];
                }
                else
                {
                    s = s + "," + this.paramtypes[i];
                }
            }
            s = s + ")";
            return s;
        }
    }

    public class WrapperBase
    {
        protected internal object src;
        protected internal ISynchronizeInvoke sync;

        internal object NewFromPrototype(object src, ISynchronizeInvoke sync)
        {
            // MemberwiseClone makes a shallow copy, so any reference fields other than src, sync
            // and the rebound delegates still point at the prototype's objects.
            WrapperBase clone = (WrapperBase)this.MemberwiseClone();
            clone.src = src;
            clone.sync = sync;
            foreach (FieldInfo fi in this.GetType().GetFields())
            {
                if (!fi.Name.EndsWith("Delegate"))
                {
                    continue;
                }
                // A field named SumDelegate binds to src's method Sum; CreateDelegate picks the
                // overload that matches the field's delegate type and throws when none matches.
                string mi = fi.Name.Substring(0, fi.Name.Length - "Delegate".Length);
                fi.SetValue(clone, Delegate.CreateDelegate(fi.FieldType, src, mi));
            }
            return clone;
        }
    }

    public sealed class Wrapper
    {
        private static System.Collections.Hashtable wrapperPrototypes;

        /// <summary>
        /// Looks up the prototype by the source and target types' hash codes; on a miss it asks
        /// WrapperGenerator for one and stores it, so later calls for the same pair reuse it.
        /// </summary>
        private static WrapperBase GetWrapperPrototype(System.Type src, System.Type tgt)
        {
            // try to find the prototype in the hashtable
            if (Wrapper.wrapperPrototypes == null)
            {
                Wrapper.wrapperPrototypes = new System.Collections.Hashtable();
            }
            if (Wrapper.wrapperPrototypes.ContainsKey(src.GetHashCode() + tgt.GetHashCode()))
            {
                return (WrapperBase)Wrapper.wrapperPrototypes[src.GetHashCode() + tgt.GetHashCode()];
            }
            else
            {
                return (WrapperBase)(Wrapper.wrapperPrototypes[src.GetHashCode() + tgt.GetHashCode()] = WrapperGenerator.GenerateWrapperPrototype(tgt, src));
            }
        }

        public static object Create(System.Type tgt, object src, ISynchronizeInvoke sync)
        {
            WrapperBase p = GetWrapperPrototype(src.GetType(), tgt);
            return p.NewFromPrototype(src, sync);
        }

        /// <summary>
        /// Works like the Type overload but casts the result to T, throwing InvalidCastException if
        /// the generated wrapper does not implement T.
        /// </summary>
        public static T Create<T>(object src, ISynchronizeInvoke sync)
        {
            WrapperBase p = GetWrapperPrototype(src.GetType(), typeof(T));
            return (T)p.NewFromPrototype(src, sync);
        }

        /// <summary>
        /// The same object serves as both source and synchronizer.
        /// </summary>
        public static object Create(System.Type tgt, ISynchronizeInvoke srcandsync)
        {
            return Create(tgt, srcandsync, srcandsync);
        }
    }

    public class Test
    {
        public void DoIt() { Console.WriteLine("DoIt()"); }
        public void Print(string a, string b) { Console.WriteLine("Print({0},{1})", a, b); }
        public void Print(int i, int j) { Console.WriteLine("Print({0},{1})", i, j); }

        public int Sum(int i, int j) { return i + j; }
        public string Sum(string a, string b) { return a + b; }

        /// <summary>
        /// Runs once, before Test is first used: it wraps a Test as ITest with an InvokeTest
        /// synchronizer and calls every overload through it. Any failure is printed and rethrown,
        /// and the runtime surfaces it as a TypeInitializationException.
        /// </summary>
        static Test()
        {
            try
            {
                Test test = new Test();
                ITest iTest = Wrapper.Create(typeof(ITest), test, new InvokeTest()) as ITest;
                iTest.DoIt();
                iTest.Print("Hello", "World");
                iTest.Print(1, 2);
                Console.WriteLine(iTest.Sum(1, 2));
                Console.WriteLine(iTest.Sum("a", "b"));
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
                Console.WriteLine(x.StackTrace);
                throw;
            }
        }
    }
}
