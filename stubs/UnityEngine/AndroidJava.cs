// Stand-in for Unity's Android bridge: a Java class name finds the C# class of the same name in stubs/Android
// ("android.os.Build$VERSION" is android.os.Build.VERSION), and calls reach its members by name.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public delegate void AndroidJavaRunnable();

	public class AndroidJavaObject : IDisposable
	{
		protected readonly Type type;
		internal readonly object instance;

		public AndroidJavaObject(string className, params object[] args)
			: this(Lookup(className), null)
		{
			instance = Activator.CreateInstance(type, args.Select(Unwrap).ToArray());
		}

		protected AndroidJavaObject(Type type, object instance)
		{
			this.type = type;
			this.instance = instance;
		}

		protected static Type Lookup(string className)
		{
			Type type = typeof(AndroidJavaObject).Assembly.GetType(className.Replace('$', '+'));
			if (type == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
			return type;
		}

		static object Unwrap(object arg) { return arg is AndroidJavaObject ? ((AndroidJavaObject)arg).instance : arg; }

		static T Wrap<T>(object value)
		{
			if (typeof(T) == typeof(AndroidJavaObject)) return value == null ? default(T) : (T)(object)new AndroidJavaObject(value.GetType(), value);
			return (T)value;
		}

		object Invoke(object target, BindingFlags flags, string methodName, object[] args)
		{
			MethodInfo method = type.GetMethods(flags | BindingFlags.Public)
				.First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
			return method.Invoke(target, args.Select(Unwrap).ToArray());
		}

		object Read(object target, BindingFlags flags, string fieldName)
		{
			FieldInfo field = type.GetField(fieldName, flags | BindingFlags.Public);
			return field != null ? field.GetValue(target) : type.GetProperty(fieldName, flags | BindingFlags.Public).GetValue(target);
		}

		public void Call(string methodName, params object[] args) { Invoke(instance, BindingFlags.Instance, methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(instance, BindingFlags.Instance, methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Invoke(null, BindingFlags.Static, methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Wrap<T>(Invoke(null, BindingFlags.Static, methodName, args)); }
		public T Get<T>(string fieldName) { return Wrap<T>(Read(instance, BindingFlags.Instance, fieldName)); }
		public T GetStatic<T>(string fieldName) { return Wrap<T>(Read(null, BindingFlags.Static, fieldName)); }

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(Lookup(className), null) { }
	}
}
