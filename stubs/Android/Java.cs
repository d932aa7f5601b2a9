// Stands in for the Java interop base types of Mono.Android (Java.Lang, Android.Runtime) and Android.Resource.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        /// <summary>
        /// The handle and ownership are ignored; the real constructor binds the object to that Java
        /// instance.
        /// </summary>
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public interface ICharSequence
    {
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value) => _value = value;

        public override string ToString() => _value;
    }

    public class Throwable : Exception
    {
        public Throwable(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : Throwable
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : Throwable
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Constructor)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public RegisterAttribute(string name, string signature, string connector) : this(name)
        {
        }

        public string Name { get; }
        public bool DoNotGenerateAcw { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class ResourceIdManager
    {
        // Ids are the app's own constants here; there is nothing to update.
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.Util
{
    public class AndroidRuntimeException : Java.Lang.Throwable
    {
        public AndroidRuntimeException(string message) : base(message)
        {
        }
    }
}

namespace Android
{
    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
        }
    }
}
