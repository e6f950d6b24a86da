// Stand-in for the Java.* members (Mono.Android's Java bindings) that the app's Android head calls:
// the peer base Object, Throwable and its exceptions, JavaSystem and Java.IO.File.
using System;
using System.Threading;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		static long _Next;
		// Each peer's handle to its Java object; two wrappers of one view compare equal by it.
		public IntPtr Handle { get; } = new IntPtr(Interlocked.Increment(ref _Next));
		public void Dispose() { }
	}

	public class Throwable : System.Exception
	{
		public Throwable(string message, System.Exception inner = null) : base(message, inner) { }
		public static Throwable FromException(System.Exception e) => new Throwable(e.GetType().FullName + ": " + e.Message, e);
	}

	public class Exception : Throwable { public Exception(string message) : base(message) { } }
	public class RuntimeException : Exception { public RuntimeException(string message) : base(message) { } }
	public class IllegalArgumentException : RuntimeException { public IllegalArgumentException(string message) : base(message) { } }

	public static class JavaSystem
	{
		public static string GetProperty(string name) => name == "http.agent"
			? $"Dalvik/2.1.0 (Linux; U; Android {Android.OS.Build.VERSION.Release}; {Android.OS.Build.Model} Build/{Android.OS.Build.Id})" : null;
	}
}

namespace Java.IO
{
	public class File : Lang.Object
	{
		public File(string path) { Path = path; }
		public string Path { get; }
		public override string ToString() => Path;
	}
}
