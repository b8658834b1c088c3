// Stand-in for Java.Lang and Java.Lang.Reflect (Mono.Android): Object, String, Class, Thread, JavaSystem, Runtime.
using System;
using System.IO;
using System.Reflection;
using Android.Host;

namespace Java.Lang
{
    public interface ICharSequence
    {
        int Length();
        char CharAt(int index);
    }

    public partial class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// Both arguments are ignored, so no Java peer is wrapped.
        /// </summary>
        public Object(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public IntPtr Handle
        {
            // Always zero here, where Mono.Android gives the JNI handle of the Java peer.
            get { return IntPtr.Zero; }
        }

        public Class Class
        {
            get { return new Class(GetType()); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(int value)
        {
            return new Integer(value);
        }

        public static implicit operator Object(string value)
        {
            return value == null ? null : new String(value);
        }
    }

    public sealed class Integer : Object
    {
        readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public int IntValue()
        {
            return _value;
        }

        public override string ToString()
        {
            return _value.ToString();
        }

        public override bool Equals(object obj)
        {
            return obj is Integer i && i._value == _value;
        }

        public override int GetHashCode()
        {
            return _value;
        }
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string _value;

        public String(string value)
        {
            _value = value ?? string.Empty;
        }

        public int Length()
        {
            return _value.Length;
        }

        public char CharAt(int index)
        {
            return _value[index];
        }

        public override string ToString()
        {
            return _value;
        }

        public override bool Equals(object obj)
        {
            return obj is String s && s._value == _value;
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }

    // A Java class seen through its .NET type.
    public sealed class Class : Object
    {
        internal readonly Type Type;

        internal Class(Type type)
        {
            Type = type;
        }

        public string Name
        {
            get { return Type.FullName; }
        }

        public static Class ForName(string className)
        {
            // The name is matched without regard to case, which Java's Class.forName does not do,
            // and a miss throws TypeLoadException rather than a Java ClassNotFoundException.
            Type t = Type.GetType(className, false, true);
            if (t == null && Phone.App != null)
                t = Phone.App.GetType(className, false, true);
            if (t == null)
                throw new TypeLoadException("ClassNotFoundException: " + className);
            return new Class(t);
        }

        public Object NewInstance()
        {
            // Non-public constructors are allowed too, where Java's newInstance throws
            // IllegalAccessException for an inaccessible constructor.
            return (Object)Activator.CreateInstance(Type, true);
        }

        public Reflect.Field GetDeclaredField(string name)
        {
            var f = Type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f == null)
                throw new MissingFieldException("NoSuchFieldException: " + name);
            return new Reflect.Field(f);
        }

        public Reflect.Field GetField(string name)
        {
            var f = Type.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
            if (f == null)
                throw new MissingFieldException("NoSuchFieldException: " + name);
            return new Reflect.Field(f);
        }

        public override string ToString()
        {
            return "class " + Name;
        }
    }

    // A real thread, tracked so that the phone knows when the app is idle.
    public class Thread : Object
    {
        [ThreadStatic] static bool _tracked;
        readonly Action _run;
        System.Threading.Thread _thread;

        public Thread(Action runnable)
        {
            _run = runnable;
        }

        public bool IsAlive
        {
            get { return _thread != null && _thread.IsAlive; }
        }

        public void Start()
        {
            Phone.BeginWork();
            _thread = new System.Threading.Thread(() =>
            {
                _tracked = true;
                try
                {
                    _run?.Invoke();
                }
                catch (System.Exception ex)
                {
                    Phone.ReportException(ex);
                }
                finally
                {
                    Phone.EndWork();
                }
            });
            _thread.IsBackground = true;
            _thread.Start();
        }

        public static void Sleep(long millis)
        {
            if (!_tracked)
            {
                System.Threading.Thread.Sleep((int)millis);
                return;
            }
            Phone.BeginSleep();
            try
            {
                System.Threading.Thread.Sleep((int)millis);
            }
            finally
            {
                Phone.EndSleep();
            }
        }

        // true on a tracked thread (used by blocking waits that should count as idle)
        internal static bool IsTracked
        {
            get { return _tracked; }
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static void Exit(int status)
        {
            Phone.Exit(status);
        }
    }

    public class Runtime : Object
    {
        static readonly Runtime _runtime = new Runtime();

        public static Runtime GetRuntime()
        {
            return _runtime;
        }

        // No shell on this phone: the process gives no output.
        public Process Exec(string command)
        {
            return new Process();
        }
    }

    public class Process : Object
    {
        public Stream InputStream
        {
            get { return new MemoryStream(); }
        }
    }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        readonly FieldInfo _field;

        internal Field(FieldInfo field)
        {
            _field = field;
        }

        /// <summary>
        /// Setting this changes nothing, since Set writes private fields either way, while Java
        /// throws IllegalAccessException on an inaccessible field unless accessibility was set.
        /// </summary>
        public bool Accessible { get; set; }

        public void Set(Java.Lang.Object obj, Java.Lang.Object value)
        {
            object v = value;
            if (_field.FieldType == typeof(string))
                v = value?.ToString();
            else if (_field.FieldType == typeof(int) && value is Java.Lang.Integer i)
                v = i.IntValue();
            _field.SetValue(obj, v);
        }
    }
}
