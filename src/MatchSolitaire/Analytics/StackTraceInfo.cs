/*
 * Converts an exception or a StackTrace into an array of StackFrameInfo records, each holding a
 * formatted method signature, a file, a line and an offset. Create collects frames from any traces
 * held in the runtime's private captured_traces field first, and then from the trace itself. A
 * null input gives back the shared Empty instance. GetStackFrameInfos formats frames one at a
 * time: ShowInStackTrace drops hidden or inlined methods, and TryResolveStateMachineMethod maps
 * async and iterator state machine frames back to their source method. One StringBuilder is shared
 * by every frame of a single Create call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

namespace MatchSolitaire.Analytics
{
    public sealed class StackTraceInfo
    {
        /// <summary>
        /// Zero-frame result that both Create overloads return for null input, so every such call
        /// gets this same object.
        /// </summary>
        private static readonly StackTraceInfo Empty;

        static StackTraceInfo()
        {
            Empty = new StackTraceInfo(new StackFrameInfo[0]);
        }

        private StackTraceInfo(StackFrameInfo[] stackFrameInfos)
        {
            if (stackFrameInfos == null)
            {
                throw new System.ArgumentNullException(nameof(stackFrameInfos));
            }

            FrameInfos = stackFrameInfos;
        }

        #region Properties

        /// <summary>
        /// Frames of the captured traces come first, in the order the field lists them, then the
        /// frames of the trace itself, each in frame index order and without the skipped frames.
        /// </summary>
        public StackFrameInfo[] FrameInfos { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// A null exception returns Empty instead of throwing; otherwise the exception's trace is
        /// captured with file information and formatted by the StackTrace overload.
        /// </summary>
        public static StackTraceInfo Create(System.Exception e)
        {
            if (e == null)
            {
                return Empty;
            }

            // Passing true asks for file names and line numbers, which are filled in only where
            // debug symbols are available.
            StackTrace stackTrace = new StackTrace(e, true);

            return Create(stackTrace);
        }

        public static StackTraceInfo Create(StackTrace stackTrace)
        {
            if (stackTrace == null)
            {
                return Empty;
            }

            var stackFrameInfos = new List<StackFrameInfo>();
            // Each frame clears this builder before formatting and copies the text out with
            // ToString before it yields, so the next frame can reuse it.
            StringBuilder stringBuilder = new StringBuilder();

            // The captured_traces field contains stack trace info for aggregated exceptions. This is not publicly accessible so we need to
            // use some reflection to get this information. See https://github.com/dotnet/corefx/issues/14982.
            StackTrace[] capturedStackTraces = typeof(StackTrace).GetField("captured_traces", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(stackTrace) as StackTrace[];
            // The lookup gives null when this runtime has no such field or the field holds no
            // array; then only the trace's own frames are used.
            if (capturedStackTraces != null)
            {
                foreach (StackTrace capturedStackTrace in capturedStackTraces)
                {
                    // AddRange runs the lazy iterator to its end here, so one trace's frames are
                    // finished before the shared builder is used for the next trace.
                    stackFrameInfos.AddRange(GetStackFrameInfos(stringBuilder, capturedStackTrace));
                }
            }

            stackFrameInfos.AddRange(GetStackFrameInfos(stringBuilder, stackTrace));
            return new StackTraceInfo(stackFrameInfos.ToArray());
        }

        #endregion Public Methods

        private static IEnumerable<StackFrameInfo> GetStackFrameInfos(StringBuilder stringBuilder, StackTrace stackTrace)
        {
            for (int frameIndex = 0; frameIndex < stackTrace.FrameCount; ++frameIndex)
            {
                System.Diagnostics.StackFrame stackFrame = stackTrace.GetFrame(frameIndex);
                System.Reflection.MethodBase methodBase = stackFrame.GetMethod();
                if (methodBase == null)
                {
                    continue;
                }

                // The last frame is kept even when ShowInStackTrace would hide it. With 5 frames,
                // index 4 is reported whenever it has a method, while indexes 0 to 3 must pass the
                // filter.
                if (frameIndex != stackTrace.FrameCount - 1 && !ShowInStackTrace(methodBase))
                {
                    continue;
                }

                StackFrameInfo stackFrameInfo = new StackFrameInfo();

                stringBuilder.Clear();

                // Skip compiler generated method and take declaring type as method container
                var declaringType = methodBase.DeclaringType;
                // Taken before state machine resolution can replace methodBase, so it still names
                // the generated method, such as MoveNext, for the suffix appended after the
                // parameter list.
                string methodName = methodBase.Name;
                bool needProcessStateMachine = false;

                // Comparing with true covers a null declaring type, which then skips this check
                // instead of throwing.
                if (declaringType?.IsDefined(typeof(CompilerGeneratedAttribute), false) == true)
                {
                    if (typeof(IAsyncStateMachine).IsAssignableFrom(declaringType) || typeof(IEnumerator).IsAssignableFrom(declaringType))
                    {
                        // async and yield compiled methods are generated state machine types, thus we need
                        // to extract method name and type from them
                        needProcessStateMachine = TryResolveStateMachineMethod(ref methodBase, out declaringType);
                    }
                }

                if (null == declaringType)
                {
                    stackFrameInfo.DeclaringTypeName = "<unknown>";
                    stackFrameInfo.MethodFullName = methodBase.Name;
                }
                else
                {
                    // FullName separates nested types with '+'. Replacing it gives dotted names,
                    // so Ns.Outer+Inner with method Run becomes Ns.Outer.Inner.Run.
                    stackFrameInfo.DeclaringTypeName = declaringType.FullName.Replace('+', '.');
                    stackFrameInfo.MethodFullName = stackFrameInfo.DeclaringTypeName + "." + methodBase.Name;
                }
                stringBuilder.Append(stackFrameInfo.MethodFullName);

                // Append method generic argument types if present
                var methodInfo = methodBase as MethodInfo;
                // Generic arguments are written by short type name inside square brackets, so
                // Load<int, string> renders as Ns.Store.Load[Int32, String].
                if (null != methodInfo && methodInfo.IsGenericMethod)
                {
                    var genericArgs = methodInfo.GetGenericArguments();
                    stringBuilder.Append('[');

                    bool isFirst = true;
                    for (var j = 0; j < genericArgs.Length; ++j)
                    {
                        if (!isFirst)
                        {
                            stringBuilder.Append(", ");
                        }
                        else
                        {
                            isFirst = false;
                        }
                        stringBuilder.Append(genericArgs[j].Name);
                    }

                    stringBuilder.Append(']');
                }

                // Append method parameters including names
                stringBuilder.Append('(');

                // Each parameter appears as its short type name, a space and its name, separated
                // by commas, as in (Int32 count, String label); a method without parameters gets
                // ().
                var methodParams = methodBase.GetParameters();
                bool isFirstParam = true;
                for (var k = 0; k < methodParams.Length; ++k)
                {
                    if (!isFirstParam)
                    {
                        stringBuilder.Append(", ");
                    }
                    else
                    {
                        isFirstParam = false;
                    }

                    string typeName = "<UnknownType>";
                    if (null != methodParams[k].ParameterType)
                    {
                        typeName = methodParams[k].ParameterType.Name;
                    }

                    stringBuilder.Append(typeName);
                    stringBuilder.Append(' ');
                    stringBuilder.Append(methodParams[k].Name);
                }

                stringBuilder.Append(')');

                // Append original method in state machine case
                if (needProcessStateMachine)
                {
                    stringBuilder.Append('+');
                    stringBuilder.Append(methodName);
                    stringBuilder.Append("()");
                }

                // MethodName receives the whole signature, while MethodFullName keeps only the
                // type-qualified name, without generic arguments or parameters.
                stackFrameInfo.MethodName = stringBuilder.ToString();

                // A positive IL offset wins. Otherwise a positive native offset is used, and when
                // both are zero or negative, Offset keeps its default.
                int ilOffset = stackFrame.GetILOffset();
                if (ilOffset > 0)
                {
                    stackFrameInfo.Offset = ilOffset;
                }
                else
                {
                    int nativeOffset = stackFrame.GetNativeOffset();
                    if (nativeOffset > 0)
                    {
                        stackFrameInfo.Offset = nativeOffset;
                    }
                }

                // FileName is null when no symbol information exists, and LineNumber is set only
                // for positive values.
                stackFrameInfo.FileName = stackFrame.GetFileName();
                int fileLineNumber = stackFrame.GetFileLineNumber();
                if (fileLineNumber > 0)
                {
                    stackFrameInfo.LineNumber = fileLineNumber;
                }

                yield return stackFrameInfo;
            }
        }

        /// <summary>
        /// Scans the type enclosing a generated state machine type for a method whose
        /// StateMachineAttribute names that type. On a match, method and declaringType are replaced
        /// with the source method and its type. The result is true only for iterator or async
        /// iterator attributes, so async methods are renamed but get no MoveNext suffix. Without a
        /// match, method is unchanged, declaringType stays the generated type and the result is
        /// false.
        /// </summary>
        private static bool TryResolveStateMachineMethod(ref MethodBase method, out System.Type declaringType)
        {
            // Taking declaring method type e.g.
            // Namespace.ClassName:MethodName(Namespace1.ClassName)
            declaringType = method.DeclaringType;

            // A generated type that is not nested has no enclosing type to search, so the frame
            // keeps the generated method.
            System.Type parentType = declaringType.DeclaringType;
            if (parentType == null)
            {
                return false;
            }

            // Extracting GeneratedAttribute from current type to determine declaring method
            MethodInfo[] methods = parentType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            if (methods == null)
            {
                return false;
            }

            foreach (MethodInfo methodInfo in methods)
            {
                var attributes = methodInfo.GetCustomAttributes<StateMachineAttribute>(false);
                if (attributes == null)
                {
                    continue;
                }

                bool foundMethod = false;
                bool isEnumerator = false;
                foreach (var attribute in attributes)
                {
                    if (attribute.StateMachineType == declaringType)
                    {
                        foundMethod = true;
                        // Using |= keeps the flag set once any matching attribute is an iterator
                        // kind.
                        isEnumerator |= attribute is IteratorStateMachineAttribute || attribute is AsyncIteratorStateMachineAttribute;
                    }
                }

                if (!foundMethod)
                {
                    continue;
                }

                method = methodInfo;
                declaringType = methodInfo.DeclaringType;

                // async Task-methods run MoveNext without passing through the actual source method, which
                // means that we don't get a stack frame of the actual source method. For Task<T>-methods MoveNext
                // does contain the source method.

                return isEnumerator; // return true in case of an iterator method (MoveNext = source method)
            }

            return false;
        }

        /// <summary>
        /// Returns false for a null method, for a method flagged AggressiveInlining, and when the
        /// method or its declaring type carries a StackTraceHiddenAttribute; otherwise it returns
        /// true.
        /// </summary>
        private static bool ShowInStackTrace(MethodBase methodBase)
        {
            bool showInStackTrace = true;
            if (null == methodBase)
            {
                showInStackTrace = false;
            }
            else if ((methodBase.MethodImplementationFlags & MethodImplAttributes.AggressiveInlining) != 0)
            {
                showInStackTrace = false;
            }
            else if (HasStackTraceHiddenAttribute(System.Attribute.GetCustomAttributes(methodBase)))
            {
                showInStackTrace = false;
            }
            else
            {
                System.Type declaringType = methodBase.DeclaringType;
                if (null != declaringType && HasStackTraceHiddenAttribute(System.Attribute.GetCustomAttributes(declaringType)))
                {
                    showInStackTrace = false;
                }
            }

            return showInStackTrace;
        }

        private static bool HasStackTraceHiddenAttribute(System.Attribute[] attributes)
        {
            bool hasAttribute = false;
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    // The match uses the simple type name, so an attribute class with that name
                    // from any namespace counts.
                    if (attribute.GetType().Name == "StackTraceHiddenAttribute")
                    {
                        hasAttribute = true;
                        break;
                    }
                }
            }

            return hasAttribute;
        }
    }
}
