// Stand-in for Android.Runtime's JniHandleOwnership and ResourceDesignerAttribute (Mono.Android).
using System;

namespace Android.Runtime
{
    /// <summary>How a wrapper takes a Java object's handle (no Java objects here).</summary>
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2,
    }

    /// <summary>Names the generated Resource class of an assembly.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}
