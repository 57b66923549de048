// Stand-in for Java.Lang (Xamarin.Android's Java binding): Object, Throwable with a Java stack trace, Exception,
// StackTraceElement, and Thread with no default uncaught-exception handler.
using System.Linq;

namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        /// <summary>
        /// Empty here, while the binding's Dispose releases the underlying Java object reference.
        /// </summary>
        public void Dispose() { }
    }

    public class Throwable : System.Exception
    {
        private StackTraceElement[] _stackTrace = new StackTraceElement[0];

        public Throwable(string message) : base(message) { }

        public void SetStackTrace(StackTraceElement[] stackTrace)
        {
            _stackTrace = stackTrace;
        }

        public override string ToString()
        {
            return string.Concat(new[] { Message }.Concat(_stackTrace.Select(e => "\n\tat " + e)));
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message) : base(message) { }
    }

    public sealed class StackTraceElement
    {
        private readonly string _text;

        public StackTraceElement(string declaringClass, string methodName, string fileName, int lineNumber)
        {
            _text = declaringClass + "." + methodName + "(" + fileName + ":" + lineNumber + ")";
        }

        public override string ToString() => _text;
    }

    public sealed class Thread
    {
        private static readonly Thread Current = new Thread();

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler => null;

        /// <summary>
        /// Every thread gets the same instance here, unlike Java, where each thread has its own.
        /// </summary>
        public static Thread CurrentThread() => Current;

        public interface IUncaughtExceptionHandler
        {
            void UncaughtException(Thread thread, Throwable exception);
        }
    }
}
